/*
 * Runs a scripted tutorial for the board-rearrange booster as a step machine, in the order of the
 * Step enum. Each step's StartStep subscribes to the event or input that ends it, and EndStep
 * unsubscribes and hides what it showed. After the stage transition, the booster is made infinite
 * and a hand points at it. The tutorial then waits for the helper menu, for activation (a
 * deactivation loops back to the tap prompt) and for the finish animation, shows a reminder, then
 * unlocks normal play. The booster count saved at the start is written back either in OnStop or at
 * the end of FreePlay, and closing the level intro or the level cancels the tutorial.
 */
using Game;
using Game.Boosters;
using Game.Inventories;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Stage = Game.Scripts.Stages.Stage;
using Ixtarex.Engine.UI.Layout;
using UserInterface.MovieClips;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
    public class BoardRearrangeTutorial : TutorialBase<BoardRearrangeTutorial.Step>
    {
        /// <summary>
        /// Member order matters because OnStop compares steps with &lt; and &gt;. Inserting a step
        /// before FreePlay puts it inside the range where a cancel restores the booster.
        /// </summary>
        public enum Step
        {
            WaitForStart = 0,
            ShowTapOnBooster,
            WaitForBoosterUse,
            WaitForBoosterActivation,
            WaitBoosterAnimationToEnd,
            ShowBoosterReminder,
            FreePlay,
            LevelEndSequence,
            Finished
        }

        public override string ID
        {
            get { return "BoardRearrangeTutorial"; }
        }

        private IngameHUDBoardRearrangeButton btnBoardRearrange;
        /// <summary>
        /// Fetched from the IngameHUD on first use and cached once non-null. If MenuStack is null,
        /// the whole null-conditional chain yields null and the lookup is retried on the next
        /// access.
        /// </summary>
        private IngameHUDBoardRearrangeButton BtnBoardRearrange
        {
            get { return btnBoardRearrange ?? (btnBoardRearrange = Root.Instance.MenuStack?.GetMenuByType<IngameHUD>().btnBoardRearrange); }
        }

        private Inventory inventory;

        private Inventory Inventory
        {
            get { return inventory ?? (inventory = Root.GetGlobalComponent<Inventory>()); }
        }

        private BoardRearrangeHelper boardRearrangeHelper;

        private IngameHUD ingameHUD;

        /// <summary>
        /// Rearrange booster count read in WaitForStart, before ShowTapOnBooster makes the booster
        /// infinite; later written back by RestoreBooster.
        /// </summary>
        private int initialBoardRearrangeCount;

        /// <summary>
        /// Generation stays off and boosters stay hidden until FreePlay turns both back on.
        /// </summary>
        public BoardRearrangeTutorial()
        {
            CanGenerateBoosters = false;
            HideBoostersAtStart = true;
        }

        protected override void OnStart()
        {
            // Closing the intro or the level cancels the tutorial; OnStop removes both handlers
            // again.
            Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed += CancelTutorial;
            Root.GetGlobalComponent<EventManager>().OnLevelClosed += CancelTutorial;
        }

        protected override void OnStop()
        {
            Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed -= CancelTutorial;
            Root.GetGlobalComponent<EventManager>().OnLevelClosed -= CancelTutorial;

            // A cancel before FreePlay puts the booster back here; FreePlay's end does it otherwise.
            if (CurrentStep > Step.WaitForStart && CurrentStep < Step.FreePlay)
            {
                // Example: a cancel during WaitForBoosterActivation (value 3) restores here. A
                // cancel during LevelEndSequence (7) does nothing, because EndStep(FreePlay)
                // already restored. WaitForStart is excluded because the booster is not yet
                // infinite then.
                UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterRearrange, BtnBoardRearrange, false);
                UITutorialUtils.RestoreBooster(BoosterType.BoosterRearrange, initialBoardRearrangeCount);
            }
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    // Pause and every other booster button are locked, so the rearrange button is
                    // the only booster the player can use until FreePlay.
                    PauseEnabled = false;
                    ingameHUD = Root.Instance.MenuStack.GetMenuByType<IngameHUD>();
                    ingameHUD.CanEnableBoosters = false;
                    ingameHUD.btnHammer.MouseEnabled = false;
                    ingameHUD.btnSkillCharge.MouseEnabled = false;
                    ingameHUD.btnColumnClearer.MouseEnabled = false;
                    ingameHUD.btnRowClearer.MouseEnabled = false;

                    // The generic overload drops the Stage argument, so the first finished stage
                    // transition advances to ShowTapOnBooster.
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished +=
                        GoToNextStep<Stage>;

                    // Read here, while the inventory still holds the real count, before
                    // ShowTapOnBooster sets the booster infinite.
                    initialBoardRearrangeCount = Inventory.GetKeyValuePair("BoosterRearrange").Value;

                    // Kept disabled until the hand and bubble are shown in the next step.
                    BtnBoardRearrange.MouseEnabled = false;
                    break;

                case Step.ShowTapOnBooster:
                    // Infinite, so the tutorial works even when the player owns zero rearrange
                    // boosters.
                    UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterRearrange, BtnBoardRearrange, true);
                    MovieClip tutorialHand = Tutorial.ShowTutorialHandOnMc(BtnBoardRearrange);
                    // ScaleX -1 mirrors the hand horizontally, and the rotation tilts it by 45
                    // degrees.
                    tutorialHand.ScaleX = -1;
                    tutorialHand.RotationZ = 45;

                    BtnBoardRearrange.Visible = true;
                    BoostersEnabled = true;
                    BtnBoardRearrange.MouseEnabled = true;
                    // A tap moves to WaitForBoosterUse. EndStep removes this handler, so
                    // re-entering this step does not attach it twice.
                    BtnBoardRearrange.TouchTap += GoToNextStep<object, TouchEventArgs>;
                    BtnBoardRearrange.Refresh();

                    Control speechBubble = Tutorial.ShowTutorialSpeechBubble("Tutorial.BoardRearrangeTuto_1");
                    speechBubble.Y -= 200f;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.BoardRearrange_Show,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.BoardRearrange
                    });
                    break;

                case Step.WaitForBoosterUse:
                    // The helper menu may not be on the stack yet when the tap is handled. Either
                    // way, the field is set before the step advances.
                    boardRearrangeHelper = Root.Instance.MenuStack.GetMenuByType<BoardRearrangeHelper>();
                    if (boardRearrangeHelper == null)
                        WaitForMenu<BoardRearrangeHelper>(result =>
                        {
                            boardRearrangeHelper = result;
                            GoToNextStep();
                        });
                    else
                        GoToNextStep();

                    break;

                case Step.WaitForBoosterActivation:
                    // Activation advances to WaitBoosterAnimationToEnd. Deactivation sends the
                    // player back to the tap prompt.
                    Root.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeActivated +=
                        OnBoosterActivated;
                    Root.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeDeactivated +=
                        OnBosterDeactivated;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.BoardRearrange_Show,
                        tutorialProgress =
                            GameTrackingComponent.TutorialProgress.BoardRearrange_BoosterSelected
                    });
                    break;

                case Step.WaitBoosterAnimationToEnd:
                    // The end of the rearrange animation moves on to the reminder.
                    Root.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeFinished += GoToNextStep;
                    break;

                case Step.ShowBoosterReminder:
                    // A hand is placed on the button but kept invisible;
                    // EndStep(ShowBoosterReminder) calls HideTutorialHand.
                    tutorialHand = Tutorial.ShowTutorialHandOnMc(BtnBoardRearrange, 0f, true, true, false, null, false);
                    tutorialHand.Visible = false;

                    speechBubble = Tutorial.ShowTutorialSpeechBubble("Tutorial.BoardRearrangeTuto_2", arrowPosition: BubbleArrowPosition.none);
                    speechBubble.Y -= 200f;
                    // Dismissing the reminder bubble starts FreePlay.
                    Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.BoardRearrange_Show,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.BoardRearrange_BoosterOut
                    });
                    break;
                case Step.FreePlay:
                    // Undoes every lock set in WaitForStart and in the constructor, returning the
                    // level to normal play.
                    CanGenerateBoosters = true;
                    HideBoostersAtStart = false;
                    PauseEnabled = true;
                    ingameHUD.CanEnableBoosters = true;
                    ingameHUD.btnHammer.MouseEnabled = true;
                    ingameHUD.btnSkillCharge.MouseEnabled = true;
                    ingameHUD.btnColumnClearer.MouseEnabled = true;
                    ingameHUD.btnRowClearer.MouseEnabled = true;

                    // These three subscriptions exist only during FreePlay; EndStep(FreePlay)
                    // removes them.
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFailed;
                    Root.GetGlobalComponent<EventManager>().OnMovesPurchased += OnMovesPurchased;
                    break;

                case Step.LevelEndSequence:
                    // The next LevelFinished event moves to Finished.
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished +=
                        GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        /// <summary>
        /// Each subscription added in StartStep is removed in the matching case here. This matters
        /// because ShowTapOnBooster can be entered more than once.
        /// </summary>
        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -=
                        GoToNextStep<Stage>;
                    break;
                case Step.ShowTapOnBooster:
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();
                    BtnBoardRearrange.TouchTap -= GoToNextStep<object, TouchEventArgs>;
                    // Refresh is called after the handler change, as in StartStep, so the button
                    // redraws with its current state.
                    BtnBoardRearrange.Refresh();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.BoardRearrange_Tap,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.BoardRearrange
                    });
                    break;
                case Step.WaitForBoosterUse:
                    // Nothing was subscribed in StartStep for this step, so there is nothing to
                    // undo.
                    break;
                case Step.WaitForBoosterActivation:
                    Root.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeActivated -=
                        OnBoosterActivated;
                    Root.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeDeactivated -=
                        OnBosterDeactivated;
                    break;
                case Step.WaitBoosterAnimationToEnd:
                    Root.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeFinished -= GoToNextStep;
                    break;
                case Step.ShowBoosterReminder:
                    Tutorial.HideTutorialHand();
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.BoardRearrange_Tap,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.BoardRearrange_BoosterOut
                    });
                    break;
                case Step.FreePlay:
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFailed;
                    Root.GetGlobalComponent<EventManager>().OnMovesPurchased -= OnMovesPurchased;
                    // The normal restore path: the infinite flag is cleared, then the count saved
                    // in WaitForStart is written back.
                    UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterRearrange, BtnBoardRearrange, false);
                    UITutorialUtils.RestoreBooster(BoosterType.BoosterRearrange, initialBoardRearrangeCount);
                    break;
                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -=
                        GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        /// <summary>
        /// Buying moves during FreePlay sets the rearrange booster infinite again. The saved count
        /// is still restored when FreePlay ends.
        /// </summary>
        private void OnMovesPurchased()
        {
            UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterRearrange, BtnBoardRearrange, true);
        }

        /// <summary>
        /// Records the tap on the activated booster, then advances from WaitForBoosterActivation to
        /// WaitBoosterAnimationToEnd.
        /// </summary>
        private void OnBoosterActivated()
        {
            Tracking.TutorialInteraction(new TutorialInteractionArgs
            {
                tutorialAction = GameTrackingComponent.TutorialAction.BoardRearrange_Tap,
                tutorialProgress = GameTrackingComponent.TutorialProgress.BoardRearrange_BoosterSelected
            });
            GoToNextStep();
        }

        /// <summary>
        /// Records the cancel and hides the hand, then jumps back to ShowTapOnBooster, which shows
        /// the hand and bubble again and waits for a new tap.
        /// </summary>
        private void OnBosterDeactivated()
        {
            Tracking.TutorialInteraction(new TutorialInteractionArgs
            {
                tutorialAction = GameTrackingComponent.TutorialAction.BoardRearrange_Cancel,
                tutorialProgress = GameTrackingComponent.TutorialProgress.BoardRearrange_BoosterSelected
            });
            Tutorial.HideTutorialHand();
            GoToStep(Step.ShowTapOnBooster);
        }
    }
}
