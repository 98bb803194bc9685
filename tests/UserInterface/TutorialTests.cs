using System.IO;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.Boosters;
using Game.Inventories;
using Game.Online;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Tutorials;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Tests.Level;
using UserInterface.Screens;
using UserInterface.Tutorials;
using Xunit;
using Root = UserInterface.Root;
using UITutorialUtils = UserInterface.Utils.UITutorialUtils;

namespace Tests.UI
{
	public class TutorialTests
	{
		[Fact]
		public void TheFirstHardTutorialStartsAndOnceFinishedDoesNotStartAgain()
		{
			var world = TestApp.Start().World;
			world.GetGlobalComponent<PlayerSaveStorage>();
			world.GetGlobalComponent<LevelDataTable>().Reload();
			TestApp.Tick(2);
			// The main-menu scene brings its tutorial manager (a scene component, not a global one), started on the loaded
			// profile; the world stand-in keeps the one it made on demand, whose data an earlier profile reset cleared.
			var old = Root.Instance.TutorialManager;
			old.GameObject.RemoveComponent(old);
			var manager = Root.Instance.TutorialManager;
			Assert.Equal(TutorialABTestVersion.A, manager.SaveData.ABVersion);

			UITutorialUtils.InitAndTryStartTutorials();
			Assert.Equal("FirstTimeTutorial", manager.CurrentTutorial?.ID);

			// Finishing sends FINISH_TUTORIAL, a message that marks the save as changed.
			var save = world.GetGlobalComponent<PlayerSave>();
			long dirtiness = save.SaveData.DirtinessCounter;
			manager.CurrentTutorial.CancelTutorial();
			manager.SetTutorialFinished("FirstTimeTutorial");
			Assert.Equal(dirtiness + 1, save.SaveData.DirtinessCounter);

			// The next start does not start the finished tutorial again but the first unfinished hard one.
			Assert.True(manager.IsTutorialFinished("FirstTimeTutorial"));
			UITutorialUtils.InitAndTryStartTutorials();
			Assert.Equal("PowerupTutorial", manager.CurrentTutorial?.ID);
		}

		// A tutorial cancelled in a step whose start was tracked (as the steps track it) reports that step as skipped.
		[Fact]
		public void ATutorialCancelledInAStartedStepReportsThatStepAsSkipped()
		{
			var world = TestApp.Start().World;
			TestApp.Tick(2);
			world.GetGlobalComponent<EasyOnlineComponent>().InitializeCaptainPlanet();
			var tracking = world.GetGlobalComponent<GameTrackingComponent>();
			var tutorial = new HammerTutorial();
			tutorial.Start();
			var progress = GameTrackingComponent.TutorialProgress.tutorial_hammer_select;
			tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = progress });
			string log = Path.Combine(GlfStream.SavePath, "tracking.log");
			int before = File.ReadAllLines(log).Length;

			tutorial.CancelTutorial();

			Assert.Contains(File.ReadAllLines(log).Skip(before), line => line.Contains($"\"tutorial_action\":{(int)GameTrackingComponent.TutorialAction.TUTORIAL_ACTION_SKIP}")
				&& line.Contains($"\"tutorial_progress\":{(int)progress}"));
			Assert.Equal(GameTrackingComponent.TutorialProgress.NONE, tracking.LastStartedTutorialProgress);
		}

		// The hammer tutorial makes the hammer free while it teaches it (a free one is added to use): a level left before the
		// tutorial's free play leaves the player the hammers they had, and the hammer no longer free.
		[Fact]
		public void TheHammerTutorialCancelledBeforeItsFreePlayPutsTheHammerBack()
		{
			// The hammer unlocks at the third level.
			using var level = LevelScene.Load(2, null, null, 5, "BallRed", 10, null, ("BallRed", 0, 0), ("BallBlue", 1, 0), ("BallRed", 2, 0), ("BallGreen", 6, 0));
			var inventory = level.World.GetGlobalComponent<Inventory>();
			while (inventory.GetKeyValuePair("BoosterHammer").Value > 0)
				inventory.RemoveItem(new BoosterHammer());
			var tutorial = new HammerTutorial();
			tutorial.Start();
			level.Start();
			Assert.Equal(HammerTutorial.Step.ShowTapOnHammer, tutorial.CurrentStep);

			var hammer = UserInterface.Root.Instance.MenuStack.GetMenuByType<IngameHUD>().btnHammer;
			hammer.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true, 0, true));
			hammer.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, 0, true));
			hammer.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true, 0, true));
			level.Settle(2);
			Assert.Equal(HammerTutorial.Step.UseHammer, tutorial.CurrentStep);
			Assert.Equal(1, inventory.GetKeyValuePair("BoosterHammer").Value);

			// Leaving the level cancels the tutorial.
			level.Logic.GiveUp();
			Assert.Equal(0, inventory.GetKeyValuePair("BoosterHammer").Value);
			Assert.False(level.Logic.HammerSkill.IsInfiniteAllowed);
		}
	}
}
