/*
 * Guides the player through using one pre-level booster on the level intro screen: tap the booster
 * slot, buy the booster if none is owned, select the slot, then tap the start button. The
 * constructor picks the slot that matches the tutorial type and sets its booster type. Each
 * StartStep case attaches a handler that moves the flow on, and the matching EndStep case detaches
 * it and clears the hand and bubble. Tracking logs a start event when StartBuy begins and a
 * completion event when Start ends.
 */
using Game;
using Game.DataTables;
using Game.Scripts.Events;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Game.Boosters;
using Game.Tracking.DataClasses;
using UserInterface.MovieClips;
using UserInterface.Screens;
using static Game.Tracking.GameTrackingComponent;
using static UserInterface.Utils.UITutorialUtils;

namespace UserInterface.Tutorials
{
    public sealed class PreLevelBoosterTutorial : TutorialBase<PreLevelBoosterTutorial.Step>
    {
        public enum Step
        {
            StartBuy,
            BuyBooster,
            SelectBooster,
            Start,
            Finished
        }

        /// <summary>
        /// Looked up once in the constructor, and the same screen instance is used for every step.
        /// </summary>
        private readonly LevelIntro levelIntro;

        /// <summary>
        /// Chosen by tutorial type in the constructor; for any type other than the three handled
        /// cases it stays null.
        /// </summary>
        private readonly BoosterSlot targetBoosterSlot;

        private readonly SoftTutorialType tutorialType;

        /// <summary>
        /// The ID differs per tutorial type, so each booster tutorial is its own tutorial with its
        /// own ID.
        /// </summary>
        public override string ID => GetIdByTutorialType(tutorialType);

        /// <summary>
        /// Example: SoftTutorialType.BombTuto yields "PreLevelBoosterTutorial_BombTuto", because
        /// interpolating an enum writes its member name.
        /// </summary>
        public static string GetIdByTutorialType(SoftTutorialType tutorialType)
        {
            return $"{"PreLevelBoosterTutorial"}_{tutorialType}";
        }

        public PreLevelBoosterTutorial(TutorialLevelCondition condition)
        {
            levelIntro = Root.Instance.MenuStack?.GetMenuByType<LevelIntro>();

            tutorialType = condition.TutorialType;

            switch (tutorialType)
            {
                case SoftTutorialType.BombTuto:
                    targetBoosterSlot = levelIntro.boosterBomb;
                    // Setting the booster type on the slot means the slot shows the booster being
                    // taught.
                    targetBoosterSlot.BoosterType = BoosterType.BoosterBomb;
                    break;
                case SoftTutorialType.RocketTuto:
                    targetBoosterSlot = levelIntro.boosterRocket;
                    targetBoosterSlot.BoosterType = BoosterType.BoosterRocket;
                    break;
                case SoftTutorialType.DiscoBallTuto:
                    targetBoosterSlot = levelIntro.boosterDiscoBall;
                    targetBoosterSlot.BoosterType = BoosterType.BoosterDiscoBall;
                    break;
            }
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.StartBuy:
                    // The cover goes up at once, but the hand and bubble only appear after the
                    // 1000 ms delay; the tracking event below fires without waiting.
                    Tutorial.ShowCover(0);
                    Tween.DelayedCall(1000, _ =>
                    {
                        Tutorial.ShowTutorialHandOnMc(targetBoosterSlot);
                        targetBoosterSlot.Refresh();
                        // Tapping the slot ends StartBuy; EndStep removes this handler, so coming
                        // back to StartBuy after a cancelled purchase does not add it twice.
                        targetBoosterSlot.TouchTap += GoToNextStep;
                        Tutorial.ShowTutorialSpeechBubble("Tutorial.PreLevelBoosterTuto_1", null, VerticalAnchor.BOTTOM, Tutorial.CharacterPosition.Hidden, "idle", true);
                    });
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GetTrackingTutorialProgressByType(tutorialType, 0)
                    });
                    break;
                case Step.BuyBooster:
                    // With no boosters owned, the step waits for the purchase result; if one is
                    // already owned, it jumps straight to Start and skips SelectBooster.
                    if (targetBoosterSlot.Amount == 0)
                    {
                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnBoosterBuyFinished += OnBoosterBuyFinished;
                    }
                    else
                    {
                        GoToStep(Step.Start);
                    }
                    break;
                case Step.SelectBooster:
                    Tutorial.ShowCover(0);
                    Tween.DelayedCall(1000, _ =>
                    {
                        Tutorial.ShowTutorialHandOnMc(targetBoosterSlot);
                        targetBoosterSlot.Refresh();
                        targetBoosterSlot.TouchTap += GoToNextStep;
                    });
                    break;
                case Step.Start:
                    Tutorial.ShowTutorialHandOnMc(levelIntro.btnStart);
                    levelIntro.btnStart.TouchTap += GoToNextStep;
                    break;
            }
        }

        /// <summary>
        /// Reached only through the subscription made in BuyBooster. A completed purchase moves the
        /// flow on; a cancelled one goes back to StartBuy, so the hand and prompt show again.
        /// </summary>
        private void OnBoosterBuyFinished(bool bought)
        {
            if (bought)
            {
                GoToNextStep();
            }
            else
            {
                GoToStep(Step.StartBuy);
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.StartBuy:
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();
                    targetBoosterSlot.TouchTap -= GoToNextStep;
                    targetBoosterSlot?.Refresh();
                    break;
                case Step.BuyBooster:
                    // This runs for both BuyBooster branches, including the one that jumped to
                    // Start without subscribing.
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnBoosterBuyFinished -= OnBoosterBuyFinished;
                    break;
                case Step.SelectBooster:
                    Tutorial.HideTutorialHand();
                    targetBoosterSlot.TouchTap -= GoToNextStep;
                    targetBoosterSlot?.Refresh();
                    break;
                case Step.Start:
                    Tutorial.HideTutorialHand();
                    levelIntro.btnStart.TouchTap -= GoToNextStep;
                    // Completion is logged with the same progress value (index 0) as the start
                    // event in StartBuy.
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GetTrackingTutorialProgressByType(tutorialType, 0)
                    });
                    break;
            }
        }
    }
}
