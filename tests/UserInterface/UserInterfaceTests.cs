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
			splash.btnStart.Visible = true;
			splash.btnStart.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, false));
			Assert.False(splash.btnStart.Visible);
		}
	}
}
