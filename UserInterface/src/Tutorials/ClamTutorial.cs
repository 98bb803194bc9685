/*
 * Runs the scripted clam tutorial as a chain of steps, from waiting for the first stage transition
 * to free play and the level end. Each case in StartStep adds handlers, tap limits or a timed
 * wait, and the matching case in EndStep removes them, so each step cleans up only what it set up.
 * The three tap steps share ShowTapOnBalls, which highlights the tiles tagged for that step,
 * restricts taps to them and marks one with a hole sprite and hand. ClusterCollected then clears
 * the restrictions and moves on. Boosters stay off from construction until FreePlay, and
 * CancelTutorial is wired to the intro-closed and level-closed events for the tutorial's whole
 * lifetime.
 */
using Game.Boosters;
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
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;
using System.Collections.Generic;
using System.Linq;

namespace UserInterface.Tutorials
{
    public class ClamTutorial : TutorialBase<ClamTutorial.Step>
    {
        /// <summary>
        /// Steps are listed in the order the tutorial plays them; StartStep and EndStep switch on
        /// these values, and the three Show steps pass 1, 2 and 3 as the tile tag they highlight.
        /// </summary>
        public enum Step
        {
            WaitForFirstStageTransition,
            ShowTapOnBalls,
            WaitForClosing,
            ShowTapOnPowerUpBalls,
            WaitForPowerUp,
            ShowTapOnPowerUp,
            FreePlay,
            LevelEndSequence,
            Finished,
        }
        
        public override string ID
        {
            get { return UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ClamTuto); }
        }
        
        /// <summary>
        /// Pause used by the WaitForPowerUp step before the power-up tap is shown.
        /// </summary>
        private readonly Time waitAfterPowerUpCreation = Time.FromSeconds(0.5f);
        /// <summary>
        /// Pause used by the WaitForClosing step after the first tap, before the power-up balls are
        /// shown.
        /// </summary>
        private readonly Time waitForClamClosing = Time.FromSeconds(1.0f);
        /// <summary>
        /// Fetched in the first step and reused by every later step, so those steps depend on that
        /// one having run.
        /// </summary>
        private FreeBlastTapLogic tapLogic;
        /// <summary>
        /// Set by ShowTapOnBalls and disposed and nulled by EndStep of each of the three Show
        /// steps, so only one exists at a time.
        /// </summary>
        private Sprite hole;

        public ClamTutorial()
        {
            // Stays false until the FreePlay step turns it back on.
            CanGenerateBoosters = false;
        }

        protected override void OnStart()
        {
            // Closing the level intro or the level itself cancels the tutorial; OnStop removes
            // these same handlers, so the two methods must stay paired.
            Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed += CancelTutorial;
            Root.GetGlobalComponent<EventManager>().OnLevelClosed += CancelTutorial;
        }

        protected override void OnStop()
        {
            Root.GetGlobalComponent<EventManager>().OnLevelIntroClosed -= CancelTutorial;
            Root.GetGlobalComponent<EventManager>().OnLevelClosed -= CancelTutorial;
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForFirstStageTransition:
                    PauseEnabled = false;
                    // Advances only once the first stage transition has finished; EndStep removes
                    // this handler again.
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep<Stage>;
                    // Taps are off until ShowTapOnBalls has set its tile limit, so the player
                    // cannot play ahead of the first hint.
                    tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
                    tapLogic.Enabled = false;
                    break;
                case Step.ShowTapOnBalls:
                    ShowTapOnBalls("Tutorial.ClamTuto_1", 1);
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.PAUSE_GAME,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.CLAM_3
                    });
                    break;
                case Step.WaitForClosing:
                    // Taps are disabled during the timed wait so nothing else is collected while
                    // the board settles.
                    tapLogic.Enabled = false;
                    Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitForClamClosing));
                    break;
                case Step.ShowTapOnPowerUpBalls:
                    ShowTapOnBalls("Tutorial.ClamTuto_2", 2);
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.PAUSE_GAME,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.CLAM_4
                    });
                    break;
                case Step.WaitForPowerUp:
                    tapLogic.Enabled = false;
                    Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitAfterPowerUpCreation));
                    break;
                case Step.ShowTapOnPowerUp:
                    ShowTapOnBalls("Tutorial.ClamTuto_3", 3);
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.PAUSE_GAME,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.CLAM_5
                    });
                    break;
                case Step.FreePlay:
                    // Hints are over, so boosters, pausing and booster buttons are switched back
                    // on together.
                    CanGenerateBoosters = true;
                    PauseEnabled = true;
                    BoostersEnabled = true;
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFailed;
                    break;
                case Step.LevelEndSequence:
                    // The level-finished event is now the trigger for reaching Finished.
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForFirstStageTransition:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep<Stage>;
                    break;
                case Step.ShowTapOnBalls:
                    Root.GetGlobalComponent<EventManager>().OnClusterCollected -= ClusterCollected;
                    Tutorial.HideTutorialHand();
                    Tutorial.HideTutorialSpeechBubble();
                    hole.TouchTap -= GoToNextStep<object, TouchEventArgs>;
                    hole.Parent.RemoveChild(hole);
                    hole.Dispose();
                    hole = null;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.PAUSE_GAME_CONFIRM,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.CLAM_3
                    });
                    break;
                case Step.ShowTapOnPowerUpBalls:
                    Root.GetGlobalComponent<EventManager>().OnClusterCollected -= ClusterCollected;
                    Tutorial.HideTutorialHand();
                    Tutorial.HideTutorialSpeechBubble();
                    hole.TouchTap -= GoToNextStep<object, TouchEventArgs>;
                    hole.Parent.RemoveChild(hole);
                    hole.Dispose();
                    hole = null;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.PAUSE_GAME_CONFIRM,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.CLAM_4
                    });
                    break;
                case Step.ShowTapOnPowerUp:
                    Root.GetGlobalComponent<EventManager>().OnClusterCollected -= ClusterCollected;
                    Tutorial.HideTutorialHand();
                    Tutorial.HideTutorialSpeechBubble();
                    hole.TouchTap -= GoToNextStep<object, TouchEventArgs>;
                    hole.Parent.RemoveChild(hole);
                    hole.Dispose();
                    hole = null;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.PAUSE_GAME_CONFIRM,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.CLAM_5
                    });
                    break;
                case Step.FreePlay:
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFailed;
                    break;
                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        /// <summary>
        /// Tiles carry a TutorialAffectedTileComponent whose Step selects them. Tiles without that
        /// component give null and are never chosen. In step 3, power-ups already on the board take
        /// precedence: with two power-ups present, taps are limited to both and the hand points at
        /// the first. In steps 1 and 2 the first tagged tile is the target, and First throws if no
        /// tile is tagged.
        /// </summary>
        private void ShowTapOnBalls(string textID, int highlightTileStep)
        {
            var targetTiles = Root.GetGlobalComponent<Game.Scripts.Level>().TilesOnStageInSafeArea
                .Where(t => t.GetComponent<TutorialAffectedTileComponent>()?.Step == highlightTileStep);
            
            var targetPowerups = new List<Tile>();
            // Only the third hint looks for power-ups; pre-level boosters are left out so the hint
            // points at a power-up made during play.
            if (highlightTileStep == 3)
            {
                targetPowerups = Root.GetGlobalComponent<Game.Scripts.Level>().TilesOnStageInSafeArea
                .Where(t => t.IsPowerup && !t.IsPreLevelBooster).ToList();
            }

            // An empty power-up list yields null from FirstOrDefault, so the first tagged tile is
            // used instead.
            var targetTile = targetPowerups?.FirstOrDefault() ?? targetTiles.First();
            // Tiles without a component default to highlightable through the ?? true.
            Tutorial.HighlightTiles(targetTiles.Union(targetPowerups)
                .Where(
                tile => tile.GetComponent<TutorialAffectedTileComponent>()?.IsHighlightable ?? true)
                );
            Tutorial.DarkenCharacter();

            // The limit is set before taps are re-enabled at the end, so no unrestricted tap can
            // get through.
            tapLogic.LimitTapToTiles = new HashSet<Tile>(targetPowerups.Count > 0 ? targetPowerups : targetTiles);
            Root.GetGlobalComponent<EventManager>().OnClusterCollected += ClusterCollected;

            // The hole is placed in Root's local space, where it is added as a child.
            var targetTilePositionInTutorialScreen = Root.Instance.WorldToLocal(targetTile.GameObject.WorldPosition);
            hole = UITutorialUtils.CreateHoleSprite(targetTilePositionInTutorialScreen, 75f);
            // The hole is a visual cutout only and does not receive pointer input.
            hole.MouseEnabled = false;
            Root.Instance.AddChild(hole);
            Tutorial.ShowTutorialHandOnMc(hole, 0f, false, false, true, targetTile);
            var bubble = Tutorial.ShowTutorialSpeechBubble(textID, character: null, VerticalAnchor.Top, Tutorial.CharacterPosition.Hidden, characterPose: "idle");

            var ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            // The bubble lines up with whichever skill display the HUD uses; the original one is
            // offset upward by half the bubble height.
            bubble.Y = IngameHUD.UseOriginalSkillDisplay
                        ? ingameHUD.skillDisplayOriginal.Y - bubble.Height / 2
                        : ingameHUD.skillDisplay.Y;

            tapLogic.Enabled = true;
        }

        /// <summary>
        /// Any cluster collected while subscribed counts, but the tap limit means only the target
        /// tiles can produce one.
        /// </summary>
        private void ClusterCollected(Cluster cluster)
        {
            tapLogic.LimitTapToTiles = null;
            Tutorial.RestoreCharacter();
            Tutorial.RestoreHighlight();
            GoToNextStep();
        }
    }
}
