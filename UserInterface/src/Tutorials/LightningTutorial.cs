/*
 * Runs a lightning tutorial as a sequence of steps driven by event subscriptions. Once the stage
 * transition finishes, a first tooltip highlights the marked tiles, limits taps to them and points
 * a hand at one, and it moves on when a cluster is collected. Taps are then switched off for a
 * short wait, switched back on, and a second tooltip moves on when its speech bubble hides. Free
 * play restores boosters and pause and listens for the level ending. Each handler added in
 * StartStep is removed in the matching EndStep case, and closing the level intro or the level
 * cancels the tutorial.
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
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;
using Component = Ixtarex.Engine.Component;

namespace UserInterface.Tutorials
{
    public class LightningTutorial : TutorialBase<LightningTutorial.Step>
    {
        /// <summary>
        /// Fetched when WaitForTransition starts and reused by the later steps, so ShowTooltip and
        /// the tap switching depend on that step having run first.
        /// </summary>
        private FreeBlastTapLogic tapLogic;
        /// <summary>
        /// Length of the pause in WaitForNext, handed to the coroutine started there.
        /// </summary>
        readonly Time waitForNext = Time.FromSeconds(1f);
        public enum Step
        {
            /// <summary>
            /// Finished has no case in StartStep or EndStep. WaitForNext has no EndStep case
            /// either: its only cleanup is the re-enable of taps when ShowTooltipTwo starts.
            /// </summary>
            WaitForTransition = 0, ShowTooltipOne, WaitForNext, ShowTooltipTwo, FreePlay, LevelEndSequence, Finished
        }

        public override string ID => "LightningTutorial";
        
        /// <summary>
        /// Boosters, booster generation and pause stay off through the guided steps; FreePlay turns
        /// all three back on.
        /// </summary>
        public LightningTutorial()
        {
            CanGenerateBoosters = false;
            BoostersEnabled = false;
            PauseEnabled = false;
        }

        /// <summary>
        /// Registered for the whole run of the tutorial rather than per step, so closing the level
        /// intro or the level cancels it whatever step is active.
        /// </summary>
        protected override void OnStart()
        {
            EventManager em0 = Root.GetGlobalComponent<EventManager>();
            em0.OnLevelIntroClosed += CancelTutorial;
            EventManager em = Root.GetGlobalComponent<EventManager>();
            em.OnLevelClosed += CancelTutorial;

        }

        /// <summary>
        /// Mirrors OnStart; removing the same CancelTutorial handlers keeps a stopped tutorial from
        /// reacting to later level events.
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
                    // Caching the tap logic here makes it available to ShowTooltip, WaitForNext
                    // and ShowTooltipTwo.
                    tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();

                    EventManager em = Root.GetGlobalComponent<EventManager>();
                    em.OnStageTransitionFinished += GoToNextStep;

                    break;
                
                case Step.ShowTooltipOne:
                    ShowTooltip(1);
                    
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUTORIAL_COLLECT_LIGHTNING
                    });
                    
                    break;
                case Step.WaitForNext:
                    // Taps stay blocked until ShowTooltipTwo re-enables them. No event is
                    // subscribed in this step, so leaving it rests on the coroutine.
                    tapLogic.Enabled = false;
                    // The coroutine is added to Root's UI components with the one-second
                    // waitForNext.
                    Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitForNext));
                    
                    break;
                case Step.ShowTooltipTwo:
                    tapLogic.Enabled = true;
                    ShowTooltip(2);
                    
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUTORIAL_COLLECT_CROSS_LIGHTNING
                    });
                    
                    break;
                
                case Step.FreePlay:
                    // From here the level plays normally. OnLevelEnding and OnLevelFailed are not
                    // defined in this class, and EndStep removes both again.
                    CanGenerateBoosters = true;
                    PauseEnabled = true;
                    BoostersEnabled = true;
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;

                    EventManager em2 = Root.GetGlobalComponent<EventManager>();
                    em2.OnLevelFinished += OnLevelFailed;
                    
                    break;

                case Step.LevelEndSequence:
                    EventManager em3 = Root.GetGlobalComponent<EventManager>();
                    // The next level-finished event advances the tutorial out of the end sequence.
                    em3.OnLevelFinished += GoToNextStep;
                    
                    break;
            }
        }

        /// <summary>
        /// Undoes the subscriptions and UI set up by the matching StartStep case.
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
                    // Tooltip cleanup runs before the completion event is tracked.
                    FinishStep(1);
                    
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUTORIAL_COLLECT_LIGHTNING
                    });
                    
                    break;
                case Step.ShowTooltipTwo:
                    FinishStep(2);
                    
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUTORIAL_COLLECT_CROSS_LIGHTNING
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
        /// Shows tooltip number step (1 or 2 here), anchors it to the skill display, darkens the
        /// character and highlights every on-stage safe-area tile that carries a
        /// TutorialAffectedTileComponent. The value of step also picks how the step ends.
        /// </summary>
        private void ShowTooltip(int step)
        {
            Control bubble = Tutorial.ShowTutorialSpeechBubble($"Tutorial.Lightning_Tuto_{step}", null, VerticalAnchor.BOTTOM,
                Tutorial.CharacterPosition.Hidden, "idle", step == 1);

            IngameHUD hud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            // With the original skill display the bubble is centred on its Y: a display at Y 600
            // and a bubble 200 high give 600 - 100 = 500. Otherwise the bubble takes the skill
            // display Y directly.
            bubble.Y = IngameHUD.UseOriginalSkillDisplay ? hud.skillDisplayOriginal.Y - bubble.Height / 2 : hud.skillDisplay.Y;
            
            Tutorial.DarkenCharacter();

            List<Tile> tilesOnStageInSafeArea = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            // The Where query is lazy, so HighlightTiles, First and the HashSet below each
            // enumerate the tile list again.
            IEnumerable<Tile> tiles = tilesOnStageInSafeArea.Where(t => t.GetComponent<TutorialAffectedTileComponent>() != null);

            Tutorial.HighlightTiles(tiles);

            if (step == 1)
            {
                // First throws when no tile carries the component, so step 1 needs at least one
                // marked tile.
                Tile firstTile = tiles.First();
                // The HashSet takes a snapshot of the marked tiles, and taps stay limited to them
                // until FinishStep(1) sets the limit back to null.
                tapLogic.LimitTapToTiles = new System.Collections.Generic.HashSet<Tile>(tiles);
                
                // The first tile's world position is converted into Root-local coordinates so the
                // hole sprite, added to Root, lines up with it.
                Vector2 localPoint = Root.Instance.WorldToLocal(firstTile.GameObject.WorldPosition);
                float radius = 75f;
                
                Sprite hole = UITutorialUtils.CreateHoleSprite(localPoint, radius);
                // The hole sprite itself takes no mouse events.
                hole.MouseEnabled = false;

                Root.Instance.AddChild(hole);

                MovieClip hand = Tutorial.ShowTutorialHandOnMc(hole, 0f, false, false);

                EventManager em = Root.GetGlobalComponent<EventManager>();
                // Collecting a cluster ends step 1.
                em.OnClusterCollected += GoToNextStep;
            }
            else
            {
                // Step 2 ends when the speech bubble hides, not on a collection.
                Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
            }
        }

        /// <summary>
        /// Reverses ShowTooltip. The bubble, highlight and character darkening are reset for both
        /// steps, and the hand, tap limit and event handler are removed according to which step
        /// ended.
        /// </summary>
        private void FinishStep(int step)
        {
            Tutorial.HideTutorialSpeechBubble();
            Tutorial.RestoreHighlight();
            Tutorial.RestoreCharacter();

            if (step == 1)
            {
                Tutorial.HideTutorialHand();

                tapLogic.LimitTapToTiles = null;
                
                EventManager em = Root.GetGlobalComponent<EventManager>();
                em.OnClusterCollected -= GoToNextStep;
            }
            else
            {
                Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
            }
        }
    }
}
