/*
 * Drives a two-step tap tutorial for whatever SoftTutorialType it is given. StartStep and EndStep
 * set up and tear down each step, and the base class's GoToNextStep advances on events. The two
 * tooltip steps share StartStep(int) and FinishStep(int), which pick text, lit tiles and tracking
 * progress by step number 1 or 2, so the level marks its tiles with TutorialAffectedTileComponent
 * step values. Collecting a cluster ends each tooltip step, and a timed pause separates the two.
 * OnStart and OnStop attach and detach a cancel for when the level intro or the level closes.
 */
using System.Collections.Generic;
using System.Linq;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Stage = Game.Scripts.Stages.Stage;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
    public class TwoStepObjectTutorial :
        TutorialBase<TwoStepObjectTutorial.Step>
    {
        public enum Step
        {
            WaitForTransition,
            ShowTooltipOne,
            WaitForNext,
            ShowTooltipTwo,
            FreePlay,
            LevelEndSequence,
            Finished
        }

        #region Properties

        public SoftTutorialType TutorialType { get; }

        public override string ID => UITutorialUtils.GetIdBySoftTutorialType(this.TutorialType);

        /// <summary>
        /// Looked up on each use rather than cached.
        /// </summary>
        private EventManager EventManager => Root.GetGlobalComponent<EventManager>();

        private GameLogic GameLogic => Root.GetGlobalComponent<GameLogic>();

        /// <summary>
        /// Built from the constructor's seconds value, so the default of 1 gives a one-second
        /// pause.
        /// </summary>
        private Time WaitTimeForNextStep => Time.FromSeconds(waitingTimeBetweenSteps);

        #endregion

        #region Private Members

        private float waitingTimeBetweenSteps;

        private FreeBlastTapLogic tapLogic;

        private Sprite hole;

        #endregion

        public TwoStepObjectTutorial(SoftTutorialType tutorialType, float waitingTimeBetweenSteps = 1)
        {
            this.TutorialType = tutorialType;
            this.waitingTimeBetweenSteps = waitingTimeBetweenSteps;

            // All three stay off through the tooltip steps and are turned on together in FreePlay.
            this.CanGenerateBoosters = false;
            this.PauseEnabled = false;
            this.BoostersEnabled = false;
        }

        #region TutorialBase

        protected override void OnStart()
        {
            // Closing the level intro or the level at any point cancels the tutorial. OnStop
            // removes both handlers so they don't outlive it.
            this.EventManager.OnLevelIntroClosed += CancelTutorial;
            this.EventManager.OnLevelClosed += CancelTutorial;
        }

        protected override void OnStop()
        {
            this.EventManager.OnLevelIntroClosed -= CancelTutorial;
            this.EventManager.OnLevelClosed -= CancelTutorial;
        }

        protected override void StartStep(TwoStepObjectTutorial.Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    EventManager.OnStageTransitionFinished +=
                        GoToNextStep<Stage>;
                    // tapLogic is only assigned here, and both tooltip steps and WaitForNext use
                    // it.
                    tapLogic =
                        Root.GetGlobalComponent<FreeBlastTapLogic>();
                    break;

                case Step.ShowTooltipOne:
                    StartStep(1);
                    break;

                case Step.WaitForNext:
                    tapLogic.Enabled = false;
                    // Taps are off and no event handler is attached in this step. The coroutine
                    // from WaitForSomeAction is all it starts.
                    Root.Instance.UIComponents.AddComponent<Coroutine>(
                        WaitForSomeAction(WaitTimeForNextStep));
                    break;

                case Step.ShowTooltipTwo:
                    StartStep(2);
                    break;

                case Step.FreePlay:
                    CanGenerateBoosters = true;
                    PauseEnabled = true;
                    BoostersEnabled = true;
                    // These are the base class's ending and failing handlers, and EndStep removes
                    // them again.
                    GameLogic.OnLevelEnding += OnLevelEnding;
                    EventManager.OnLevelFinished += OnLevelFailed;
                    break;

                case Step.LevelEndSequence:
                    // The next OnLevelFinished moves the tutorial on to Finished.
                    EventManager.OnLevelFinished +=
                        GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        protected override void EndStep(TwoStepObjectTutorial.Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    EventManager.OnStageTransitionFinished -=
                        GoToNextStep<Stage>;
                    break;

                case Step.ShowTooltipOne:
                    FinishStep(1);
                    break;

                case Step.ShowTooltipTwo:
                    FinishStep(2);
                    break;

                case Step.FreePlay:
                    GameLogic.OnLevelEnding -= OnLevelEnding;
                    EventManager.OnLevelFinished -= OnLevelFailed;
                    break;

                case Step.LevelEndSequence:
                    EventManager.OnLevelFinished -=
                        GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Shows tooltip number step, where step is 1 or 2. FinishStep with the same number removes
        /// every hook this method attaches.
        /// </summary>
        private void StartStep(int step)
        {
            var targetSteps = new List<int> { 0, step };

            var textId = UITutorialUtils.GetSpeechBubbleTextId(TutorialType, step);
            var speechBubble = Tutorial.ShowTutorialSpeechBubble(textId, null,
                VerticalAnchor.BOTTOM, Tutorial.CharacterPosition.Hidden,
                "idle", true);
            // Collecting any cluster ends the tooltip step.
            EventManager.OnClusterCollected += GoToNextStep<Cluster>;
            var hud = Root.Instance.MenuStack.GetMenuByType(typeof(UserInterface.Screens.IngameHUD)) as UserInterface.Screens.IngameHUD;
            // Places the bubble from the HUD's skill display. With a bubble height of 120 the
            // offset is 20, and with the original display at Y 300 the top is 300 - 60 = 240, so
            // the bubble sits at Y 260. With the other display the top is that display's Y,
            // unchanged.
            float bubbleOffset = speechBubble.Height / 6;
            var topY = UserInterface.Screens.IngameHUD.UseOriginalSkillDisplay
                        ? hud.skillDisplayOriginal.Y - speechBubble.Height / 2
                        : hud.skillDisplay.Y;
            speechBubble.Y = topY + bubbleOffset;

            var tiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            // Tiles with component Step 0 show in both tooltip steps, and the rest only in the
            // step they name. A tile without the component gives null, which matches neither
            // value, so it is left out.
            var tilesToHighlight =
                tiles.Where(t =>
                    t.GetComponent<TutorialAffectedTileComponent>()?.Step == 0 ||
                    t.GetComponent<TutorialAffectedTileComponent>()?.Step == step);

            // When no tile matches, this step sets no highlight and no tap limit.
            if (tilesToHighlight.Any())
            {
                // Tiles whose IsHighlightable is false are left unlit. Every tile in the set
                // already has the component, so the fallback to true never applies.
                var tilesToHighlightTapabble =
                    tilesToHighlight.Where(targetTile =>
                        targetTile.GetComponent<TutorialAffectedTileComponent>()?.IsHighlightable ?? true);
                Tutorial.HighlightTiles(tilesToHighlightTapabble);

                // Taps are limited to the tiles whose IsTappable is true, copied once into a set.
                var tilesToHighlightHighlightabble =
                    tilesToHighlight.Where(targetTile =>
                        targetTile.GetComponent<TutorialAffectedTileComponent>()?.IsTappable ?? true);
                tapLogic.LimitTapToTiles = new HashSet<Tile>(tilesToHighlightHighlightabble);
            }

            // The hand and hole go on the first matching tile, whether or not it is tappable. With
            // no match the step shows only the bubble.
            var tapTile = tilesToHighlight.FirstOrDefault();
            if (tapTile != null)
            {
                var targetPositionInWorld = Root.Instance.WorldToLocal(tapTile.GameObject.WorldPosition);
                float circularHoleRadius = 75f;
                hole = UITutorialUtils.CreateHoleSprite(targetPositionInWorld, circularHoleRadius);
                hole.MouseEnabled = false;
                Root.Instance.AddChild(hole);
                Tutorial.ShowTutorialHandOnMc(hole, 0, false, false, true, tapTile);
            }

            Tutorial.DarkenCharacter();
            // Taps come back on after WaitForNext turned them off.
            tapLogic.Enabled = true;
            Tracking.TutorialInteraction(new TutorialInteractionArgs
            {
                tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                tutorialProgress = UITutorialUtils.GetTrackingTutorialProgressByType(TutorialType, step)
            });

        }

        /// <summary>
        /// Undoes StartStep for the same number. It detaches the cluster handler, hides the bubble
        /// and hand, undoes the highlight and darkening, lifts the tap limit and removes the hole
        /// if one was made, then tracks completion.
        /// </summary>
        private void FinishStep(int step)
        {
            EventManager.OnClusterCollected -= GoToNextStep<Cluster>;

            Tutorial.HideTutorialSpeechBubble();
            Tutorial.HideTutorialHand();
            Tutorial.RestoreHighlight();
            Tutorial.RestoreCharacter();

            tapLogic.LimitTapToTiles = null;
            // hole is null when StartStep found no matching tile.
            if (hole != null)
            {
                hole.Parent.RemoveChild(hole);
                hole.Dispose();
                hole = null;
            }

            Tracking.TutorialInteraction(new TutorialInteractionArgs
            {
                tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                tutorialProgress = UITutorialUtils.GetTrackingTutorialProgressByType(TutorialType, step)
            });
        }
    }
}
