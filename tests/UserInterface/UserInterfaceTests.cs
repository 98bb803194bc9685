using Game.Components.PostProcess;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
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
			// The button is made visible first, so the false check below can only pass if the tap
			// handler hid it.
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
			// Show and hide run with the application's synchronization context as current, so work
			// they post is run by the ticks. The test's own context is restored in finally.
			System.Threading.SynchronizationContext.SetSynchronizationContext(TestApp.Start().Context);
			try
			{
				IngameLoading.ShowLoading();
				IngameLoading.HideLoading();
				// This second show comes while the first hide is still pending. After 30 ticks the
				// loading must still be up, and only the later hide removes it.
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
			// With no pass running, the info closes itself. The wait gives up after 5 ticks, and
			// the menu that was on top before the push must be on top again.
			Assert.True(TestApp.TickUntil(() => !Root.Instance.MenuStack.Contains(info), 5));
			Assert.Same(below, Root.Instance.MenuStack.Top);
		}

		[Fact]
		public void HidingTheBlurWhenNoneIsShownCompletes()
		{
			TestApp.Tick(2);
			var blur = TestApp.Start().World.GetGlobalComponent<PopupBlur>();
			var hide = blur.HideAsync();
			TestApp.Tick(2);
			Assert.True(hide.IsCompleted);
			Assert.False(blur.IsBlurDisplayed);
		}
	}
}
