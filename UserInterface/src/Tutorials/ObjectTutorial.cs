/*
 * Guides the player through an in-level tutorial for one soft tutorial type by moving through the
 * Step values in order. It waits for the stage transition and may block tapping for a delay. It
 * then shows a speech bubble, highlights chosen tiles and may open a hole with a pointing hand
 * over the first one. StartStep subscribes to whatever ends each step and EndStep undoes that
 * setup. The tap logic fetched in the StartingDelay step is shared with the tooltip step, which
 * limits taps to the chosen tiles until it ends. OnStart and OnStop hold subscriptions that cancel
 * the tutorial when the level intro or the level closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Stage = Game.Scripts.Stages.Stage;
using Ixtarex.Engine.UI.Layout;
using Game;
using Narrative = Game.Narrative;
using Game.Components;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.BoardElements;
using Game.Scripts.TapLogic;
using Game.Scripts.Stages;
using Game.Tracking;
using Game.Tracking.DataClasses;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
    public class ObjectTutorial : TutorialBase<ObjectTutorial.Step>
    {
        /// <summary>
        /// When set and any safe-area tile carries a TutorialAffectedTileComponent, the chosen
        /// tiles grow from the first such tile's affected group instead of from the type's target
        /// tags.
        /// </summary>
        protected bool GetOnlyConnectedTags;
        /// <summary>
        /// Suppresses the hole sprite and pointing hand; EndStep then also skips removing them.
        /// </summary>
        protected bool NoTap;
        /// <summary>
        /// Seconds during which tapping stays disabled before the tooltip; zero or less moves on at
        /// once.
        /// </summary>
        protected float StartingDelay;
        /// <summary>
        /// True ends the tooltip step when a cluster is collected; false ends it when the speech
        /// bubble is hidden.
        /// </summary>
        protected bool ForceTap;
        
        /// <summary>
        /// Fetched in the StartingDelay step and used by the tooltip step and its teardown, so
        /// StartingDelay must run before them.
        /// </summary>
        FreeBlastTapLogic tapLogic;
        /// <summary>
        /// Overlay over the first target tile; null whenever no hole is shown.
        /// </summary>
        Sprite hole;

        /// <summary>
        /// Derived from the tutorial type, so two instances of the same type report the same ID.
        /// </summary>
        public override string ID => UITutorialUtils.GetIdBySoftTutorialType(TutorialType);
        public SoftTutorialType TutorialType { get; }

        public ObjectTutorial(SoftTutorialType tutorialType, bool getOnlyConnectedTags = false, bool noTap = false, float startingDelay = 0, bool forceTap = true)
        {
            GetOnlyConnectedTags = getOnlyConnectedTags;
            NoTap = noTap;
            StartingDelay = startingDelay;
            ForceTap = forceTap;
            TutorialType = tutorialType;
        }

        protected override void OnStart()
        {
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
                // The generic GoToNextStep overload accepts the Stage argument of the transition
                // event. Boosters and pausing stay off from here until the tooltip step ends.
                case Step.WaitForTransition:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep<Stage>;

                    CanGenerateBoosters = false;
                    PauseEnabled = false;
                    break;

                case Step.StartingDelay:
                    tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
                    // With a delay, tapping is switched off and a coroutine waits StartingDelay
                    // seconds. EndStep switches tapping back on in both branches.
                    if (StartingDelay > 0) 
                    {
                        tapLogic.Enabled = false;
                        Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(Time.FromSeconds(StartingDelay)));
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    break;

                case Step.ShowTooltip:
                    ShowTooltipAndHighlightTiles();
                    // TUTORIAL_STARTED is tracked here and TUTORIAL_COMPLETED when this step ends,
                    // both with the progress value for this type.
                    Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED, tutorialProgress = UITutorialUtils.GetTrackingTutorialProgressByType(TutorialType) });
                    break;

                // During free play, level-ending and level-finished events are routed to
                // OnLevelEnding and OnLevelFailed until the step ends.
                case Step.FreePlay:
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFailed;
                    break;

                // Finishing the level moves on to Finished, which has no setup or teardown.
                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += GoToNextStep;
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForTransition:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep<Stage>;
                    break;

                case Step.StartingDelay:
                    tapLogic.Enabled = true;
                    break;

                // Undoes everything ShowTooltipAndHighlightTiles set up: the tap limit, highlight,
                // character and bubble, then the hand and hole if NoTap was off.
                case Step.ShowTooltip:
                    BoostersEnabled = true;
                    tapLogic.LimitTapToTiles = null;
                    Tutorial.RestoreHighlight();
                    Tutorial.RestoreCharacter();
                    Tutorial.HideTutorialSpeechBubble();

                    if (!NoTap)
                    {
                        Tutorial.HideTutorialHand();
                        hole?.Parent.RemoveChild(hole);
                        hole?.Dispose();
                        hole = null;
                    }

                    // Removes whichever advance trigger ShowTooltipAndHighlightTiles subscribed,
                    // matching its ForceTap branch.
                    if (ForceTap)
                    {
                        Root.GetGlobalComponent<EventManager>().OnClusterCollected -= GoToNextStep;
                    }
                    else
                    {
                        Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    }

                    CanGenerateBoosters = true;
                    PauseEnabled = true;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs { tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED, tutorialProgress = UITutorialUtils.GetTrackingTutorialProgressByType(TutorialType) });
                    break;

                case Step.FreePlay:
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFailed;
                    break;

                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= GoToNextStep;
                    break;
            }
        }

        protected virtual void ShowTooltipAndHighlightTiles()
        {
            Control speechBubble = null;
            // Both branches show the same bubble; ForceTap only decides what ends the step.
            if (ForceTap)
            {
                speechBubble = Tutorial.ShowTutorialSpeechBubble(UITutorialUtils.GetSpeechBubbleTextId(TutorialType), alignPosition: VerticalAnchor.Above, characterPosition: Tutorial.CharacterPosition.Hidden, characterPose: "idle", arrowPosition: BubbleArrowPosition.none);
                Root.GetGlobalComponent<EventManager>().OnClusterCollected += GoToNextStep;
            }
            else
            {
                speechBubble = Tutorial.ShowTutorialSpeechBubble(UITutorialUtils.GetSpeechBubbleTextId(TutorialType), alignPosition: VerticalAnchor.Above, characterPosition: Tutorial.CharacterPosition.Hidden, characterPose: "idle", arrowPosition: BubbleArrowPosition.none);
                Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
            }

            // Places the bubble relative to the HUD skill display. For a bubble 120 high,
            // verticalOffset is 20, so Y becomes 20 plus the skill display's Y. When
            // UseOriginalSkillDisplay is set, Y is 20 plus the original display's Y minus 60.
            var ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            float verticalOffset = speechBubble.Height / 6f;
            speechBubble.Y = verticalOffset;
            speechBubble.Y += (IngameHUD.UseOriginalSkillDisplay ? ingameHUD.skillDisplayOriginal.Y - speechBubble.Height / 2f : ingameHUD.skillDisplay.Y);

            // Starts from safe-area tiles that carry a TutorialAffectedTileComponent. It then adds
            // either the first such tile's affected group or every tile whose tag is among the
            // type's target tags, minus pre-level boosters. Distinct drops the duplicates the
            // merge creates.
            IEnumerable<Tile> targetedTiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            var tutorialAffectedTiles = targetedTiles.Where(t => t.GetComponent<TutorialAffectedTileComponent>() != null);
            if (GetOnlyConnectedTags && tutorialAffectedTiles != null && tutorialAffectedTiles.Count() > 0)
            {
                var tileWithGlowTag = tutorialAffectedTiles.First();
                var connectedTilesToGlowTile = Root.GetGlobalComponent<Level>().GetAffected(tileWithGlowTag);
                tutorialAffectedTiles = tutorialAffectedTiles.Concat(connectedTilesToGlowTile).Distinct();
            }
            else
            {
                var targetTags = UITutorialUtils.GetTargetTileTags(TutorialType);
                if (targetTags != null)
                {
                    IEnumerable<Tile> tilesWithTags = targetedTiles.Where(t => targetTags.Contains(t.Tag) && !t.IsPreLevelBooster);
                    tutorialAffectedTiles = tutorialAffectedTiles.Concat(tilesWithTags).Distinct();
                }
            }


            // Tiles without the component count as both highlightable and tappable through the ??
            // true fallback. If nothing was chosen, every safe-area tile is highlighted and taps
            // are not limited.
            if (tutorialAffectedTiles.Any())
            {
                Tutorial.HighlightTiles(tutorialAffectedTiles.Where(targetTile => targetTile.GetComponent<TutorialAffectedTileComponent>()?.IsHighlightable ?? true));
                tapLogic.LimitTapToTiles = new Ixtarex.Collections.HashSet<Tile>(tutorialAffectedTiles.Where(targetTile => targetTile.GetComponent<TutorialAffectedTileComponent>()?.IsTappable ?? true));
            }
            else
            {
                tutorialAffectedTiles = targetedTiles;
                Tutorial.HighlightTiles(tutorialAffectedTiles.Where(targetTile => targetTile.GetComponent<TutorialAffectedTileComponent>()?.IsHighlightable ?? true));
                tapLogic.LimitTapToTiles = null;
            }

            if (!NoTap)
            {
                // Only the first chosen tile gets the hole and hand; its world position is
                // converted into the root's local space for the sprite.
                var firstTargetTile = tutorialAffectedTiles.FirstOrDefault();
                if (firstTargetTile != null)
                {
                    Vector2 firstTargetPosition = Root.Instance.WorldToLocal(firstTargetTile.GameObject.WorldPosition);
                    float holeRadius = 75f;
                    hole = UITutorialUtils.CreateHoleSprite(firstTargetPosition, holeRadius);
                    // Mouse input is off on the hole so taps reach the tile beneath it instead of
                    // the sprite.
                    hole.MouseEnabled = false;
                    Root.Instance.AddChild(hole);
                    Tutorial.ShowTutorialHandOnMc(hole, 0f, false, false, true, firstTargetTile, false);
                }
            }

            Tutorial.DarkenCharacter();
        }

        /// <summary>
        /// Steps run in declaration order; Finished has no case in StartStep or EndStep.
        /// </summary>
        public enum Step
        {
            WaitForTransition,
            StartingDelay,
            ShowTooltip,
            FreePlay,
            LevelEndSequence,
            Finished,
        }
    }
}
