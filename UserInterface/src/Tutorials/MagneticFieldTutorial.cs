/*
 * Runs a magnetic field tutorial as a sequence of steps. Once the stage transition finishes, two
 * tooltips in turn highlight the tiles marked for them, limit taps to those tiles and point a hand
 * at the first one, each moving on when a cluster is collected. Free play then restores boosters
 * and pause and listens for the level ending, and a last step waits for the level to finish. The
 * private StartStep(int) and FinishStep do the tooltip work shared by both tooltip steps, keeping
 * the highlighted tiles and hole sprite in fields. Closing the level intro or the level cancels
 * the tutorial from any step.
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
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Screens;
using UserInterface.Utils;
using Component = Ixtarex.Engine.Component;

namespace UserInterface.Tutorials
{
    public class MagneticFieldTutorial : TutorialBase<MagneticFieldTutorial.Step>
    {
        public enum Step
        {
            /// <summary>
            /// Finished has no StartStep or EndStep case; every other value subscribes in StartStep
            /// and unsubscribes in EndStep.
            /// </summary>
            WaitForTransition = 0, ShowTooltipOne, ShowTooltipTwo, FreePlay, LevelEndSequence, Finished
        }

        public override string ID => "MagneticFieldTutorial";

        private FreeBlastTapLogic tapLogic;
        /// <summary>
        /// Looked up on first use and cached, so it works from whichever step touches it first.
        /// </summary>
        private FreeBlastTapLogic TapLogic => tapLogic ?? (tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>());
        
        /// <summary>
        /// Holds the lazy query built in StartStep(int); FinishStep sets it to null once a tooltip
        /// step ends.
        /// </summary>
        private IEnumerable<Tile> highlightedTiles;
        /// <summary>
        /// Hole sprite around the first highlighted tile, replaced on each tooltip step.
        /// </summary>
        private Sprite hole;

        /// <summary>
        /// Boosters, booster generation and pause stay off through the guided steps; FreePlay turns
        /// all three back on.
        /// </summary>
        public MagneticFieldTutorial()
        {
            CanGenerateBoosters = false;
            PauseEnabled = false;
            BoostersEnabled = false;
        }
        
        /// <summary>
        /// Registered for the whole run of the tutorial, so closing the level intro or the level
        /// cancels it from any step.
        /// </summary>
        protected override void OnStart()
        {
            EventManager em0 = Root.GetGlobalComponent<EventManager>();
            em0.OnLevelIntroClosed += CancelTutorial;
            EventManager em = Root.GetGlobalComponent<EventManager>();
            em.OnLevelClosed += CancelTutorial;

        }

        /// <summary>
        /// Mirrors OnStart so a stopped tutorial no longer reacts to later level events.
        /// </summary>
        protected override void OnStop()
        {
            EventManager em0 = Root.GetGlobalComponent<EventManager>();
            em0.OnLevelIntroClosed -= CancelTutorial;
            EventManager em = Root.GetGlobalComponent<EventManager>();
            em.OnLevelClosed -= CancelTutorial;
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    EventManager em = Root.GetGlobalComponent<EventManager>();
                    em.OnStageTransitionFinished += GoToNextStep;

                    break;

                case Step.ShowTooltipOne:
                    // Calls the private int overload, which shows tooltip 1; this enum overload
                    // only dispatches.
                    StartStep(1);

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUTORIAL_COLLECT_MAGNETIC_ONE
                    });
                    
                    break;

                case Step.ShowTooltipTwo:
                    StartStep(2);

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUTORIAL_COLLECT_MAGNETIC_TWO
                    });
                    
                    break;

                case Step.FreePlay:
                    // From here the level plays normally. OnLevelEnding and OnLevelFailed are not
                    // defined in this class and are removed again in EndStep.
                    CanGenerateBoosters = true;
                    PauseEnabled = true;
                    BoostersEnabled = true;
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;

                    EventManager em2 = Root.GetGlobalComponent<EventManager>();
                    em2.OnLevelFinished += OnLevelFailed;
                    
                    break;

                case Step.LevelEndSequence:
                    EventManager em3 = Root.GetGlobalComponent<EventManager>();
                    em3.OnLevelFinished += GoToNextStep;
                    
                    break;
            }
        }

        /// <summary>
        /// Both tooltip steps share FinishStep, so their cleanup differs only in the tracked
        /// progress value.
        /// </summary>
        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    EventManager em = Root.GetGlobalComponent<EventManager>();
                    em.OnStageTransitionFinished -= GoToNextStep;

                    break;

                case Step.ShowTooltipOne:
                    FinishStep();

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUTORIAL_COLLECT_MAGNETIC_ONE
                    });
                    
                    break;
                
                case Step.ShowTooltipTwo:
                    FinishStep();

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUTORIAL_COLLECT_MAGNETIC_TWO
                    });
                    
                    break;
                
                case Step.FreePlay:
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;

                    EventManager em2 = Root.GetGlobalComponent<EventManager>();
                    em2.OnLevelFinished -= OnLevelFailed;

                    break;
                
                case Step.LevelEndSequence:
                    EventManager em3 = Root.GetGlobalComponent<EventManager>();
                    em3.OnLevelFinished -= GoToNextStep;

                    break;
            }
        }

        /// <summary>
        /// Builds one tooltip step. It shows the bubble keyed by step, positions it by the skill
        /// display, highlights the matching tiles, limits taps to them and places a hand over a
        /// hole at the first one. A collected cluster then ends the step.
        /// </summary>
        private void StartStep(int step)
        {
            Control bubble = Tutorial.ShowTutorialSpeechBubble($"Tutorial.MagneticField_{step}", null, VerticalAnchor.BOTTOM,
                Tutorial.CharacterPosition.Hidden, "idle");

            IngameHUD hud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            // With the original skill display the bubble is centred on its Y: display at 600 and
            // bubble height 200 give 500. Otherwise it takes the skill display Y.
            bubble.Y = IngameHUD.UseOriginalSkillDisplay ? hud.skillDisplayOriginal.Y - bubble.Height / 2 : hud.skillDisplay.Y;

            List<Tile> tilesOnStageInSafeArea = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            
            highlightedTiles = tilesOnStageInSafeArea.Where(t =>
            {
                TutorialAffectedTileComponent affectedTile = t.GetComponent<TutorialAffectedTileComponent>();
                // && binds tighter than ||, so a tile matches when its component Step equals step
                // or is -1. For step 2, tiles marked 2 and -1 pass, while tiles marked 1 fail.
                // Tiles without the component also fail, since the null-conditional gives null and
                // null == -1 is false.
                return affectedTile != null && affectedTile.Step == step || affectedTile?.Step == -1;
            });
            // The query is lazy; HighlightTiles, ToHashSet and First each evaluate it again
            // against the same list.
            Tutorial.HighlightTiles(highlightedTiles);
            
            Tutorial.DarkenCharacter();
            
            // A hash set copy fixes the tap limit to the tiles matched at this moment.
            TapLogic.LimitTapToTiles = highlightedTiles.ToHashSet();

            // First throws if no tile matches, so each tooltip step needs at least one tile marked
            // with its number or with -1.
            Tile firstTile = highlightedTiles.First();
            // Converted into Root-local coordinates so the hole sprite, added to Root, sits over
            // the tile.
            Vector2 localPoint = Root.Instance.WorldToLocal(firstTile.GameObject.WorldPosition);
            float radius = 75f;
                
            hole = UITutorialUtils.CreateHoleSprite(localPoint, radius);
            // The hole sprite itself takes no mouse events.
            hole.MouseEnabled = false;

            Root.Instance.AddChild(hole);

            // The extra arguments pass the target tile to the hand along with the hole.
            Tutorial.ShowTutorialHandOnMc(hole, 0f, false, false, true, firstTile);

            EventManager em = Root.GetGlobalComponent<EventManager>();
            // Both tooltip steps end on a collected cluster.
            em.OnClusterCollected += GoToNextStep;
        }

        /// <summary>
        /// Shared cleanup for both tooltip steps. It clears the tap limit and tile query, restores
        /// highlight and character, and removes the cluster handler so later collections no longer
        /// advance the tutorial through it.
        /// </summary>
        private void FinishStep()
        {
            Tutorial.HideTutorialSpeechBubble();
            Tutorial.HideTutorialHand();

            TapLogic.LimitTapToTiles = null;
            highlightedTiles = null;
            Tutorial.RestoreHighlight();
            Tutorial.RestoreCharacter();

            EventManager em = Root.GetGlobalComponent<EventManager>();
            em.OnClusterCollected -= GoToNextStep;
        }
    }
}
