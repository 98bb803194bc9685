/*
 * Leads the player from the main menu into the photo wall. It points out, in turn, a story with a
 * photo, a reward entry and a story still in progress, advancing on taps, bubble dismissals or the
 * wall closing. StartStep sets up each step's hand, cover, speech bubble and event subscription,
 * and EndStep tears them down and records completion for tracking. One cancellation token source
 * is cancelled and replaced before each photo wall hand, so only the newest hand holds a live
 * token. The nested Condition decides when the tutorial may start, based on main menu entries and
 * photo wall openings.
 */
using System;
using System.Threading;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Game;
using Narrative = Game.Narrative;
using Game.Components;
using Game.PhotoWall;
using Game.Rewards;
using Game.Tracking;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tracking.DataClasses;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;

namespace UserInterface.Tutorials
{
    public class PhotoWallTutorial : TutorialBase<PhotoWallTutorial.Step>
    {
        public override string ID => "PhotoWallTutorial";

        /// <summary>
        /// Cancelled and recreated before each photo wall hand is shown, and cancelled again when
        /// that step ends.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set only when the tutorial starts on the main menu; the button-tap step relies on it.
        /// </summary>
        MainMenu mainMenu;
        /// <summary>
        /// Set at start when the wall is already on top, or once WaitForPhotoWall receives the
        /// opened wall.
        /// </summary>
        PhotoWall photoWall;

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.Start:
                    // On the main menu the tutorial waits until PhotoWallButtonShown becomes true.
                    // On an open photo wall it jumps straight to WaitForTapYourPicture. On any
                    // other menu it cancels.
                    var topMenu = Root.Instance.MenuStack.Top;
                    switch (topMenu)
                    {
                        case MainMenu mainMenu:
                            this.mainMenu = mainMenu;
                            WaitForProperty(mainMenu, nameof(mainMenu.PhotoWallButtonShown), true, GoToNextStep);
                            break;

                        case PhotoWall photoWall:
                            this.photoWall = photoWall;
                            GoToStep(Step.WaitForTapYourPicture);
                            break;

                        default:
                            CancelTutorial();
                            break;
                    }
                    break;

                case Step.ShowTapOnPhotoWall:
                    // Turns the hand by -45 degrees and shifts it by +40 on X and -80 on Y from
                    // where ShowTutorialHandOnMc placed it. Tapping the button advances.
                    var mcTop = Tutorial.ShowTutorialHandOnMc(mc: mainMenu.btnPhotoWall);
                    mcTop.RotationZ = -45f;
                    mcTop.X = mcTop.X + 40f;
                    mcTop.Y = mcTop.Y - 80f;
                    mainMenu.btnPhotoWall.TouchTap += GoToNextStep;
                    break;

                case Step.WaitForPhotoWall:
                    // The step only subscribes to OnEntered once WaitForMenu hands over the opened
                    // wall, and the cover stays up until that step ends.
                    Tutorial.ShowCover();
                    WaitForMenu((PhotoWall photoWall) =>
                    {
                        this.photoWall = photoWall;
                        photoWall.OnEntered += GoToNextStep;
                    });
                    break;

                case Step.WaitForTapYourPicture:
                    Tutorial.ShowCover();
                    // Scrolling stays off through this step and the next and is switched back on
                    // at the end of the ShowTapOnNextStory setup.
                    photoWall.EnableScrolling(false);
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource = new CancellationTokenSource();
                    // Targets the first story with a non-empty photo path. A returned difference
                    // of zero or more puts the bubble below; a negative one puts it above.
                    var indexDiff = photoWall.ShowTutorialHandOnFirstStory(s => !string.IsNullOrEmpty(s.PhotoPath), default(Vector2), false, new Range<int>(-1, 1), cancellationTokenSource.Token);
                    var speechBubble = Tutorial.ShowTutorialSpeechBubble("Tutorial.PhotoWall_1", alignPosition: indexDiff >= 0 ? VerticalAnchor.Below : VerticalAnchor.Above, characterPosition: Tutorial.CharacterPosition.Hidden, characterPose: "idle", arrowPosition: BubbleArrowPosition.left);
                    // Hiding the bubble advances; EndStep removes this handler.
                    Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.PhotoWall1 });
                    break;

                case Step.WaitForTapYourReward:
                    Tutorial.ShowCover();
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource = new CancellationTokenSource();
                    // Points at the first entry flagged as a reward; the bubble is always above
                    // here.
                    photoWall.ShowTutorialHandOnFirstEntry(e => e.IsReward, default(Vector2), cancellationTokenSource.Token);
                    Tutorial.ShowTutorialSpeechBubble("Tutorial.PhotoWall_2", alignPosition: VerticalAnchor.Above, characterPosition: Tutorial.CharacterPosition.Hidden, characterPose: "idle", arrowPosition: BubbleArrowPosition.left);
                    Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.PhotoWall2 });
                    break;

                case Step.ShowTapOnNextStory:
                    Tutorial.ShowCover();
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource = new CancellationTokenSource();
                    // With no in-progress story the step is skipped at once. Otherwise closing the
                    // wall ends it. Scrolling is re-enabled in both cases.
                    if (photoWall.HasValidEntry(s => s.IsInProgress))
                    {
                        var numPositionsFromTop = photoWall.ShowTutorialHandOnFirstStory(s => s.IsInProgress, default(Vector2), true, new Range<int>(-1, 1), cancellationTokenSource.Token);
                        photoWall.OnClose += GoToNextStep;
                        Tutorial.ShowTutorialSpeechBubble("Tutorial.PhotoWall_3", alignPosition: numPositionsFromTop >= 0 ? VerticalAnchor.Below : VerticalAnchor.Above, characterPosition: Tutorial.CharacterPosition.Hidden, characterPose: "idle", arrowPosition: BubbleArrowPosition.left);
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.PhotoWall3 });
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    photoWall.EnableScrolling(true);
                    break;
            }
        }

        /// <summary>
        /// Each step's teardown hides what its setup showed and removes its handler. The three
        /// photo wall steps also cancel their hand token and track TUTORIAL_COMPLETED with the
        /// matching PhotoWall progress value.
        /// </summary>
        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.Start:
                    break;

                case Step.ShowTapOnPhotoWall:
                    Tutorial.HideTutorialHand();
                    mainMenu.btnPhotoWall.TouchTap -= GoToNextStep;
                    break;

                case Step.WaitForPhotoWall:
                    photoWall.OnEntered -= GoToNextStep;
                    Tutorial.HideCover();
                    break;

                case Step.WaitForTapYourPicture:
                    cancellationTokenSource.Cancel();
                    Tutorial.HideCover();
                    Tutorial.HideTutorialHand();
                    Tutorial.HideTutorialSpeechBubble();
                    photoWall.HideTutorialHand();
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.PhotoWall1 });
                    break;

                case Step.WaitForTapYourReward:
                    cancellationTokenSource.Cancel();
                    Tutorial.HideCover();
                    Tutorial.HideTutorialHand();
                    Tutorial.HideTutorialSpeechBubble();
                    photoWall.HideTutorialHand();
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.PhotoWall2 });
                    break;

                case Step.ShowTapOnNextStory:
                    cancellationTokenSource.Cancel();
                    Tutorial.HideCover();
                    Tutorial.HideTutorialHand();
                    Tutorial.HideTutorialSpeechBubble();
                    photoWall.HideTutorialHand();
                    photoWall.OnClose -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.PhotoWall3 });
                    break;
            }
        }

        /// <summary>
        /// Finished has no case in StartStep or EndStep.
        /// </summary>
        public enum Step
        {
            Start,
            ShowTapOnPhotoWall,
            WaitForPhotoWall,
            WaitForTapYourPicture,
            WaitForTapYourReward,
            ShowTapOnNextStory,
            Finished,
        }

        /// <summary>
        /// Checks its rules on main menu entry and whenever the photo wall has finished entering
        /// after becoming the top menu.
        /// </summary>
        public class Condition : TutorialCondition
        {
            protected override void RegisterEvents()
            {
                Root.GetGlobalComponent<EventManager>().OnEnterMainMenu += EnterMainMenu;
                Root.Instance.MenuStack.StackChanged += MenuStackChanged;
            }

            protected override void UnregisterEvents()
            {
                Root.GetGlobalComponent<EventManager>().OnEnterMainMenu -= EnterMainMenu;
                Root.Instance.MenuStack.StackChanged -= MenuStackChanged;
            }

            private void EnterMainMenu(EnterMainMenuEventArgs args) => Check();

            /// <summary>
            /// One-shot handler: it unsubscribes itself on the first OnEntered and then checks.
            /// Check therefore runs after the wall has entered, not when the wall is pushed.
            /// </summary>
            private void MenuStackChanged(object sender, MenuEventArgs args)
            {
                var topMenu = Root.Instance.MenuStack.Top;
                if (topMenu is PhotoWall photoWall)
                {
                    EventHandler onPhotoWallEntered = null;
                    onPhotoWallEntered = (photoWallEnterSender, photoWallEnterArgs) =>
                    {
                        photoWall.OnEntered -= onPhotoWallEntered;
                        Check();
                    };
                    photoWall.OnEntered += onPhotoWallEntered;
                }
            }

            private void Check()
            {
                var progression = Root.GetGlobalComponent<Progression>();
                // All five rules must hold. On success the condition fires and stops listening, so
                // later events cannot fire it again.
                if (HasPhoto && progression.UncheckedStoryRewards.None() && IsLowLevel && !IsRedirecting && MainPhotoExists)
                {
                    Fulfilled();
                    UnregisterEvents();
                }
            }

            private bool MainPhotoExists => Root.GetGlobalComponent<Narrative.NarrativeMode>().MainPhotoExists();

            private bool HasPhoto => Root.GetGlobalComponent<Narrative.NarrativeMode>().HasPhoto();

            /// <summary>
            /// Strictly below 50: a player with 49 completed levels qualifies and one with 50 does
            /// not.
            /// </summary>
            private bool IsLowLevel => Root.GetGlobalComponent<PlayerSave>().LevelsCompleted < 50;

            /// <summary>
            /// Any pending redirection blocks the tutorial.
            /// </summary>
            private bool IsRedirecting => Root.Instance.Redirection != null;
        }
    }
}
