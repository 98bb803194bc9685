/*
 * Tests how remote config and pointcut messages from the server change the running game.
 * ApplyConfig delivers a HESTIA_CONFIG whose config is the given game section serialised as a
 * string, then applies it on the EasyOnlineComponent. The tests use its _OverrideTables key to
 * change data table values, then apply an empty config so later tests see the plain tables again.
 * The pointcut tests deliver POINTCUT_TRIGGERED_ACK messages and read the result back from
 * PointcutHandler and ShowSavedPointcuts.
 */
using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.Scripts.Events;
using Ixtarex.CaptainPlanet;
using Newtonsoft.Json.Linq;
using Tests.Save;
using UserInterface.MainMenuCommands;
using Xunit;

namespace Tests.Online
{
	public class RemoteConfigTests
	{
		// The server's HESTIA_CONFIG, applied as the main menu's ApplyHestiaConfigCommand applies it.
		static void ApplyConfig(JObject game)
		{
			SaveTests.Deliver(ENetworkMessageType.HESTIA_CONFIG, new JObject {
				["config"] = new JObject { ["game"] = game }.ToString(), ["slot"] = 0, ["forced"] = true });
			TestApp.Start().World.GetGlobalComponent<EasyOnlineComponent>().ApplyHestiaConfig(true);
		}

		[Fact]
		public void ATableOverrideInTheRemoteConfigChangesTheTableValueUntilAConfigWithoutIt()
		{
			SaveTests.LoadedSave();
			var economy = TestApp.Start().World.GetGlobalComponent<EconomyDataTable>();
			long generationTime = economy.CurrenciesData[CurrencyType.Life].GenerationTime;

			// The override path mirrors the table layout, Economy, then Currencies, then Life,
			// down to the single field GenerationTime.
			ApplyConfig(new JObject { ["_OverrideTables"] = JObject.Parse("{ 'Economy': { 'Currencies': { 'Life': { 'GenerationTime': 900 } } } }") });
			Assert.Equal(900, economy.CurrenciesData[CurrencyType.Life].GenerationTime);

			ApplyConfig(new JObject());
			// A config without _OverrideTables brings back the value read before any override.
			Assert.Equal(generationTime, economy.CurrenciesData[CurrencyType.Life].GenerationTime);
		}

		[Fact]
		public void TheTimeHackGuardTurnedOnByTheRemoteConfigShowsItsPopupWhenTheClockJumpsAhead()
		{
			SaveTests.LoadedSave();
			var events = TestApp.Start().World.GetGlobalComponent<EventManager>();
			var shown = new System.Threading.Tasks.TaskCompletionSource<string>();
			// The existing handlers are kept so the finally block can put them back.
			var handlers = events.UI_ShowOKPopup;
			// The popup's answer is never given: answering yes exits the application.
			events.UI_ShowOKPopup = (answer, text, _, __) => shown.TrySetResult(text);
			try
			{
				// With no tolerance, the first step of 1 ms that the clock measures as longer counts as a jump ahead.
				ApplyConfig(new JObject { ["_OverrideTables"] = JObject.Parse("{ 'Config': { 'Config': { 'EnableTimeHack': { 'Value': true }, " +
					"'TimeStepInMillis': { 'Value': 1 }, 'TolleranceInMillis': { 'Value': 0 }, 'StopWhenInterupted': { 'Value': false } } } }") });

				// The popup may be raised on another thread, so the test blocks for up to 10 s on
				// the task; TrySetResult keeps further popups from throwing.
				Assert.True(shown.Task.Wait(10000));
			}
			finally
			{
				events.UI_ShowOKPopup = handlers;
				// An empty config removes the overrides, which turns the guard off again for the
				// other tests.
				ApplyConfig(new JObject());
			}
		}

		[Fact]
		public void ACompensationPointcutGivesItsGiftsAndIsShownAsAPopup()
		{
			SaveTests.LoadedSave();
			var world = TestApp.Start().World;
			var economy = world.GetGlobalComponent<Economy>();
			var command = new ShowSavedPointcuts();
			long gold = economy.GetBalance(CurrencyType.Gold);

			SaveTests.Deliver(ENetworkMessageType.POINTCUT_TRIGGERED_ACK, new JObject {
				["announcement"] = false, ["msg"] = "UI.CompensationTitle|UI.CompensationText",
				["gifts"] = new JArray(new JObject { ["item"] = "Gold", ["quantity"] = 50 }) });

			// The 50 gold is granted as soon as the message is delivered, before any popup is
			// shown.
			Assert.Equal(gold + 50, economy.GetBalance(CurrencyType.Gold));
			Assert.True(command.CanExecute());
			// The saved pointcut is read before the command is disposed; once disposed, the
			// command reports it can no longer run.
			var pointcut = world.GetGlobalComponent<PointcutHandler>().GetSavedPointcut();
			command.Dispose();
			Assert.Equal(PointcutType.COMPENSATION, pointcut.pointcutType);
			// The gift's quantity of 50 becomes the single reward's Amount.
			Assert.Equal(50, pointcut.rewards.Single().Amount);
			Assert.False(command.CanExecute());
		}

		[Fact]
		public void AnAnnouncementPointcutIsShownAsAnAnnouncement()
		{
			var world = TestApp.Start().World;
			var handler = world.GetGlobalComponent<PointcutHandler>();

			SaveTests.Deliver(ENetworkMessageType.POINTCUT_TRIGGERED_ACK, new JObject { ["announcement"] = true, ["msg"] = "UI.News" });

			var pointcut = handler.GetSavedPointcut();
			Assert.Equal(PointcutType.ANNOUNCEMENT, pointcut.pointcutType);
			// A message with no gifts yields null rewards, not an empty list.
			Assert.Null(pointcut.rewards);
			Assert.Equal("UI.News", pointcut.message);
		}
	}
}
