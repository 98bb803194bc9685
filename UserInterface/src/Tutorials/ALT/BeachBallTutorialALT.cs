/*
 * Runs a fixed, step-by-step beach ball tutorial on the board. StartStep sets up each step and
 * EndStep undoes it, and event handlers move between steps by calling the base class's
 * GoToNextStep. The board's FreeBlastTapLogic is fetched in the first step and kept in tapLogic.
 * The two tap steps limit tapLogic to a highlighted tile set and mark one tile with a hole sprite
 * and a pointing hand. ShowTapOnBalls creates the hole and the cluster handler, and
 * ShowTapOnBallsEnded must follow it to remove them. Once free play starts, pause and boosters
 * return and the level's end drives the last steps.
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
using Game.Scripts.BoardElements;
using UserInterface.Utils;

namespace UserInterface.Tutorials.ALT
{
    public class BeachBallTutorialALT :
        TutorialBase<BeachBallTutorialALT.Step>
    {
        public enum Step
        {
            WaitForTransition,
            ShowBallAndLine,
            ShowBallsFirst,
            WaitForNext,
            ShowBallsSecond,
            FreePlay,
            LevelEndSequence,
            Finished
        }

        public override string ID => UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BeachBallTuto);

        private FreeBlastTapLogic tapLogic;

        private Sprite hole;

        /// <summary>
        /// Length of the pause in the WaitForNext step, which sits between the two tap steps.
        /// </summary>
        private readonly Time waitForNextMove = Time.FromSeconds(1);

        public BeachBallTutorialALT()
        {
            // Booster generation stays off until the FreePlay step turns it back on.
            CanGenerateBoosters = false;
        }

        #region TutorialBase

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    PauseEnabled = false;
                    // tapLogic is only assigned here, so every later step that touches it relies
                    // on this step having run first.
                    tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
                    tapLogic.Enabled = false;

                    var eventManager = Root.GetGlobalComponent<EventManager>();
                    // Each handler added in StartStep is removed in the matching EndStep case. A
                    // handler left attached would keep calling GoToNextStep during later steps.
                    eventManager.OnStageTransitionFinished += GoToNextStep<Stage>;
                    break;

                case Step.ShowBallAndLine:
                    Tutorial.DarkenCharacter();
                    var tiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
                    // Only tiles tagged as the beach ball goal area are lit while this speech
                    // bubble shows, and taps are still off.
                    var tilesToHighlight = tiles.Where(tile => tile.Tag == "GoalAreaItemBeachball");
                    Tutorial.HighlightTiles(tilesToHighlight);
                    var hud = Root.Instance.MenuStack.GetMenuByType(typeof(UserInterface.Screens.IngameHUD)) as UserInterface.Screens.IngameHUD;
                    Tutorial.ShowTutorialSpeechBubble("Tutorial.LDBeachball_1", null, 
                        VerticalAnchor.BOTTOM, Tutorial.CharacterPosition.Hidden, "idle", false);
                    // Closing the speech bubble is what ends this step.
                    Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.tut_bp2_3
                    });
                    break;

                case Step.ShowBallsFirst:
                    ShowTapOnBalls(true, "Tutorial.BeachBallTuto_1_ALT");
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.tut_bp3_1
                    });
                    break;

                case Step.WaitForNext:
                    tapLogic.Enabled = false;
                    // Taps are off and no event handler is attached in this step. The one-second
                    // coroutine from WaitForSomeAction is all it starts.
                    Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitForNextMove));
                    break;

                case Step.ShowBallsSecond:
                    ShowTapOnBalls(false, "Tutorial.BeachBallTuto_2_ALT");
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.tut_bp3_2
                    });
                    break;

                case Step.FreePlay:
                    // From here the player plays out the level normally, with pause, boosters and
                    // booster generation all back on.
                    CanGenerateBoosters = true;
                    PauseEnabled = true;
                    BoostersEnabled = true;
                    // The ending and failing handlers come from the base class, and EndStep
                    // detaches them again.
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFailed;
                    break;

                case Step.LevelEndSequence:
                    // The next OnLevelFinished moves the tutorial on to Finished.
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished +=
                        GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -=
                        GoToNextStep<Stage>;
                    break;

                case Step.ShowBallAndLine:
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    Tutorial.HideTutorialHand();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.tut_bp2_3
                    });
                    break;

                case Step.ShowBallsFirst:
                    // Detaches the cluster handler and removes the hole before the step's
                    // completion is tracked.
                    ShowTapOnBallsEnded();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.tut_bp3_1
                    });
                    break;

                case Step.ShowBallsSecond:
                    ShowTapOnBallsEnded();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.tut_bp3_2
                    });
                    break;

                case Step.FreePlay:
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFailed;
                    break;

                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -=
                        GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Highlights a tile set, limits taps to it and points the hand at one tappable tile in it.
        /// In the first step the set is the tiles from TilesOnStageInSafeArea that carry a
        /// TutorialAffectedTileComponent. In the second step it is all of those tiles.
        /// </summary>
        private void ShowTapOnBalls(bool isFirstStep, string textID)
        {
            var tiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            IEnumerable<Tile> tilesToHighlight = null;

            if (isFirstStep)
            {
                tilesToHighlight =
                    tiles.Where(
                        t =>
                            t.GetComponent<TutorialAffectedTileComponent>()!=null);
            }
            else
            {
                tilesToHighlight = tiles;
            }

            // First throws when no tile in the set is tappable, so the level must offer at least
            // one such tile in each of these steps.
            var tapTile = tilesToHighlight.First(tile => tile.IsTappable);

            Tutorial.HighlightTiles(tilesToHighlight);
            // tilesToHighlight is a lazy query, and the HashSet copies its tiles once. The tap
            // limit therefore stays fixed for the whole step.
            tapLogic.LimitTapToTiles = new HashSet<Tile>(tilesToHighlight);
            // Collecting any cluster ends the step through ClusterCollected.
            Root.GetGlobalComponent<EventManager>().OnClusterCollected += ClusterCollected;

            var targetPositionInWorld = Root.Instance.WorldToLocal(tapTile.GameObject.WorldPosition);
            float circularHoleRadius = 75f;
            hole = UITutorialUtils.CreateHoleSprite(targetPositionInWorld, circularHoleRadius);
            // The hole sprite takes no mouse input, so it doesn't catch the taps meant for the
            // tile under it.
            hole.MouseEnabled = false;
            Root.Instance.AddChild(hole);
            Tutorial.ShowTutorialHandOnMc(hole, 0, false, false, true, tapTile);
            Tutorial.ShowTutorialSpeechBubble(textID, null,
                VerticalAnchor.BOTTOM, Tutorial.CharacterPosition.Hidden, 
                "idle", true, Screens.Narrative.BubbleArrowPosition.none, true);
            // Taps are switched on last, once the highlight, the tap limit and the hand are in
            // place.
            tapLogic.Enabled = true;
        }

        /// <summary>
        /// Lifts the tap limit and undoes the darkening and highlight before advancing. EndStep
        /// then calls ShowTapOnBallsEnded for the rest of the cleanup.
        /// </summary>
        private void ClusterCollected(Cluster cluster)
        {
            tapLogic.LimitTapToTiles = null;
            Tutorial.RestoreCharacter();
            Tutorial.RestoreHighlight();
            GoToNextStep();
        }

        private void ShowTapOnBallsEnded()
        {
            Root.GetGlobalComponent<EventManager>().OnClusterCollected -= ClusterCollected;
            Tutorial.HideTutorialHand();
            Tutorial.HideTutorialSpeechBubble();
            hole.TouchTap -= GoToNextStep<object, TouchEventArgs>;
            // Expects hole to have been set by ShowTapOnBalls and to still have a parent. Clearing
            // the field afterwards leaves nothing pointing at the disposed sprite.
            hole.Parent.RemoveChild(hole);
            hole.Dispose();
            hole = null;
        }
    }
}
