/*
 * Runs a scripted level tutorial as a chain of steps. It waits for the level to start and for the
 * first stage transition, then reveals the HUD. For each of three power-up kinds it first limits
 * taps to marked tiles so the player builds the power-up, then limits taps to a tile of the new
 * power-up, and finally allows free play and shows a closing reward speech. StartStep subscribes
 * to an event or starts a delay coroutine for the step being entered, and EndStep removes that
 * subscription and reports tracking. ShowTapOnBalls and ShowTapOnPowerUps share the hole,
 * clusterizer and tapLogic fields, and ShowTapOnBallsEnded undoes what either one set up.
 */
using Ixtarex.Engine;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using Game.Scripts.Stages;
using Game.Scripts;
using Game.Scripts.Events;
using Cluster = Game.Scripts.TapLogic.Cluster;
using UserInterface.Utils;
using Game.Scripts.TapLogic;
using Game.Characters;
using Game.DataTables;
using Game.Tracking;
using Game.Tracking.DataClasses;

namespace UserInterface.Tutorials.ALT
{
    public sealed class PowerupTutorialALT : TutorialBase<PowerupTutorialALT.Step>
    {
        /// <summary>
        /// Each power-up follows the same pattern: tap the marked balls, wait briefly, then tap the
        /// power-up. Only the first stage transition is awaited through an event; the later two use
        /// a fixed delay.
        /// </summary>
        public enum Step
        {
            WaitForLevelStart,
            WaitForStageTransition,
            ShowHUD,
            ShowTapOnRocketBalls,
            WaitForRocketCreation,
            ShowTapOnRocket,
            WaitForStageTransition2,
            ShowTapOnBombBalls,
            WaitForBombCreation,
            ShowTapOnBomb,
            WaitForStageTransition3,
            ShowTapOnDiscoBalls,
            WaitForDiscoBallCreation,
            ShowTapOnDiscoBall,
            FreePlay,
            WaitForCameraAnimation,
            Victory,
            Finished
        }

        /// <summary>
        /// Pause between collecting the marked balls and pointing at the new power-up; taps are
        /// disabled while it runs.
        /// </summary>
        private readonly Time waitBeforePowerUpHint = Time.FromSeconds(0.7f);
        /// <summary>
        /// Pause used for the second and third stage transitions in place of the
        /// OnStageTransitionFinished event, which only the first transition step waits on.
        /// </summary>
        private readonly Time waitAfterStageTransition = Time.FromSeconds(2.5f);

        /// <summary>
        /// Set when the level starts and cleared when Victory ends, so it must not be used after
        /// that step.
        /// </summary>
        private CharacterManager characterManager;

        /// <summary>
        /// Assigned only in ShowTapOnBalls and read in ShowTapOnPowerUps, so a power-up step must
        /// come after a balls step.
        /// </summary>
        private Clusterizer clusterizer;

        private FreeBlastTapLogic tapLogic;

        /// <summary>
        /// Overlay sprite created by each tap step and removed by ShowTapOnBallsEnded; it is null
        /// outside a tap step.
        /// </summary>
        private Sprite hole;

        public override string ID => "PowerupTutorial";

        public PowerupTutorialALT()
        {
            // The flags below turn off level-side UI and options for the whole tutorial;
            // GeneratablePowerUp keeps the rocket name only until ShowTapOnRocket ends, where it
            // is set to null.
            StartWithLevel = true;

            ShowLevelRequirements = false;
            SkillEnabled = false;
            CloseEnabled = false;
            PauseEnabled = false;
            BoostersEnabled = false;
            ShowCharacterTokenReward = false;
            GeneratablePowerUp = "PowerupRocketHorizontal";
            IsLevelEndSequenceSkippable = false;
        }

        public override void OnAppFocusLost()
        {
            // Losing focus during either of the last two steps jumps straight to Finished instead
            // of waiting for the camera animation or the level close. Losing focus in any earlier
            // step changes nothing.
            if (CurrentStep == Step.Victory || CurrentStep == Step.WaitForCameraAnimation)
            {
                GoToStep(Step.Finished);
            }
        }
        
        protected override void StartStep(Step step)
        {
            switch(CurrentStep)
            {
                case Step.WaitForLevelStart:
                    // The forced character is stored both on the tutorial and on the character
                    // manager; both are cleared when Victory ends.
                    characterManager = Root.GetGlobalComponent<CharacterManager>();
                    CharacterDataTable dataTable = Root.GetGlobalComponent<CharacterDataTable>();
                    ForcedCharacter = dataTable.Characters[GetCharacterName()];
                    characterManager.ForcedCharacter = ForcedCharacter;
                    // Each event added in this switch has a matching removal in EndStep for the
                    // same step, so a handler cannot advance a later step by mistake.
                    Root.GetGlobalComponent<EventManager>().OnLevelStarted += GoToNextStep;
                    break;
                case Step.WaitForStageTransition:
                    tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
                    // Taps stay off through the transition and HUD steps, until ShowTapOnBalls
                    // turns them back on.
                    tapLogic.Enabled = false;
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep;
                    // Tracking is paired: each step reports TUT_STEP here with a progress value,
                    // and EndStep reports TUTORIAL_COMPLETED with the same value.
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUT_STEP,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_2_STARTED
                    });
                    break;
                case Step.ShowHUD:
                    Root.GetGlobalComponent<EventManager>().UI_OnHUDElementsShown += GoToNextStep;
                    // Starting the HUD animation is what raises UI_OnHUDElementsShown, the event
                    // subscribed just above.
                    Root.Instance.MenuStack.GetMenuByType<IngameHUD>().AnimShowHUDElements();
                    break;
                case Step.ShowTapOnRocketBalls:
                    ShowTapOnBalls("Tutorial.PowerUpTuto_1_ALT");
                    Tracking.TutorialInteraction(new TutorialInteractionArgs() 
                    { 
                        tutorialAction = GameTrackingComponent.TutorialAction.TUT_STEP, 
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES1_STARTED 
                    });
                    break;
                case Step.ShowTapOnBombBalls:
                    ShowTapOnBalls("Tutorial.PowerUpTuto_3_ALT");
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUT_STEP,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES3_STARTED
                    });
                    break;
                
                case Step.ShowTapOnDiscoBalls:
                    ShowTapOnBalls("Tutorial.PowerUpTuto_5_ALT");
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUT_STEP,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES5_STARTED
                    });
                    break;

                case Step.WaitForRocketCreation:
                case Step.WaitForBombCreation:
                case Step.WaitForDiscoBallCreation:
                    // Taps are blocked during the pause so the player cannot use or disturb the
                    // new power-up before the hint appears. No event is subscribed here, so the
                    // wait relies on the coroutine added to UIComponents.
                    tapLogic.Enabled = false;
                    var coroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitBeforePowerUpHint));
                    break;
                case Step.ShowTapOnRocket:
                    InputManager.WCPInteraction wcpInteractionType = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
                    // On UWP with a holding-hand or unknown-hand interaction type, the first
                    // power-up hint uses its own text ID; every other platform or interaction type
                    // gets the standard text.
                    if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP && (wcpInteractionType == InputManager.WCPInteraction.HoldingHand || wcpInteractionType == InputManager.WCPInteraction.UnknownHand))
                    {
                        ShowTapOnPowerUps("Tutorial.PowerUpTuto_2_UWP");
                    }
                    else
                    {
                        ShowTapOnPowerUps("Tutorial.PowerUpTuto_2_ALT");
                    }
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUT_STEP,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES2_STARTED
                    });
                    break;
                case Step.ShowTapOnBomb:
                    ShowTapOnPowerUps("Tutorial.PowerUpTuto_4_ALT");
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUT_STEP,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES4_STARTED
                    });
                    break;
                case Step.ShowTapOnDiscoBall:
                    ShowTapOnPowerUps("Tutorial.PowerUpTuto_6_ALT");
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUT_STEP,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES6_STARTED
                    });
                    break;

                case Step.WaitForStageTransition2:
                case Step.WaitForStageTransition3:
                    // Taps are turned off again at the start of the delay; the next ShowTapOnBalls
                    // call turns them back on.
                    tapLogic.Enabled = false;
                    var otherCoroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitAfterStageTransition));
                    break;
                case Step.FreePlay:
                    // Free play has no restriction; the level finishing is the only thing that
                    // moves the tutorial on.
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += GoToNextStep;
                    break;
                case Step.WaitForCameraAnimation:
                    var levelCompletedScreen = Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();
                    // Skipping the reward animation is blocked and the reward text hidden while
                    // the camera animates. EndStep restores the skip flag but leaves the text
                    // hidden.
                    levelCompletedScreen.DisableSkipRewardAnimation = true;
                    levelCompletedScreen.textRewards.Visible = false;
                    levelCompletedScreen.OnCameraAnimationCompleted += GoToNextStep;
                    break;
                case Step.Victory:
                    var speechText = "Tutorial.RewardTuto_1";
                    Tutorial.ShowTutorialSpeechBubbleForStarReward(speechText, ForcedCharacter);
                    // Hiding the speech bubble skips the reward animation, and closing the level
                    // moves the tutorial to Finished. EndStep removes both handlers.
                    Tutorial.OnTutorialSpeechBubbleHide += Root.Instance.MenuStack.GetMenuByType<LevelCompleted>().SkipRewardAnimation;
                    Root.GetGlobalComponent<EventManager>().OnLevelClosed += GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUT_STEP,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES_END_STARTED
                    });
                    break;
            }
        }
        
        string GetCharacterName()
        {
            // Key looked up in CharacterDataTable.Characters when the level starts.
            return "C_Merlin";
        }

        protected override void EndStep(Step step)
        {
            // Each case undoes what StartStep subscribed for the same step. Steps that only ran a
            // delay coroutine have no case here.
            switch (CurrentStep)
            {
                case Step.WaitForLevelStart:
                    Root.GetGlobalComponent<EventManager>().OnLevelStarted -= GoToNextStep;
                    break;
                case Step.WaitForStageTransition:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_2_STARTED
                    });
                    break;
                case Step.ShowHUD:
                    Root.GetGlobalComponent<EventManager>().UI_OnHUDElementsShown -= GoToNextStep;
                    break;
                case Step.ShowTapOnRocketBalls:
                    ShowTapOnBallsEnded();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES1_STARTED
                    });
                    break;
                case Step.ShowTapOnBombBalls:
                    ShowTapOnBallsEnded();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES3_STARTED
                    });
                    break;
                case Step.ShowTapOnDiscoBalls:
                    ShowTapOnBallsEnded();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES5_STARTED
                    });
                    break;
                case Step.ShowTapOnRocket:
                    // Clearing this after the first power-up step means the rocket name applies
                    // only up to that point in the tutorial.
                    GeneratablePowerUp = null;
                    // Power-up steps use the same teardown as ball steps because both setups
                    // create the same hook, hand, bubble and hole.
                    ShowTapOnBallsEnded();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES2_STARTED
                    });
                    break;
                case Step.ShowTapOnBomb:
                    ShowTapOnBallsEnded();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES4_STARTED
                    });
                    break;
                case Step.ShowTapOnDiscoBall:
                    ShowTapOnBallsEnded();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES6_STARTED
                    });
                    break;
                case Step.FreePlay:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= GoToNextStep;
                    break;
                case Step.WaitForCameraAnimation:
                    var levelCompletedScreen = Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();
                    levelCompletedScreen.OnCameraAnimationCompleted -= GoToNextStep;
                    levelCompletedScreen.DisableSkipRewardAnimation = false;
                    break;
                case Step.Victory:
                    Root.GetGlobalComponent<EventManager>().OnLevelClosed -= GoToNextStep;
                    Tutorial.OnTutorialSpeechBubbleHide -= Root.Instance.MenuStack.GetMenuByType<LevelCompleted>().SkipRewardAnimation;
                    // The forced character is released on both the tutorial and the manager, and
                    // the manager reference is dropped.
                    ForcedCharacter = null;
                    characterManager.ForcedCharacter = null;
                    characterManager = null;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TUT_PIECES_END_STARTED
                    });
                    break;
            }
        }

        /// <summary>
        /// Handler for OnClusterCollected in every tap step. It lifts the tap limit, restores the
        /// character and tile highlight, and then advances. The handler is removed in
        /// ShowTapOnBallsEnded, which runs from EndStep of each tap step, so it is attached only
        /// once at a time.
        /// </summary>
        void ClusterCollected(Cluster cluster)
        {
            tapLogic.LimitTapToTiles = null;
            Tutorial.RestoreCharacter();
            Tutorial.RestoreHighlight();
            GoToNextStep();
        }

        /// <summary>
        /// Marks every on-stage tile in the safe area that has a TutorialAffectedTileComponent,
        /// limits taps to those tiles, and puts the hand on the first one. For example, if four
        /// tiles carry the component, all four are highlighted and tappable, and the hand sits on
        /// the first in list order.
        /// </summary>
        void ShowTapOnBalls(string textID)
        {
            tapLogic.Enabled = true;
            // Cached here for use by the following ShowTapOnPowerUps step.
            clusterizer = Root.GetGlobalComponent<Clusterizer>();
            List<Tile> tilesOnStageInSafeArea = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            // This is a lazy query, so it is run again by First, HighlightTiles and the HashSet
            // below.
            IEnumerable<Tile> highlightedTiles = tilesOnStageInSafeArea.Where(t => t.GetComponent<TutorialAffectedTileComponent>() != null);
            // First throws if no tile carries the component, so the stage layout must include at
            // least one marked tile.
            Tile tileToFocusHandOn = highlightedTiles.First();

            Tutorial.HighlightTiles(highlightedTiles);
            Tutorial.DarkenCharacter();

            // Only taps on these tiles are accepted until ClusterCollected sets the limit back to
            // null.
            tapLogic.LimitTapToTiles = new HashSet<Tile>(highlightedTiles);

            Root.GetGlobalComponent<EventManager>().OnClusterCollected += ClusterCollected;

            // The tile's world position is converted to Root's local space so the hole sprite,
            // added to Root, lines up with the tile.
            var localPosition = Root.Instance.WorldToLocal(tileToFocusHandOn.GameObject.WorldPosition);

            var radius = 75f;
            hole = UITutorialUtils.CreateHoleSprite(localPosition, radius);
            // The hole does not take pointer input itself.
            hole.MouseEnabled = false;
            Root.Instance.AddChild(hole);

            // The hand is bound to the tile, so it tracks the tile rather than only the hole's
            // starting position.
            Tutorial.ShowTutorialHandOnMc(hole, 0, followableTile: tileToFocusHandOn);
            
            Tutorial.ShowTutorialSpeechBubble(textID, null, Ixtarex.Engine.UI.Layout.VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden);

        }

        void ShowTapOnPowerUps(string textID)
        {
            tapLogic.Enabled = true;
            
            // Takes the first cluster in the clusterizer's dictionary values that contains any
            // power-up tile. First throws if no power-up exists yet, which is why the creation
            // wait comes before this step.
            Cluster powerupCluster = clusterizer.AllClusters.Values
                        .Where(c => c.TilesInCluster.Any(t => t.IsPowerup))
                        .First();

            // The hand, the highlight and the only tappable tile are all this cluster's FirstTile.
            Tile tileToFocusHandOn = powerupCluster.FirstTile;
            
            Tutorial.HighlightTiles(new Tile[] { tileToFocusHandOn });
            Tutorial.DarkenCharacter();

            tapLogic.LimitTapToTiles = new HashSet<Tile>() { tileToFocusHandOn };

            Root.GetGlobalComponent<EventManager>().OnClusterCollected += ClusterCollected;

            var localPosition = Root.Instance.WorldToLocal(tileToFocusHandOn.GameObject.WorldPosition);

            var radius = 75f;
            hole = UITutorialUtils.CreateHoleSprite(localPosition, radius);
            hole.MouseEnabled = false;
            Root.Instance.AddChild(hole);

            Tutorial.ShowTutorialHandOnMc(hole, 0, followableTile: tileToFocusHandOn);

            Tutorial.ShowTutorialSpeechBubble(textID, null, Ixtarex.Engine.UI.Layout.VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden);

        }

        void ShowTapOnBallsEnded()
        {
            // Removes the ClusterCollected hook before the visuals, so a late collection cannot
            // advance the tutorial twice.
            Root.GetGlobalComponent<EventManager>().OnClusterCollected -= ClusterCollected;

            Tutorial.HideTutorialHand();
            Tutorial.HideTutorialSpeechBubble();

            // cleanup
            hole.TouchTap -= GoToNextStep;
            // The hole is detached from its parent, disposed and set to null. This method
            // therefore needs a hole made by an earlier Show call and must run once per tap step.
            hole.Parent.RemoveChild(hole);
            hole.Dispose();
            hole = null;
        }
    }
}
