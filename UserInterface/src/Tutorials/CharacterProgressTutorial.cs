/*
 * Guides the player to tap the character unlock progress widget on the main menu. The nested
 * Condition listens for entry to the main menu and is fulfilled when the top menu is a MainMenu
 * whose progress widget is visible. The steps then run in enum order: WaitForStart shows a cover
 * and waits for a MainMenu, WaitForAnimation waits for that menu's CharacterUnlockProgressShown to
 * become true, and ShowTapHand points a hand at the widget until it is tapped. Each EndStep case
 * undoes what its StartStep case set up, and both ends of the tap step send a tracking event.
 */
using Manhattan;
using UserInterface.Screens;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Game.Scripts.Events;
using Game.Tracking;
using Game.Tracking.DataClasses;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
	public class CharacterProgressTutorial : TutorialBase<CharacterProgressTutorial.Step>
	{
		public enum Step
		{
			WaitForStart,
			WaitForAnimation,
			ShowTapHand,
			Finished
		}

		public class Condition : TutorialCondition
		{
			protected override void RegisterEvents()
			{
				var eventManager = Root.GetGlobalComponent<EventManager>();
				eventManager.OnEnterMainMenu += EnterMainMenu;
			}
			protected override void UnregisterEvents()
			{
				var eventManager = Root.GetGlobalComponent<EventManager>();
				eventManager.OnEnterMainMenu -= EnterMainMenu;
			}

			void EnterMainMenu(EnterMainMenuEventArgs args)
			{
				// Only the menu on top of the stack counts, so if another menu covers the main
				// menu this event leaves the condition unfulfilled.
				if (Root.Instance.MenuStack.Top is MainMenu mainMenu)
				{
					if (mainMenu.characterUnlockProgress.Visible)
						Fulfilled();
				}
			}
		}

		EventManager eventManager;
		/// <summary>
		/// Set by the WaitForStart callback and read by every later step, so those steps depend on
		/// WaitForStart having found a MainMenu.
		/// </summary>
		MainMenu mainMenu;

		public override string ID => "CharacterProgressTutorial";

		protected override void StartStep(Step step)
		{
			switch (step)
			{
				case Step.WaitForStart:
					// The cover stays up through WaitForAnimation and is removed in that step's
					// EndStep.
					Tutorial.ShowCover();
					{
						eventManager = Root.GetGlobalComponent<EventManager>();
						WaitForMenu<MainMenu>(result => {
							mainMenu = result;
							GoToNextStep();
						});
					}
					break;
				case Step.WaitForAnimation:
					// The hand appears only after this property turns true.
					WaitForProperty(mainMenu, nameof(mainMenu.CharacterUnlockProgressShown), true, GoToNextStep);
					break;

				case Step.ShowTapHand:
					Tutorial.ShowTutorialHandOnMc(mainMenu.characterUnlockProgress, 0f, true, true, true, null, true);
					// Removed again in EndStep, so later taps on the widget don't advance the
					// tutorial a second time.
					mainMenu.characterUnlockProgress.TouchTap += GoToNextStep;
					mainMenu.characterUnlockProgress.Refresh();
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupShow,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ResourceIntro,
					});
					break;
			}
		}
		protected override void EndStep(Step step)
		{
			switch (step)
			{
				case Step.WaitForStart:
					break;
				case Step.WaitForAnimation:
					Tutorial.HideCover();

					break;

				case Step.ShowTapHand:
					Tutorial.HideTutorialHand();
					mainMenu.characterUnlockProgress.Refresh();
					mainMenu.characterUnlockProgress.TouchTap -= GoToNextStep;
					Tracking.TutorialInteraction(new TutorialInteractionArgs()
					{
						tutorialAction = GameTrackingComponent.TutorialAction.TutorialPopupSkip,
						tutorialProgress = GameTrackingComponent.TutorialProgress.ResourceIntro,
					});
					break;
			}
		}
	}
}
