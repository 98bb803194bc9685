/*
 * Guides the player to the main menu's start button once new post-progress levels have been added.
 * The nested Condition waits for that global event. The tutorial then walks through its Step
 * values. StartStep subscribes handlers and sends "started" tracking, and EndStep removes the same
 * handlers and sends "completed" tracking. Because of this pairing, the two switches must change
 * together.
 */
using UserInterface.Screens;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Tracking;
using Game.Tracking.DataClasses;

namespace UserInterface.Tutorials
{
    public class PostProgressTutorial : TutorialBase<PostProgressTutorial.Step>
    {
        /// <summary>
        /// Subscribes and unsubscribes the same handler on the global EventManager, so the Register
        /// and Unregister overrides must stay symmetric.
        /// </summary>
        public new class Condition : TutorialCondition
        {
            // Events.

            protected override void RegisterEvents()
            {
                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                eventManager.OnNewPostProgressLevelsAdded += OnNewPostProgressLevelsAdded;
            }

            protected override void UnregisterEvents()
            {
                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                eventManager.OnNewPostProgressLevelsAdded -= OnNewPostProgressLevelsAdded;
            }

            // Events handlers.

            private void OnNewPostProgressLevelsAdded()
            {
                // Any raise of the event fulfils the condition; the handler takes no arguments, so
                // the number of levels added is never checked.
                Fulfilled();
            }
        }

        /// <summary>
        /// Finished has no case in StartStep or EndStep.
        /// </summary>
        public enum Step
        {
            WaitForStart,
            WaitForStartButton,
            ShowTapOnStartButton,
            Finished,
        }

        // Properties.

        public override string ID
        {
            get
            {
                return "PostProgressTutorial";
            }
        }

        // Tutorial overrides.

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    Tracking.TutorialInteraction(new TutorialInteractionArgs() { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.PostProgressTutorial });
                    // When the main menu is already on top, WaitForStartButton is skipped and the
                    // tutorial jumps straight to the hand hint.
                    if (Root.Instance.MenuStack.Top is MainMenu)
                    {
                        mainMenu = Root.Instance.MenuStack.Top as MainMenu;
                        GoToStep(Step.ShowTapOnStartButton);
                    }
                    else
                    {
                        // If another menu is on top, the tutorial waits for a MainMenu, stores it,
                        // and advances to the next step.
                        WaitForMenu<MainMenu>(result =>
                        {
                            mainMenu = result;
                            GoToNextStep();
                        });
                    }
                    break;
                case Step.WaitForStartButton:
                    // GoToNextStep is hooked as a method group so that EndStep can remove exactly
                    // the same delegate.
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnMainMenuButtonsShown += GoToNextStep;
                    break;
                case Step.ShowTapOnStartButton:
                    // The tap handler is attached only inside the delayed callback, so a tap made
                    // before the hand appears does not advance. Any tap on the stage counts, not
                    // only a tap on the button.
                    Tween.DelayedCall(500f, (x) =>
                    {
                        MovieClip tutorialHandMC = Tutorial.ShowTutorialHandOnMc(mainMenu.btnStart);
                        // The negative ScaleX mirrors the hand, and the 70-degree rotation angles
                        // it toward btnStart.
                        tutorialHandMC.ScaleX = -1f;
                        tutorialHandMC.RotationZ = 70f;
                        Root.Instance.Stage.TouchTap += GoToNextStep;
                    });
                    Tracking.TutorialInteraction(new TutorialInteractionArgs() { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.PostProgressTutorial_StartButton });
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    Tracking.TutorialInteraction(new TutorialInteractionArgs() { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.PostProgressTutorial });
                    break;
                case Step.WaitForStartButton:
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnMainMenuButtonsShown -= GoToNextStep;
                    break;
                case Step.ShowTapOnStartButton:
                    // Hides the hand and detaches the stage tap handler that was added in the
                    // delayed callback.
                    Tutorial.HideTutorialHand();
                    Root.Instance.Stage.TouchTap -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs() { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.PostProgressTutorial_StartButton });
                    break;
            }
        }

        /// <summary>
        /// Set during WaitForStart, either directly or through the WaitForMenu callback, and read
        /// by ShowTapOnStartButton to locate btnStart.
        /// </summary>
        private MainMenu mainMenu;
    }
}
