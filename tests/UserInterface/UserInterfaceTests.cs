/*
 * Runs the UI layer's checks on the one shared application: each test first runs two frames
 * through TestApp.Tick, so the application and its UI root exist, then works on the menu stack, a
 * button, the loading screen, the blur or the splash. Tests whose calls start async work switch
 * the synchronization context to the application's context and restore it in finally, so that work
 * continues in later frames. Every test shares one menu stack, and the assembly turns off parallel
 * test runs.
 */
using Game.Components.PostProcess;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface;
using UserInterface.Components;
using UserInterface.Screens;
using Xunit;
using Root = UserInterface.Root;

namespace Tests.UI
{
	public class UserInterfaceTests
	{
		[Fact]
		public void StartCreatesRootOnTheWorldAndPushesSplash()
		{
			TestApp.Tick(2);
			// The SWF world component and Root.Instance must hold the very same root and stage
			// objects.
			var swf = TestApp.Start().World.WorldComponents.GetComponent<SWFComponent>();
			Assert.NotNull(swf);
			Assert.NotNull(Root.Instance);
			Assert.Same(swf.Root, Root.Instance);
			Assert.Same(swf.Stage, Root.Instance.Stage);
			Assert.True(Root.Instance.MenuStack.Contains(typeof(Splash)));
		}

		[Fact]
		public void TapOnTheStartButtonRunsItsHandler()
		{
			TestApp.Tick(2);
			var splash = Root.Instance.MenuStack.GetMenuByType<Splash>();
			// Made visible first so that the assertion below can only pass if the tap's handler
			// hides the button.
			splash.btnStart.Visible = true;
			splash.btnStart.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, false));
			Assert.False(splash.btnStart.Visible);
		}

		[Fact]
		public void ALoadingShownAgainWhileTheLastHideWaitsStaysUntilItsOwnHide()
		{
			TestApp.Tick(2);
			var stack = Root.Instance.MenuStack;
			var testContext = System.Threading.SynchronizationContext.Current;
			System.Threading.SynchronizationContext.SetSynchronizationContext(TestApp.Start().Context);
			try
			{
				// Show, hide, show with no frame between: the first hide is still waiting when the
				// second show comes. After 30 frames the loading must still be up, and only the
				// second hide takes it off the stack.
				IngameLoading.ShowLoading();
				IngameLoading.HideLoading();
				IngameLoading.ShowLoading();
				TestApp.Tick(30);
				Assert.True(IngameLoading.IsLoading);
				Assert.True(stack.Contains(typeof(IngameLoading)));
				IngameLoading.HideLoading();
				TestApp.Tick(30);
				Assert.False(stack.Contains(typeof(IngameLoading)));
			}
			finally
			{
				System.Threading.SynchronizationContext.SetSynchronizationContext(testContext);
			}
		}

		[Fact]
		public void ThePassInfoOpenedWithoutARunningPassClosesAgain()
		{
			TestApp.Tick(2);
			var below = Root.Instance.MenuStack.Top;
			var info = new VillainPassInfo();
			Root.Instance.MenuStack.Push(info);
			// The info screen closes itself when no pass runs; five seconds of frames is the
			// limit, and the menu below must be on top again.
			Assert.True(TestApp.TickUntil(() => !Root.Instance.MenuStack.Contains(info), 5));
			Assert.Same(below, Root.Instance.MenuStack.Top);
		}

		[Fact]
		public void ABuyButtonWithoutADescriptionReadsFreeForNoPrice()
		{
			TestApp.Tick(2);
			var button = new UIButtonBuy();
			// With no text and no price, the label must fall back to the localized "UI.Free"
			// string.
			button.text = null;
			button.SetPrice(null);
			Assert.Equal(Root.Instance.Localization.FormatString((LocId)"UI.Free"), button.Label);
		}

		// The splash taken off the stage while its intro plays ends its clean-up: its error message area leaves the debug layer.
		[Fact]
		public void TheSplashRemovedWhileItsIntroPlaysCleansUp()
		{
			TestApp.Tick(2);
			var stack = Root.Instance.MenuStack;
			// The splash pushes the Intro when its intro starts playing, so this wait puts the
			// removal below in the middle of the intro.
			Assert.True(TestApp.TickUntil(() => stack.Contains(typeof(Intro))));
			var testContext = System.Threading.SynchronizationContext.Current;
			System.Threading.SynchronizationContext.SetSynchronizationContext(TestApp.Start().Context);
			try
			{
				stack.Remove(stack.GetMenuByType<Splash>());
				TestApp.Tick(2);
				Assert.DoesNotContain(Layers.DebugLayer.Children, child => child.Name == "textErrorMessage");
				// A new start, as a restart brings it, up to the age gate.
				stack.Remove(stack.GetMenuByType<Intro>());
				stack.Push(typeof(Splash));
			}
			finally
			{
				System.Threading.SynchronizationContext.SetSynchronizationContext(testContext);
			}
			// Outside the try: the frames that TickUntil runs set the application's context
			// themselves.
			Assert.True(TestApp.TickUntil(() => stack.Top is AgeGate));
		}

		[Fact]
		public void HidingTheBlurWhenNoneIsShownCompletes()
		{
			TestApp.Tick(2);
			var blur = TestApp.Start().World.GetGlobalComponent<PopupBlur>();
			// No blur is shown, so two frames must be enough for the hide's task to complete.
			var hide = blur.HideAsync();
			TestApp.Tick(2);
			Assert.True(hide.IsCompleted);
			Assert.False(blur.IsBlurDisplayed);
		}
	}
}
