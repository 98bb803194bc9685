/*
 * Runs a scripted first-level tutorial as a linear state machine over Step, where StartStep sets
 * up the entered step and EndStep tears it down. Almost every step hooks GoToNextStep onto a game
 * or UI event, such as level start, a stage transition, a speech bubble hiding, a cluster being
 * collected, the level ending or closing, or a camera animation finishing, and the matching
 * EndStep case unhooks it. The two timed waits and the camera slide advance from coroutines
 * instead. Components fetched in early steps are cached in fields and reused by later ones, so the
 * steps rely on running in enum order. Tap logic, the tap hint, rewarding and tile swoop
 * collecting are switched off at the start and switched back on at specific later steps.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Tutorials;
using Game.Utils;
using Game.Utils.Transitioning;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using JetBrains.Annotations;
using UserInterface;
using UserInterface.MovieClips;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Tutorials;
using UserInterface.Utils;
using Component = Ixtarex.Engine.Component;
using Sprite = Ixtarex.Engine.UI.Flash.Display.Sprite;
using Time = Ixtarex.Engine.Time;

namespace UserInterface.Tutorials.ALT
{
    /// <summary>
    /// The step order below is the order the tutorial moves through, and several setup/cleanup
    /// pairs span several steps. For example, rewarding is disabled in WaitForStageTransitionFirst
    /// and re-enabled only when Victory ends.
    /// </summary>
    public sealed class GamePlayTutorialALT : TutorialBase<GamePlayTutorialALT.Step>
    {
        public enum Step
        {
            WaitForLevelStart                       = 0,
            WaitForStageTransitionFirst             = 1,
            ShowMessage                             = 2,
            ShowHUD                                 = 3,
            ShowTapOnBallsFirst                     = 4,
            WaitAfterTap                            = 5,
            ShowTapOnBallsSecond                    = 6,
            WaitForStageTransitionSecond            = 7,
            ShowAfterTapMessage                     = 8,
            HighlightGoal                           = 9,
            FreePlay                                = 10,
            LevelEndSequence                        = 11,
            WaitForCameraAnimation                  = 12,
            Victory                                 = 13,
            Finished                                = 14,
        }

        /// <summary>
        /// The base class identifies this tutorial by this key, which differs from the class name.
        /// </summary>
        public override string ID { get { return "FirstTimeTutorial"; } }

        [UsedImplicitly]
        public GamePlayTutorialALT()
        {
            // These flags lock the level down for the whole tutorial: no skill, close, pause or
            // boosters, a blocked camera, and a level end sequence that cannot be skipped.
            StartWithLevel = true;
            ShowCharacterSelectorToTopSceneAnimation = true;
            ShowLevelRequirements = false;
            SkillEnabled = false;
            CloseEnabled = false;
            PauseEnabled = false;
            BoostersEnabled = false;
            ShowCharacterTokenReward = false;
            ShouldBlockCamera = true;
            ShowTopBarAfter = false;
            IsLevelEndSequenceSkippable = false;
        }

        public override void OnAppFocusLost()
        {
            // Skip the tutorial if the app was backgrounded in a state where
            // the user could not press 'skip'
            if (CurrentStep == Step.Victory
                || CurrentStep == Step.WaitForCameraAnimation)
            {
                GoToStep(Step.Finished);
            }
        }

        protected override void StartStep(Step step)
        {
            switch (CurrentStep)
            {
                case Step.WaitForLevelStart:
                {
                    // Tile swoop collecting stays off for the whole tutorial until FreePlay ends
                    // and switches it back on.
                    Root.GetGlobalComponent<GameSettings>().TileSwoopCollectingSettings.IsEnabled = false;
                    characterManager = Root.GetGlobalComponent<CharacterManager>();
                    CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
                    // The character key is fixed, so the table must contain it or this lookup
                    // fails before the tutorial can start.
                    character = characterDataTable.Characters[GetCharacterName()];
                    ForcedCharacter = character;

                    characterManager.ForcedCharacter = ForcedCharacter;
                    // The loaded character is hidden straight away by HideCharacterOnLoad and
                    // shown again only at the end of SlideCameraIn.
                    characterManager.OnCharacterLoaded += HideCharacterOnLoad;

                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    // Unsubscribed in EndStep for this step, so a second level start does not
                    // advance the tutorial again.
                    eventManager.OnLevelStarted += GoToNextStep;
                    break;
                }
                case Step.WaitForStageTransitionFirst:
                {
                    Root.Instance.AudioGlobalActor?.StartAction("m_gameplay");
                    boardEdgeFade = Root.GetGlobalComponent<BoardEdgeFade>();
                    // The original clipping is kept so SlideCameraIn can put it back once the
                    // camera has slid in. Until then, the -1/-1 values below are used.
                    originalClipping = boardEdgeFade.Clipping;
                    boardEdgeFade.Clipping = new ClippingInfo
                        {BeginPercent = -1, EndPercent = -1};

                    stagedCamera = Root.GetGlobalComponent<StagedCamera>();
                    // The camera is pushed down by kInitialCameraOffset here. SlideCameraIn later
                    // moves it back by exactly the same amount.
                    stagedCamera.PositionOffset += kInitialCameraOffset;

                    tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
                    // All three systems start switched off. tapLogic comes back in ShowTapOnBalls,
                    // tapHint in EndStep of WaitForStageTransitionSecond, and rewarding in EndStep
                    // of Victory.
                    tapLogic.Enabled = false;
                    tapHint = Root.GetGlobalComponent<TapHint>();
                    tapHint.Enabled = false;
                    rewarding = Root.GetGlobalComponent<Rewarding>();
                    rewarding.Enabled = false;

                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnStageTransitionFinished += GoToNextStep;
                    break;
                }
                case Step.ShowMessage:
                {
                    Tutorial.ShowCover(128); //0x80

                    Tutorial.ShowTutorialSpeechBubble(
                        TextId            : "Tutorial.PopTuto_1",
                        character         : ForcedCharacter,
                        alignPosition     : VerticalAnchor.Center,
                        characterPosition : Tutorial.CharacterPosition.Left,
                        characterPose     : "idle",
                        arrowPosition     : BubbleArrowPosition.left);

                    // Dismissing the bubble is what moves the tutorial on to ShowHUD.
                    Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;

                    // Each step that logs TUTORIAL_STARTED here has an EndStep case that logs
                    // TUTORIAL_COMPLETED with the same progress key.
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_MakingCombinations,
                    });
                    break;
                }
                case Step.ShowHUD:
                {
                    IngameHUD ingameHud = Root.Instance.MenuStack.GetMenuByType<IngameHUD>();
                    // The HUD is animated in, but the moves counter, its title and its background
                    // stay hidden during the tutorial.
                    ingameHud.AnimShowHUDElements();
                    BgMoves bgMoves = ingameHud.bgMoves;
                    bgMoves.Visible = ingameHud.textMovesAmount.Visible =
                        ingameHud.textMovesTitle.Visible = false;

                    Tutorial.HideCover();

                    // ShowHUD has no event subscription. The coroutine calls GoToNextStep itself
                    // once the camera slide is done.
                    stagedCamera.GameObject.AddComponent<Coroutine>(SlideCameraIn());
                    break;
                }
                case Step.ShowTapOnBallsFirst:
                {
                    // The 1 selects the tiles whose TutorialAffectedTileComponent is tagged for
                    // the first tap.
                    ShowTapOnBalls("Tutorial.PopTuto_1_ALT", 1);

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_Tap,
                    });
                    break;
                }
                case Step.WaitAfterTap:
                {
                    // Taps are blocked during the short pause so no extra cluster can be collected
                    // between the two guided taps.
                    tapLogic.Enabled = false;
                    // This step subscribes to no event, so leaving it depends on the coroutine
                    // started with waitAfterTap (0.5 seconds).
                    Coroutine wait = Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitAfterTap));
                    break;
                }
                case Step.ShowTapOnBallsSecond:
                {
                    ShowTapOnBalls("Tutorial.PopTuto_3_ALT", 2);

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_FreeTap,
                    });
                    break;
                }
                case Step.WaitForStageTransitionSecond:
                {
                    // Taps stay blocked through the waitAfterStageTransition pause (4.5 seconds).
                    // EndStep of this step re-enables both tap logic and the tap hint.
                    tapLogic.Enabled = false;
                    Coroutine wait = Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitAfterStageTransition));
                    break;
                }
                case Step.ShowAfterTapMessage:
                {
                    ConfigDataTable configDataTable = Root.GetGlobalComponent<ConfigDataTable>();
                    // When the config skips this message, the step advances at once. EndStep
                    // checks the same flag and returns early, because nothing was set up.
                    bool skipMessage = configDataTable.Config.SkipExtraStepInGameplayTuto;
                    if (skipMessage)
                    {
                        GoToNextStep();
                        return;
                    }

                    TileCollectionCondition condition = TutorialUtils.GetTileCollectionCondition();

                    Level level = Root.GetGlobalComponent<Level>();
                    // This is a lazy query. HighlightTiles and UnionWith each re-run it over the
                    // tiles on stage at the time they run.
                    IEnumerable<Tile> tilesOfInterest = level.TilesOnStageInSafeArea.Where(tile => tile.Tag == condition.TileTypeToCollect);

                    // The remaining count from the tile collection condition is shown in the
                    // bubble text below.
                    int remaining = condition.GetRemaining();

                    Tutorial.DarkenCharacter();
                    Tutorial.HighlightTiles(tilesOfInterest);

                    // Taps are restricted to the tiles of the type the goal asks for. The
                    // restriction stays in place until EndStep of HighlightGoal sets it back to
                    // null.
                    tapLogic.LimitTapToTiles = new HashSet<Tile>();
                    tapLogic.LimitTapToTiles.UnionWith(tilesOfInterest);

                    // The bubble is created with an empty text ID. Its real text is filled in
                    // below only when the returned control is an InfoBubble.
                    Control tutorialBubble = Tutorial.ShowTutorialSpeechBubble(
                        TextId            : "",
                        character         : null,
                        alignPosition     : VerticalAnchor.Top,
                        characterPosition : Tutorial.CharacterPosition.Hidden,
                        characterPose     : "idle",
                        arrowPosition     : BubbleArrowPosition.none);

                    // For any other control type, the bubble keeps the text from the empty ID.
                    if (tutorialBubble is InfoBubble info)
                    {
                        info.tf.HtmlText = Root.Instance.Localization.FormatString("Tutorial.PopTuto_3", remaining);
                    }

                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    // BeforeClusterCollectionStarted fires before the collection begins, so
                    // ThirdClusterCollected can block taps early.
                    eventManager.BeforeClusterCollectionStarted += ThirdClusterCollected;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_Gameplay_Tuto_ProtectTheTiles,
                    });
                    break;
                }
                case Step.HighlightGoal:
                {
                    // Tap logic was switched off by ThirdClusterCollected and is turned back on
                    // here while the goal is explained.
                    tapLogic.Enabled = true;
                    Tutorial.DarkenCharacter();
                    // Passing an empty set highlights no tiles, which clears the tile highlight
                    // from the previous step.
                    Tutorial.HighlightTiles(Enumerable.Empty<Tile>());
                    IngameHUD ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
                    // The hand points at the requirements panel of the HUD, which shows the level
                    // goal.
                    Tutorial.ShowTutorialHandOnMc(ingameHud.bgRequirements, 0f, true);
                    Tutorial.ShowTutorialSpeechBubble(
                        TextId            : "Tutorial.PopTuto_2_ALT",
                        character         : null,
                        alignPosition     : VerticalAnchor.Bottom,
                        characterPosition : Tutorial.CharacterPosition.Hidden,
                        arrowPosition     : BubbleArrowPosition.none);

                    // Dismissing this bubble hands the level over to free play.
                    Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_PlayToWin,
                    });
                    break;
                }
                case Step.FreePlay:
                {
                    GameLogic gameLogic = Root.GetGlobalComponent<GameLogic>();

                    // FreePlay lasts until the game logic reports that the level is ending.
                    gameLogic.OnLevelEnding += GoToNextStep;
                    break;
                }
                case Step.LevelEndSequence:
                {
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    // Advances when the event manager reports the level as finished.
                    eventManager.OnLevelFinished += GoToNextStep;
                    break;
                }
                case Step.WaitForCameraAnimation:
                {
                    LevelCompleted levelCompletedScreen = Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();
                    // The reward skip is disabled until the camera animation completes. EndStep of
                    // this step turns it back on.
                    levelCompletedScreen.DisableSkipRewardAnimation = true;
                    levelCompletedScreen.textRewards.Visible = false;

                    // Advances once the level-completed screen reports its camera animation has
                    // finished.
                    levelCompletedScreen.OnCameraAnimationCompleted += GoToNextStep;
                    break;
                }
                case Step.Victory:
                {
                    // The bubble ignores mouse input, so the player cannot dismiss it by tapping
                    // it. When it does hide, the LevelCompleted screen skips its reward animation.
                    NarrativeBubble tutorialMessage = Tutorial.ShowTutorialSpeechBubbleForStarReward(
                        "Tutorial.PopTuto_4",
                        ForcedCharacter,
                        true,
                        true);
                    tutorialMessage.MouseChildren = false;
                    tutorialMessage.MouseEnabled = false;

                    // EndStep of Victory removes this handler using a fresh lookup of the same
                    // menu type.
                    Tutorial.OnTutorialSpeechBubbleHide += Root.Instance.MenuStack.GetMenuByType<LevelCompleted>().SkipRewardAnimation;

                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    // Closing the level ends the tutorial, and EndStep then releases the forced
                    // character and re-enables rewarding.
                    eventManager.OnLevelClosed += GoToNextStep;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_RemainingSteps,
                    });
                    break;
                }
            }
        }

        protected override void EndStep(Step step)
        {
            switch (CurrentStep)
            {
                case Step.WaitForLevelStart:
                {
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    // Each EndStep case removes the subscriptions its StartStep case added, so a
                    // later firing of the same event does not skip a step.
                    eventManager.OnLevelStarted -= GoToNextStep;
                    break;
                }
                case Step.WaitForStageTransitionFirst:
                {
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnStageTransitionFinished -= GoToNextStep;
                    break;
                }
                case Step.ShowMessage:
                {
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_MakingCombinations,
                    });
                    break;
                }
                case Step.ShowTapOnBallsFirst:
                {
                    // ClusterCollected subscribed GoToNextStep to the bubble hide, so it is
                    // removed here before the hole sprite is taken off its parent and disposed.
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    hole.TouchTap -= GoToNextStep;
                    hole.Parent.RemoveChild(hole);
                    hole.Dispose();
                    hole = null;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_Tap,
                    });
                    break;
                }
                case Step.ShowTapOnBallsSecond:
                {
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    hole.TouchTap -= GoToNextStep;
                    hole.Parent.RemoveChild(hole);
                    hole.Dispose();
                    hole = null;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_FreeTap,
                    });
                    break;
                }
                case Step.WaitForStageTransitionSecond:
                {
                    // These are re-enabled here, not in ShowAfterTapMessage, so the pause after
                    // the stage transition stays free of taps and hints.
                    tapLogic.Enabled = true;
                    tapHint.Enabled = true;
                    break;
                }
                case Step.ShowAfterTapMessage:
                {
                    ConfigDataTable configDataTable = Root.GetGlobalComponent<ConfigDataTable>();
                    bool skipMessage = configDataTable.Config.SkipExtraStepInGameplayTuto;
                    // This matches the early return in StartStep: with the message skipped there
                    // is no dimmed character, bubble handler or cover to undo, and no tracking is
                    // logged.
                    if (skipMessage)
                    {
                        return;
                    }

                    Tutorial.RestoreCharacter();

                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    Tutorial.HideCover();

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_Gameplay_Tuto_ProtectTheTiles,
                    });
                    break;
                }
                case Step.HighlightGoal:
                {
                    // This lifts the tap restriction set in ShowTapOnBalls and
                    // ShowAfterTapMessage, so free play accepts taps anywhere.
                    tapLogic.LimitTapToTiles = null;

                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    Tutorial.HideTutorialHand();
                    Tutorial.RestoreCharacter();
                    Tutorial.RestoreHighlight();

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_PlayToWin,
                    });
                    break;
                }
                case Step.FreePlay:
                {
                    // This undoes the change made in WaitForLevelStart, so swoop collecting is
                    // active again for the level end sequence.
                    Root.GetGlobalComponent<GameSettings>().TileSwoopCollectingSettings.IsEnabled = true;

                    GameLogic gameLogic = Root.GetGlobalComponent<GameLogic>();
                    gameLogic.OnLevelEnding -= GoToNextStep;
                    break;
                }
                case Step.LevelEndSequence:
                {
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnLevelFinished -= GoToNextStep;
                    break;
                }
                case Step.WaitForCameraAnimation:
                {
                    LevelCompleted levelCompletedScreen = Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();
                    levelCompletedScreen.OnCameraAnimationCompleted -= GoToNextStep;
                    // The skip flag is restored, but textRewards is left as the StartStep case set
                    // it.
                    levelCompletedScreen.DisableSkipRewardAnimation = false;
                    break;
                }
                case Step.Victory:
                {
                    Tutorial.OnTutorialSpeechBubbleHide -= Root.Instance.MenuStack.GetMenuByType<LevelCompleted>()
                        .SkipRewardAnimation;

                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnLevelClosed -= GoToNextStep;
                    // The forced character is cleared both locally and on the character manager,
                    // and the cached references are dropped because no later step uses them.
                    ForcedCharacter = null;

                    characterManager.ForcedCharacter = null;
                    characterManager = null;

                    // Rewarding was disabled since WaitForStageTransitionFirst and is enabled
                    // again only here, after the level has closed.
                    rewarding.Enabled = true;
                    rewarding = null;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.TEX_GamePlayTuto_RemainingSteps,
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// This sets up one guided tap. It highlights the tiles tagged for this tap, limits taps to
        /// them, and points the hand at a hole sprite over the first of them. The step advances
        /// only after FirstClusterCollected hides the bubble.
        /// </summary>
        private void ShowTapOnBalls(string textID, int step)
        {
            tapLogic.Enabled = true;

            List<Tile> tiles = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
            // Tiles without a TutorialAffectedTileComponent give null here, which never equals
            // step, so they are left out.
            IEnumerable<Tile> highlightedTiles = tiles.Where(t =>
            {
                var comp = t.GetComponent<TutorialAffectedTileComponent>();
                return comp?.Step == step;
            });
            // First throws if no tile on stage is tagged for this step. The query is lazy and is
            // evaluated again by HighlightTiles and the HashSet below.
            Tile targetTile = highlightedTiles.First();

            Tutorial.HighlightTiles(highlightedTiles);
            Tutorial.DarkenCharacter();
            // The HashSet takes a snapshot of the tagged tiles, so later board changes do not
            // widen the allowed taps.
            tapLogic.LimitTapToTiles = new HashSet<Tile>(highlightedTiles);

            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            // FirstClusterCollected removes itself on the first collected cluster, so each guided
            // tap handles exactly one cluster.
            eventManager.OnClusterCollected += FirstClusterCollected;

            Vector2 tilePosition = Root.Instance.WorldToLocal(targetTile.GameObject.WorldPosition);
            float holeSize = 75f;
            hole = UITutorialUtils.CreateHoleSprite(tilePosition, holeSize);
            // The hole is placed at the target tile's position, converted from world space into
            // Root's local space, with a 75-unit size. With MouseEnabled off, the hole itself does
            // not receive pointer input.
            hole.MouseEnabled = false;
            Root.Instance.AddChild(hole);

            Tutorial.ShowTutorialHandOnMc(hole, 0f, false, forceVisibleCover: true);
            Tutorial.ShowTutorialSpeechBubble(
                textID,
                alignPosition            : VerticalAnchor.Top,
                characterPosition        : Tutorial.CharacterPosition.Hidden,
                arrowPosition            : BubbleArrowPosition.none);
        }

        /// <summary>
        /// Returns the fixed key that WaitForLevelStart uses to look up the forced character in the
        /// character table.
        /// </summary>
        private string GetCharacterName()
        {
            return "C_Merlin";
        }

        /// <summary>
        /// This is a one-shot handler for OnClusterCollected. It unsubscribes first, so only the
        /// cluster from the guided tap triggers the shared cleanup.
        /// </summary>
        private void FirstClusterCollected(Cluster cluster)
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected -= FirstClusterCollected;

            ClusterCollected();
        }

        /// <summary>
        /// This is a one-shot handler for BeforeClusterCollectionStarted, used by
        /// ShowAfterTapMessage. It disables taps before the collection runs, and HighlightGoal
        /// re-enables them.
        /// </summary>
        private void ThirdClusterCollected(Cluster cluster, bool hasFollowUp)
        {
            tapLogic.Enabled = false;

            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.BeforeClusterCollectionStarted -= ThirdClusterCollected;

            ClusterCollected();
        }

        /// <summary>
        /// GoToNextStep is subscribed before the bubble is hidden, so the hide event that
        /// HideTutorialSpeechBubble fires is what advances the step. The step's EndStep removes
        /// that subscription again.
        /// </summary>
        private void ClusterCollected()
        {
            Tutorial.RestoreHighlight();
            Tutorial.RestoreCharacter();

            Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
            Tutorial.HideTutorialSpeechBubble();
            Tutorial.HideTutorialHand();
        }

        private CharacterData character;
        private CharacterManager characterManager;

        /// <summary>
        /// This is a one-shot handler. It reads the character from characterManager instead of
        /// using the parameter, and turns off its animation object so the character stays hidden
        /// until SlideCameraIn shows it.
        /// </summary>
        private void HideCharacterOnLoad(Character character)
        {
            characterManager.OnCharacterLoaded -= HideCharacterOnLoad;
            characterManager.Character.AnimationController.GameObject.Enabled = false;
        }

        /// <summary>
        /// This is added to the camera offset in WaitForStageTransitionFirst and removed again over
        /// one second by SlideCameraIn. For example, an offset of P becomes P plus Down times 25
        /// and then slides back to P.
        /// </summary>
        private readonly Vector3 kInitialCameraOffset = Vector3.Down * 25.0f;
        /// <summary>
        /// These are the pauses given to WaitForSomeAction in WaitForStageTransitionSecond and
        /// WaitAfterTap.
        /// </summary>
        private readonly Time waitAfterStageTransition = Time.FromSeconds(4.5f);
        private readonly Time waitAfterTap    = Time.FromSeconds(0.5f);

        private BoardEdgeFade boardEdgeFade;
        private ClippingInfo originalClipping;
        private StagedCamera stagedCamera;

        private FreeBlastTapLogic tapLogic;
        private Rewarding rewarding;
        private TapHint tapHint;

        private Sprite hole;

        /// <summary>
        /// This coroutine is started in ShowHUD. It slides the camera back by kInitialCameraOffset,
        /// then reveals the character with a wave, restores the board clipping, and advances the
        /// tutorial.
        /// </summary>
        private System.Collections.IEnumerator SlideCameraIn()
        {
            // The target is the current offset minus kInitialCameraOffset, which undoes exactly
            // the push applied in WaitForStageTransitionFirst, over a one-second transition.
            LinearVector3Transitioning transition = new LinearVector3Transitioning(
                stagedCamera.PositionOffset, 
                stagedCamera.PositionOffset - kInitialCameraOffset, 
                Time.FromSeconds(1), true);

            // Each frame advances the transition by the world's delta time and writes the
            // interpolated offset to the camera, then yields until the next update.
            while (transition.IsTransitioning)
            {
                transition.Update(Ixtarex.Engine.GameApplication.Instance.World.DeltaTime);
                stagedCamera.PositionOffset = transition.Current;
                yield return null; //wait next update
            }

            // The character hidden by HideCharacterOnLoad becomes visible only now, after the
            // camera has settled.
            characterManager.Character.AnimationController.GameObject.Enabled = true;
            characterManager.Character.AnimationController.PlayWave(false);
            
            // The clipping saved in WaitForStageTransitionFirst is put back before the step
            // advances.
            boardEdgeFade.Clipping = originalClipping;
            // This is the only way ShowHUD moves on to ShowTapOnBallsFirst.
            GoToNextStep();
        }
    }
}
