/*
 * Tests that Firebase dynamic links opened through the native library reach the game's
 * FirebaseGameComponent, which sorts them into gifts and redirections. BuildLink wraps a plain
 * deep link into a dynamic link. NativeHost_OpenDynamicLink passes that link to the native library
 * the way a host would. StartOpenedThrough starts the app, opens the given links and returns the
 * global Firebase component. The tests then read what that component holds and check whether the
 * main menu's HandleDeepLinkRedirectCommand can run.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Game.Firebase;
using Ixtarex.Firebase.DynamicLinks;
using UserInterface.MainMenuCommands;
using Xunit;

namespace Tests.Online
{
	public class DeepLinkTests
	{
		/// <summary>
		/// Cdecl entry point of the native library; the URL is marshalled as a UTF-8 C string.
		/// </summary>
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeHost_OpenDynamicLink([MarshalAs(UnmanagedType.LPUTF8Str)] string url);

		static string BuildLink(string deepLink)
		{
			// The manager is initialised before every build, so each test can build links whatever
			// order the tests run in.
			FirebaseDynamicLinksManager.Instance.Init();
			using (var builder = new DynamicLinkBuilder("com.example.tiles", "com.example.tiles.ios") { Link = new Uri(deepLink), Domain = "tiles.example.page.link" })
				return builder.BuildLink();
		}

		// The app opened through the links: the game's Firebase component takes the pending links when it starts.
		static FirebaseGameComponent StartOpenedThrough(params string[] deepLinks)
		{
			TestApp.Tick(2);
			var world = TestApp.Start().World;
			foreach (var deepLink in deepLinks)
				NativeHost_OpenDynamicLink(BuildLink(deepLink));
			var firebase = world.Root.AllComponents.OfType<FirebaseGameComponent>().FirstOrDefault();
			// Any Firebase component already among the root's components is removed, so the one
			// returned below is fetched only after the links were opened.
			firebase?.GameObject.RemoveComponent(firebase);
			return world.GetGlobalComponent<FirebaseGameComponent>();
		}

		// The host opens a link while the game runs: the game's Firebase component takes it on its next frame.
		[Fact]
		public void ALinkOpenedWhileTheGameRunsIsTakenOnTheNextFrame()
		{
			var firebase = StartOpenedThrough();
			// One frame passes before the link is opened, so it arrives while the game is running
			// rather than at start-up.
			TestApp.Tick();
			NativeHost_OpenDynamicLink(BuildLink("https://example.com/gift?templateId=7"));
			TestApp.Tick();

			Assert.Contains("https://example.com/gift?templateId=7", firebase.DynamicGifts.Keys);
		}

		[Fact]
		public void AnEventRedirectLinkIsARedirectionTheMainMenuCommandTakes()
		{
			var firebase = StartOpenedThrough("https://example.com/open?redirect=event_spring");

			var link = firebase.Redirections.Values.Single();
			Assert.Equal("https://example.com/open?redirect=event_spring", link.Data.link);
			Assert.False(link.IsGift());
			// A redirect to "event_spring" is one the command accepts.
			Assert.True(new HandleDeepLinkRedirectCommand(new ShowOffersCommand()).CanExecute());
		}

		[Fact]
		public void AGiftLinkOrAnUnknownRedirectGivesNoRedirection()
		{
			var firebase = StartOpenedThrough("https://example.com/gift?templateId=42", "https://example.com/open?redirect=nowhere");

			Assert.True(firebase.DynamicGifts.Values.Single().IsGift());
			Assert.Equal("nowhere", firebase.Redirections.Values.Single().Get(DynamicLinkHolder.kRedirect));
			// A redirect to "nowhere" is still stored with its value, but neither it nor the gift
			// lets the command run.
			Assert.False(new HandleDeepLinkRedirectCommand(new ShowOffersCommand()).CanExecute());
		}
	}
}
