/*
 * Teaches the hammer booster during a level. After the stage transition it makes the hammer
 * infinite and points at its button until tapped, then waits for the hammer to be used. It then
 * lets the level play out before restoring the player's real hammer count. StartStep attaches each
 * step's handlers and EndStep detaches the same ones, so a step's handlers live only while it is
 * current. initialHammerCount is written in WaitForStart and read when FreePlay ends, or when the
 * tutorial stops during ShowTapOnHammer or UseHammer. OnStart and OnStop wrap the whole run with
 * cancel handlers for closing the level or its intro.
 */
using Game;
using Game.Boosters;
using Game.Components;
using Game.Inventories;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Tracking.DataClasses;
using Game.Tutorials;

using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

using UserInterface.Screens;
using static UserInterface.Screens.Narrative;

using UserInterface.MovieClips;
using UserInterface.Utils;
using Point = Ixtarex.Engine.UI.Flash.Geom.Point;

namespace UserInterface.Tutorials
{
    public class HammerTutorial : TutorialBase<HammerTutorial.Step>
    {
        private IngameHUDHammerButton btnHammer;
        private Inventory inventory;
        private int initialHammerCount;

        override public string ID { get { return "HammerTutorial"; } }

        /// <summary>
        /// While MenuStack is null this returns null and caches nothing, so a later access tries
        /// again. Once found, the same button is reused for the rest of the run.
        /// </summary>
        private IngameHUDHammerButton BtnHammer
        {
            get { return btnHammer ?? (btnHammer = Root.Instance.MenuStack?.GetMenuByType<IngameHUD>().btnHammer); }
        }

        private Inventory Inventory
        {
            get { return inventory ?? (inventory = Root.GetGlobalComponent<Inventory>()); }
        }

        public HammerTutorial()
        {
            // Booster generation stays off and boosters start hidden until FreePlay switches both
            // back.
            CanGenerateBoosters = false;
            HideBoostersAtStart = true;
        }

        protected override void StartStep(Step step)
        {
            MovieClip hand;
            Control speechBubble;
            switch (step)
            {
                case Step.WaitForStart:
                    // Pausing stays off from here until FreePlay.
                    PauseEnabled = false;
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep;
                    // Saved before the hammer is made infinite, so the real count can be restored
                    // when FreePlay ends or the tutorial is cancelled before it.
                    initialHammerCount = Inventory.GetKeyValuePair("BoosterHammer").Value;
                    break;

                case Step.ShowTapOnHammer:
                    // The hammer stays infinite through UseHammer and FreePlay. Only FreePlay's
                    // EndStep, or OnStop during the two earlier steps, turns it off and writes
                    // initialHammerCount back.
                    UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterHammer, BtnHammer, true);
                    hand = Tutorial.ShowTutorialHandOnMc(BtnHammer, 0f, true, true, true);
                    // ScaleX of -1 mirrors the hand horizontally, and RotationZ tilts it by 45.
                    hand.ScaleX = -1;
                    hand.RotationZ = 45;
                    BtnHammer.Visible = true;

                    BoostersEnabled = true;

                    // A tap on the button advances the tutorial; EndStep detaches this handler and
                    // calls Refresh again.
                    BtnHammer.TouchTap += GoToNextStep;
                    BtnHammer.Refresh();

                    speechBubble = Tutorial.ShowTutorialSpeechBubble(
                    "Tutorial.IngameBoosterTuto_1",
                    null,
                    VerticalAnchor.Hide,
                    Tutorial.CharacterPosition.Hidden,
                    "idle",
                    true);

                    // The bubble's Y is reduced by 200 from where ShowTutorialSpeechBubble placed
                    // it.
                    speechBubble.Y -= 200;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.PopupOpen,
                        tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_hammer_select
                    });
                    break;

                case Step.UseHammer:
                    // Using the hammer advances. Deactivating it unused logs a cancel and falls
                    // back to ShowTapOnHammer, which shows the hand and attaches the tap handler
                    // again.
                    Root.GetGlobalComponent<EventManager>().UI_HammerTime += OnHammerTime;
                    Root.GetGlobalComponent<EventManager>().UI_OnHammerDeactivate += OnHammerDeactivate;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.PopupOpen,
                        tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_hammer_use
                    });
                    break;

                case Step.FreePlay:
                    // Turns back on the booster generation, booster display and pausing that the
                    // constructor and WaitForStart switched off.
                    CanGenerateBoosters = true;
                    HideBoostersAtStart = false;
                    PauseEnabled = true;
                    // These three handlers stay attached only until FreePlay ends.
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFailed;
                    Root.GetGlobalComponent<EventManager>().OnMovesPurchased += OnMovesPurchased;

                    break;

                case Step.LevelEndSequence:
                    // Finishing the level moves the tutorial out of its last active step.
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += GoToNextStep;
                    break;
            }
        }

        /// <summary>
        /// Attached only during FreePlay; after every moves purchase it sets the hammer infinite
        /// again.
        /// </summary>
        private void OnMovesPurchased()
        {
            UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterHammer, BtnHammer, true);
        }

        /// <summary>
        /// The cancel handlers cover the whole run rather than one step, so they are attached here
        /// and not in StartStep.
        /// </summary>
        protected override void OnStart()
        {
            Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed += CancelTutorial;
            Root.GetGlobalComponent<EventManager>().OnLevelClosed += CancelTutorial;
        }

        protected override void OnStop()
        {
            Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed -= CancelTutorial;
            Root.GetGlobalComponent<EventManager>().OnLevelClosed -= CancelTutorial;

            // A cancel before FreePlay puts the hammer back here; FreePlay's end does it otherwise.
            if (CurrentStep == Step.ShowTapOnHammer || CurrentStep == Step.UseHammer)
            {
                UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterHammer, BtnHammer, false);
                UITutorialUtils.RestoreBooster(BoosterType.BoosterHammer, initialHammerCount);
            }
        }

        /// <summary>
        /// Subscribed only during UseHammer. Jumping back repeats the tap prompt, so a player who
        /// backs out of the hammer is asked again.
        /// </summary>
        private void OnHammerDeactivate()
        {
            Tracking.TutorialInteraction(new TutorialInteractionArgs()
            {
                tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.Cancel,
                tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_hammer_use
            });
            GoToStep(Step.ShowTapOnHammer);
        }

        /// <summary>
        /// Logs the close of the use prompt before advancing.
        /// </summary>
        private void OnHammerTime()
        {
            Tracking.TutorialInteraction(new TutorialInteractionArgs()
            {
                tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.Close,
                tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_hammer_use
            });
            GoToNextStep();
        }

        /// <summary>
        /// Each case removes what the matching StartStep case added. Ending ShowTapOnHammer hides
        /// the hand and bubble but leaves the hammer infinite for the steps that follow.
        /// </summary>
        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep;
                    break;

                case Step.ShowTapOnHammer:
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();

                    BtnHammer.TouchTap -= GoToNextStep;
                    BtnHammer.Refresh();


                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.Close,
                        tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_hammer_select
                    });
                    break;

                case Step.UseHammer:
                    Root.GetGlobalComponent<EventManager>().UI_HammerTime -= OnHammerTime;
                    Root.GetGlobalComponent<EventManager>().UI_OnHammerDeactivate -= OnHammerDeactivate;
                    break;

                case Step.FreePlay:
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFailed;
                    Root.GetGlobalComponent<EventManager>().OnMovesPurchased -= OnMovesPurchased;

                    // Infinite mode is switched off first, then the count saved in WaitForStart is
                    // passed back. For example, 2 is passed whatever happened while the hammer was
                    // infinite.
                    UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterHammer, BtnHammer, false);
                    UITutorialUtils.RestoreBooster(BoosterType.BoosterHammer, initialHammerCount);
                    break;

                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= GoToNextStep;
                    break;
            }
        }

        /// <summary>
        /// Only OnHammerDeactivate jumps to a named step here; Finished has no setup or teardown in
        /// either switch.
        /// </summary>
        public enum Step
        {
            WaitForStart,

            ShowTapOnHammer,

            UseHammer,

            FreePlay,

            LevelEndSequence,

            Finished
        }
    }
}
