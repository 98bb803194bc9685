/*
 * Runs the merge-bomb tutorial as a chain of steps: three rounds in which the player is shown
 * tiles to tap, first ordinary balls and then the resulting power-ups, with timed pauses between
 * them, followed by free play until the level ends. StartStep sets up each step and EndStep undoes
 * it, pairing every event subscription with its removal. The first step must run before the others
 * because it fetches the shared FreeBlastTapLogic that later steps enable, disable and restrict.
 * The hole sprite is shared state too: ShowTapOnBalls creates it and ShowTapOnBallsEnded destroys
 * it, so each tap step owns exactly one.
 */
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
using System.Collections.Generic;
using System.Linq;
using UserInterface.Utils;

namespace UserInterface.Tutorials.ALT
{
    public sealed class MergeBombTutorialALT : TutorialBase<MergeBombTutorialALT.Step>
    {
        public override string ID => UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.MergeBombTuto);

        /// <summary>
        /// Declaration order groups the tutorial into three rounds of ball tap, pause, power-up
        /// tap, each preceded by a wait, then free play, the level-end wait and Finished.
        /// </summary>
        public enum Step
        {
            WaitForStageTransition,
            StartingDelay,
            ShowTapOnBalls,
            WaitForPowerUpCombo,
            ShowTapOnPowerUps,
            WaitForStageTransition2,
            ShowTapOnBallsSecond,
            WaitForPowerUpCombo2,
            ShowTapOnPowerUpsSecond,
            WaitForStageTransition3,
            ShowTapOnBallsThird,
            WaitForPowerUpCombo3,
            ShowTapOnPowerUpsThird,
            FreePlay,
            LevelEndSequence,
            Finished
        }

        /// <summary>
        /// Pause before each later round's ball hint, used only by WaitForStageTransition2 and
        /// WaitForStageTransition3; the first round waits for the real transition event instead.
        /// </summary>
        readonly Time waitAfterStageTransition = Time.FromSeconds(2.2f);
        /// <summary>
        /// Pause between a ball tap step and its power-up tap step, shared by all three
        /// WaitForPowerUpCombo steps.
        /// </summary>
        readonly Time waitAfterPowerUpCreation = Time.FromSeconds(1f);
        readonly Time startingDelay = Time.FromSeconds(0.3f);

        /// <summary>
        /// Assigned in WaitForStageTransition and reused by every later step, so it is null until
        /// that step has run.
        /// </summary>
        FreeBlastTapLogic tapLogic;
        /// <summary>
        /// Non-null only while a ShowTapOn step is active.
        /// </summary>
        Sprite hole;

        public MergeBombTutorialALT()
        {
            // Boosters cannot be generated during the guided rounds; FreePlay turns this back on.
            CanGenerateBoosters = false;
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStageTransition:
                    {
                        // Pausing stays off through every guided step until FreePlay enables it
                        // again.
                        PauseEnabled = false;
            
                        // The generic GoToNextStep<Stage> matches the event's Stage argument;
                        // EndStep must remove this exact method group or the handler would keep
                        // firing on later transitions.
                        Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep<Stage>;

                        tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
                        // Taps stay blocked until ShowTapOnBalls has built the highlight and hint,
                        // which is where they are re-enabled.
                        tapLogic.Enabled = false;
                    }
                    break;
            
                case Step.StartingDelay:
                    {
                        // Gives a 0.3 second pause after the stage transition before the first
                        // hint appears.
                        var coroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(startingDelay));
                    }
                    break;
                    
                case Step.ShowTapOnBalls:
                    {
                        // false selects ball tiles tagged with TutorialAffectedTileComponent, and
                        // the speech bubble takes the default bottom anchor.
                        ShowTapOnBalls(false, "Tutorial.MergeBombTuto_1_ALT");
                        // Paired with a TUTORIAL_COMPLETED event for the same progress id in
                        // EndStep.
                        Tracking.TutorialInteraction(new TutorialInteractionArgs{ tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT8_292_MergeID });
                    }
                    break;
            
                case Step.ShowTapOnBallsSecond:
                    {
                        // The second round places its speech bubble at the middle instead of the
                        // bottom.
                        ShowTapOnBalls(false, "Tutorial.MergeBombTuto_3_ALT", VerticalAnchor.Middle);
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT9_294_MergeID2 });
                    }
                    break;
            
                case Step.ShowTapOnBallsThird:
                    {
                        ShowTapOnBalls(false, "Tutorial.MergeBombTuto_5_ALT");
                        Tracking.TutorialInteraction(new TutorialInteractionArgs{ tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT10_296_MergeID3 });
                    }
                    break;
                    
                case Step.ShowTapOnPowerUps:
                    {
                        // true restricts taps to power-up tiles and puts the hand on the first one
                        // found.
                        ShowTapOnBalls(true, "Tutorial.MergeBombTuto_2_ALT");
                        Tracking.TutorialInteraction(new TutorialInteractionArgs{ tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT8_293_MergePowerUpID });
                    }
                    break;
            
                case Step.ShowTapOnPowerUpsSecond:
                    {
                        ShowTapOnBalls(true, "Tutorial.MergeBombTuto_4_ALT", VerticalAnchor.Middle);
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT9_295_MergePowerUpID2 });
                    }
                    break;
            
                case Step.ShowTapOnPowerUpsThird:
                    {
                        ShowTapOnBalls(true, "Tutorial.MergeBombTuto_6_ALT");
                        Tracking.TutorialInteraction(new TutorialInteractionArgs{ tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT10_297_MergePowerUpID3 });
                    }
                    break;
            
                case Step.WaitForPowerUpCombo:
                case Step.WaitForPowerUpCombo2:
                case Step.WaitForPowerUpCombo3:
                    {
                        // Blocks input during the 1 second pause so the player cannot tap before
                        // the power-up hint is shown.
                        tapLogic.Enabled = false;
                        var coroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitAfterPowerUpCreation));
                    }
                    break;
            
                case Step.WaitForStageTransition2:
                case Step.WaitForStageTransition3:
                    {
                        tapLogic.Enabled = false;
                        // Rounds 2 and 3 use a fixed 2.2 second delay rather than the stage
                        // transition event used by round 1.
                        var coroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitAfterStageTransition));
                    }
                    break;
                
                case Step.FreePlay:
                    {
                        // Restores everything the guided steps switched off; the two level
                        // subscriptions below are removed in EndStep for FreePlay.
                        CanGenerateBoosters = true;
                        PauseEnabled = true;
                        BoostersEnabled = true;
            
                        Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
                        Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFailed;
                    }
                    break;
            
                case Step.LevelEndSequence:
                    {
                        // Here the level finishing advances the tutorial, which moves it to
                        // Finished.
                        Root.GetGlobalComponent<EventManager>().OnLevelFinished += GoToNextStep;
                    }
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStageTransition:
                    {
                        // Mirrors the subscription made in StartStep for this step.
                        Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep<Stage>;
                    }
                    break;
            
                case Step.ShowTapOnBalls:
                    {
                        // Removes the hand, bubble and hole before the completion event is
                        // tracked.
                        ShowTapOnBallsEnded();
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT8_292_MergeID });
                    }
                    break;

                case Step.ShowTapOnBallsSecond:
                    {
                        ShowTapOnBallsEnded();
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT9_294_MergeID2 });
                    }
                    break;

                case Step.ShowTapOnBallsThird:
                    {
                        ShowTapOnBallsEnded();
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT10_296_MergeID3 });
                    }
                    break;

                case Step.ShowTapOnPowerUps:
                    {
                        ShowTapOnBallsEnded();
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT8_293_MergePowerUpID });
                    }
                    break;

                case Step.ShowTapOnPowerUpsSecond:
                    {
                        ShowTapOnBallsEnded();
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT9_295_MergePowerUpID2 });
                    }
                    break;

                case Step.ShowTapOnPowerUpsThird:
                    {
                        ShowTapOnBallsEnded();
                        Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = GameTrackingComponent.TutorialProgress.SoftT10_297_MergePowerUpID3 });
                    }
                    break;
            
                case Step.FreePlay:
                    {
                        // Undoes both FreePlay subscriptions so the handlers do not survive into
                        // LevelEndSequence.
                        Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
                        Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFailed;
                    }
                    break;
            
                case Step.LevelEndSequence:
                    {
                        Root.GetGlobalComponent<EventManager>().OnLevelFinished -= GoToNextStep;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows one guided tap: it picks the target tiles, limits taps to them, highlights them,
        /// darkens the character, cuts a 75 unit hole over the first target, attaches the hand and
        /// bubble, and finally enables taps. First() throws when no tile matches, so each tap step
        /// needs at least one tagged ball or one power-up in the safe area.
        /// </summary>
        private void ShowTapOnBalls(bool isPowerUp, string textID, VerticalAnchor alignPosition = VerticalAnchor.Bottom)
        {
            var tilesOnStage = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            // Power-ups are collected in both modes, so the ball round highlights existing
            // power-ups as well, while taps stay limited to the balls.
            List<Tile> powerUps = tilesOnStage.Where(t => t.IsPowerup).ToList();
            IEnumerable<Tile> balls = new List<Tile>();
            Tile firstHighlightedTile = null;
            
            if (!isPowerUp)
            {
                // balls is a lazy query, evaluated again by First, by the HashSet and by Union.
                balls = tilesOnStage.Where(t => t.GetComponent<TutorialAffectedTileComponent>() != null);
                firstHighlightedTile = balls.First();
                tapLogic.LimitTapToTiles = new HashSet<Tile>(balls);
            }
            else
            {
                firstHighlightedTile = powerUps.First();
                tapLogic.LimitTapToTiles = new HashSet<Tile>(powerUps);
            }
            
            // In the power-up round balls is still the empty list, so only power-ups are
            // highlighted.
            Tutorial.HighlightTiles(balls.Union(powerUps));
            Tutorial.DarkenCharacter();
            // ClusterCollected ends the step; FreeLimitTap lifts the restriction after any move.
            // The first is removed in ShowTapOnBallsEnded, the second in ClusterCollected.
            Root.GetGlobalComponent<EventManager>().OnClusterCollected += ClusterCollected;
            Root.GetGlobalComponent<EventManager>().OnMoved += FreeLimitTap;
            // The tile's world position is converted into Root's local space because the hole is
            // added as a child of Root.
            Vector2 holePosition = Root.Instance.WorldToLocal(firstHighlightedTile.GameObject.WorldPosition);
            float holeWidth = 75;
            hole = UITutorialUtils.CreateHoleSprite(holePosition, holeWidth);
            // Keeps the overlay sprite from taking pointer input itself.
            hole.MouseEnabled = false;
            Root.Instance.AddChild(hole);
            // The hand follows the first highlighted tile, not the hole alone.
            Tutorial.ShowTutorialHandOnMc(hole, followableTile:firstHighlightedTile);
            Tutorial.ShowTutorialSpeechBubble(textID, alignPosition: alignPosition);
            // Enabled last so no tap can land before the restriction and overlay are in place.
            tapLogic.Enabled = true;
        }

        /// <summary>
        /// Any move clears the tile restriction, so play is not locked if the move does not produce
        /// a cluster.
        /// </summary>
        private void FreeLimitTap(Tile obj)
        {
            tapLogic.LimitTapToTiles = null;
        }

        /// <summary>
        /// Collecting a cluster completes the current tap step: it drops the move handler, clears
        /// the tap limit and restores the character and highlight, and only then advances.
        /// </summary>
        private void ClusterCollected(Cluster obj)
        {
            Root.GetGlobalComponent<EventManager>().OnMoved -= FreeLimitTap;
            tapLogic.LimitTapToTiles = null;
            
            Tutorial.RestoreCharacter();
            Tutorial.RestoreHighlight();
            
            // Runs after all cleanup, so the next step starts with the tap limit already cleared.
            GoToNextStep();
        }

        /// <summary>
        /// Called from EndStep for each of the six ShowTapOn steps to undo what ShowTapOnBalls set
        /// up.
        /// </summary>
        private void ShowTapOnBallsEnded()
        {
            Root.GetGlobalComponent<EventManager>().OnClusterCollected -= ClusterCollected;
            Tutorial.HideTutorialHand();
            Tutorial.HideTutorialSpeechBubble();
            hole.TouchTap -= GoToNextStep;
            // The hole is detached from its parent, disposed, then set to null so the next round
            // builds a new one.
            hole.Parent.RemoveChild(hole);
            hole.Dispose();
            hole = null;
        }
    }
}
