/*
 * Runs the first-play tutorial as a sequence of steps from the main menu through the first level's
 * end. Each step hooks engine events in StartStep and unhooks them in EndStep, and each event
 * handler calls GoToNextStep to move on. Board input, tap hints, rewarding and tile swoop
 * collecting are switched off early. Each is restored by a later step, so those steps must run in
 * order. Fields hold the components and values that one step saves and a later step or the camera
 * coroutine reads back.
 */
using Game;
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.BoardElements;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Tutorials;
using Game.Utils;
using Game.Utils.Transitioning;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Firebase.Crashlytics;
using Game.Tracking;
using Game.Tracking.DataClasses;
using UserInterface.MovieClips;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{

    /// <summary>
    /// The Step values run in the order the tutorial moves through them; StartStep and EndStep each
    /// have a case for the values they handle.
    /// </summary>
    public sealed class GamePlayTutorial : TutorialBase<GamePlayTutorial.Step>
    {
        public enum Step
        {
            EnterMainMenu,
            WaitForLevelLoad,
            WaitForLevelStart,
            WaitForStageTransition,
            ShowMessage,
            ShowHUD,
            ShowTapOnBalls,
            ShowAfterTapMessage,
            FreePlay,
            LevelEndSequence,
            WaitForCameraAnimation,
            Victory,
            Finished
        }

        public override string ID => "FirstTimeTutorial";
        private const bool enableMickeyWelcomeStep = true;

        /// <summary>
        /// The size of the cluster tapped in ShowTapOnBalls, later subtracted from the level target
        /// to get the count shown in the follow-up message.
        /// </summary>
        private int firstTapBallCount;

        /// <summary>
        /// Picks the character key and whether the tutorial starts straight inside a level.
        /// </summary>
        private readonly TutorialABTestVersion abTestVersion;
        /// <summary>
        /// Added to the camera offset before the stage transition and removed again by
        /// DoMoveCameraBack, so the camera starts 25 units down and glides back.
        /// </summary>
        private readonly Vector3 kInitialCameraOffset = Vector3.Down*25;

        private CharacterManager characterManager;
        private CharacterData character;
        private BoardEdgeFade boardEdgeFade;
        /// <summary>
        /// The board fade clipping in place before the tutorial replaced it, restored once the
        /// camera animation ends.
        /// </summary>
        private ClippingInfo originalClipping;
        private StagedCamera stagedCamera;
        private FreeBlastTapLogic tapLogic;
        private MainMenu mainMenu;
        private Rewarding rewarding;
        private TapHint tapHint;
        /// <summary>
        /// The highlight sprite placed over the first tile to tap; created in ShowTapOnBalls and
        /// disposed in that step's EndStep.
        /// </summary>
        private Sprite hole;


        /// <summary>
        /// Only the version passed in varies the setup; every other flag turns off menus, skill,
        /// pause, boosters and skipping for the whole run.
        /// </summary>
        public GamePlayTutorial(TutorialABTestVersion abTestVersion)
        {
            this.abTestVersion = abTestVersion;
            // When true, EnterMainMenu and WaitForLevelLoad pass straight through, and their
            // EndStep cases skip unhooking because nothing was hooked.
            StartWithLevel = abTestVersion == TutorialABTestVersion.Merlin;
            ShowCharacterSelectorToTopSceneAnimation = abTestVersion == TutorialABTestVersion.Merlin;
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

        /// <summary>
        /// Losing app focus on the level-complete screen ends the tutorial at once rather than
        /// leaving it waiting on the animation or bubble.
        /// </summary>
        public override void OnAppFocusLost()
        {
            if (CurrentStep == Step.Victory || CurrentStep == Step.WaitForCameraAnimation)
            {
                // Victory's EndStep releases the forced character and re-enables rewarding, but
                // WaitForCameraAnimation's EndStep does not, so that cleanup is repeated here for
                // that step.
                if (CurrentStep == Step.WaitForCameraAnimation)
                {
                    ForcedCharacter = null;
                    characterManager.ForcedCharacter = null;
                    rewarding.Enabled = true;
                }
                GoToStep(Step.Finished);
            }
        }

        /// <summary>
        /// Each case sets up one step and hooks the event whose arrival calls GoToNextStep; the
        /// matching EndStep case removes that hook.
        /// </summary>
        protected override void StartStep(Step step)
        {
            switch (CurrentStep)
            {
            case Step.EnterMainMenu:
                FirebaseCrashlytics.Instance.Log("GameplayTutorial: EnterMainMenu");
                if (StartWithLevel)
                {
                    GoToNextStep();
                    break;
                }

                // If the main menu is already on the stack, the OnEnterMainMenu event would not
                // come, so the step advances right away.
                mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
                if (mainMenu != null)
                {
                    GoToNextStep();
                    break;
                }

                var eventManager1 = Root.GetGlobalComponent<EventManager>();
                eventManager1.OnEnterMainMenu += GoToNextStep;
                break;
            case Step.WaitForLevelLoad:
                FirebaseCrashlytics.Instance.Log("GameplayTutorial: WaitForLevelLoad");
                if (StartWithLevel)
                {
                    GoToNextStep();
                    break;
                }

                mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();

                // After a 500 delay, shows the hand on the start button, mirrored by ScaleX -1 and
                // turned 70 degrees.
                Tween.DelayedCall(500, x => {
                    MovieClip ani = Tutorial.ShowTutorialHandOnMc(mainMenu.btnStart, 0f, true, true);
                    ani.ScaleX = -1;
                    ani.RotationZ = 70;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.ON,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.AD_TP_BOARD
                    });
                });

                var eventManager = Root.GetGlobalComponent<EventManager>();
                eventManager.OnLevelIntroLoaded += GoToNextStep;
                break;
            case Step.WaitForLevelStart:
                FirebaseCrashlytics.Instance.Log("GameplayTutorial: WaitForLevelStart");

                // Tile swoop collecting stays off until FreePlay ends, where EndStep turns it back
                // on.
                var gameSettings = Root.GetGlobalComponent<GameSettings>();
                gameSettings.TileSwoopCollectingSettings.IsEnabled = false;

                characterManager = Root.GetGlobalComponent<CharacterManager>();
                CharacterDataTable charDatatable = Root.GetGlobalComponent<CharacterDataTable>();
                // GetCharacterName gives the data table key for this A/B version; an unknown
                // version throws before anything is hooked.
                character = charDatatable.Characters[GetCharacterName()];
                ForcedCharacter = character;
                characterManager.ForcedCharacter = ForcedCharacter;
                // HideLoadedCharacter keeps the character hidden until DoMoveCameraBack shows it
                // and plays its wave.
                characterManager.OnCharacterLoaded += HideLoadedCharacter;
                var eventManager4 = Root.GetGlobalComponent<EventManager>();
                eventManager4.OnLevelStarted += GoToNextStep;
                break;
            case Step.WaitForStageTransition:
                FirebaseCrashlytics.Instance.Log("GameplayTutorial: WaitForStageTransition");
                var audioGlobalActor = Root.Instance.AudioGlobalActor;
                audioGlobalActor?.StartAction("m_gameplay");

                // Hide board edge fade for initial animation
                boardEdgeFade = Root.GetGlobalComponent<BoardEdgeFade>();
                originalClipping = boardEdgeFade.Clipping;
                // Begin and end percents of -1 replace the clipping for the opening animation.
                boardEdgeFade.Clipping = new ClippingInfo {BeginPercent = -1.0f, EndPercent = -1.0f};

                // Move camera up for initial animation
                stagedCamera = Root.GetGlobalComponent<StagedCamera>();
                stagedCamera.PositionOffset += kInitialCameraOffset;

                // Hold ball tap logic
                tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();
                // Board taps stay off until ShowTapOnBalls enables them.
                tapLogic.Enabled = false;

                tapHint = Root.GetGlobalComponent<TapHint>();
                // Re-enabled in ShowTapOnBalls' EndStep.
                tapHint.Enabled = false;

                // Hold rewarding logic
                rewarding = Root.GetGlobalComponent<Rewarding>();
                // Rewarding stays off until Victory ends or focus is lost on the level-complete
                // screen.
                rewarding.Enabled = false;

                var eventManager9 = Root.GetGlobalComponent<EventManager>();
                eventManager9.OnStageTransitionFinished += GoToNextStep;
                break;
            case Step.ShowMessage:
                FirebaseCrashlytics.Instance.Log("GameplayTutorial: ShowMessage");
                // A cover of 128 sits behind the first speech bubble; ShowHUD hides it.
                Tutorial.ShowCover(128);
                Tutorial.ShowTutorialSpeechBubble("Tutorial.PopTuto_1", ForcedCharacter, VerticalAnchor.Top, Tutorial.CharacterPosition.Left);
                // Closing the bubble moves the tutorial to ShowHUD.
                Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
                Tracking.TutorialInteraction(new TutorialInteractionArgs()
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.ON,
                    tutorialProgress = GameTrackingComponent.TutorialProgress.AD_TP_INTRO
                });
                break;
            case Step.ShowHUD:
                FirebaseCrashlytics.Instance.Log("GameplayTutorial: ShowHUD");
                IngameHUD hud = Root.Instance.MenuStack.GetMenuByType<IngameHUD>();
                hud.AnimShowHUDElements();

                BgMoves bgMoves = hud.bgMoves;
                // The move counter and its background stay hidden for the tutorial level.
                hud.textMovesAmount.Visible = hud.textMovesTitle.Visible = bgMoves.Visible = false;

                Tutorial.HideCover();
                // This step has no event hook; the coroutine calls GoToNextStep itself once the
                // camera is back in place.
                stagedCamera.GameObject.AddComponent<Game.Scripts.Coroutine>(DoMoveCameraBack());
                break;
            case Step.ShowTapOnBalls:
                FirebaseCrashlytics.Instance.Log("GameplayTutorial: Before disaster ;)");
                tapLogic.Enabled = true;
                var tileCollectionCondition = TutorialUtils.GetTileCollectionCondition();
                var clusterizer = Root.GetGlobalComponent<Clusterizer>();
                FirebaseCrashlytics.Instance.Log("GameplayTutorial cluster: " + clusterizer.AllClusters.Values?.ToString());
                // Picks the smallest cluster of at least two tiles of the type the level asks for;
                // for example, with target-type clusters of 2, 4 and 5 tiles it picks the 2.
                var cluster = clusterizer.AllClusters.Values
                    .Where(c => c.Count >= 2)
                    .Where(c => c.FirstTile.Tag == tileCollectionCondition.TileTypeToCollect)
                    .MinBy(c => c.Count);
                var startingTile = cluster.FirstTile;
                Tutorial.HighlightTiles(cluster.TilesInCluster);
                Tutorial.DarkenCharacter();
                // Stored so ShowAfterTapMessage can tell how many target tiles are still needed.
                firstTapBallCount = cluster.TilesInCluster.Count();
                // Only tiles in the chosen cluster accept taps until FirstClusterCollected clears
                // the limit.
                tapLogic.LimitTapToTiles = new HashSet<Tile>(cluster.TilesInCluster);
                var eventManager5 = Root.GetGlobalComponent<EventManager>();
                eventManager5.OnClusterCollected += FirstClusterCollected;

                // The tile's world position is converted to root-local coordinates so the 75-sized
                // hole sprite lines up with it on screen.
                var tilePosition = Root.Instance.WorldToLocal(startingTile.GameObject.WorldPosition);
                var holeSize = 75;
                hole = UITutorialUtils.CreateHoleSprite(tilePosition, holeSize);
                // The hole sprite does not take pointer input itself.
                hole.MouseEnabled = false;
                Root.Instance.AddChild(hole);
                Tutorial.ShowTutorialHandOnMc(hole);
                var inputMan = GameApplication.Instance.GetSystem<InputManager>();
                var interactionType = inputMan.WCP_GetInteractionType();
                // On Win32 with either touchpad interaction type, a different text key is shown;
                // all other setups get the default text.
                if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32 &&
                    (interactionType == InputManager.WCPInteraction.TOUCHPAD4F ||
                     interactionType == InputManager.WCPInteraction.TOUCHPAD4T))
                {
                    Tutorial.ShowTutorialSpeechBubble("Tutorial.PopTuto_2_UWP", null, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none, true);
                } else
                {
                    Tutorial.ShowTutorialSpeechBubble("Tutorial.PopTuto_2", null, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none, true);
                }
                Tracking.TutorialInteraction(new TutorialInteractionArgs()
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.ON,
                    tutorialProgress = GameTrackingComponent.TutorialProgress.AD_TP_TAP
                });
                break;
            case Step.ShowAfterTapMessage:
                var config = Root.GetGlobalComponent<ConfigDataTable>();
                // When the config flag is set, this step is skipped; EndStep checks the same flag
                // and does no cleanup.
                if (config.Config.SkipExtraStepInGameplayTuto)
                {
                    GoToNextStep();
                    break;
                }

                var tileCollectionCondition2 = TutorialUtils.GetTileCollectionCondition();
                Clusterizer clusterizer1 = Root.GetGlobalComponent<Clusterizer>();
                // Collects every remaining tile of the target type across the unique ball clusters
                // and limits taps to them.
                var cluster2 = clusterizer1.UniqueBallClusters
                    .Where(c => c.FirstTile.Tag == tileCollectionCondition2.TileTypeToCollect);
                var remainingTiles = cluster2.SelectMany(x => x.TilesInCluster);

                // For example, a target of 10 after a first cluster of 3 gives 7 in the message.
                int desiredBallsToCollect = tileCollectionCondition2.TargetAmount - firstTapBallCount;
                Tutorial.DarkenCharacter();
                Tutorial.HighlightTiles(remainingTiles);

                tapLogic.LimitTapToTiles = new HashSet<Tile>();
                tapLogic.LimitTapToTiles.UnionWith(remainingTiles);

                // The bubble opens with an empty key, and its text is then filled with the
                // formatted count when it is an InfoBubble.
                Control balloon = Tutorial.ShowTutorialSpeechBubble("", null, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none);
                if (balloon is InfoBubble bubble)
                {
                    bubble.tf.HtmlText = Root.Instance.Localization.FormatString("Tutorial.PopTuto_3", desiredBallsToCollect);
                }

                var eventManager6 = Root.GetGlobalComponent<EventManager>();
                // SecondClusterCollected advances directly rather than waiting for the bubble to
                // close.
                eventManager6.OnClusterCollected += SecondClusterCollected;
                break;
            case Step.FreePlay:
                var gameLogic = Root.GetGlobalComponent<GameLogic>();
                // FreePlay lasts until the level logic reports the level is ending.
                gameLogic.OnLevelEnding += GoToNextStep;
                break;
            case Step.LevelEndSequence:
                var eventManager2 = Root.GetGlobalComponent<EventManager>();
                eventManager2.OnLevelFinished += GoToNextStep;
                break;
            case Step.WaitForCameraAnimation:
                LevelCompleted levelComplete = Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();
                // Reward skipping is blocked and the rewards text hidden while the camera
                // animates; EndStep unblocks skipping.
                levelComplete.DisableSkipRewardAnimation = true;
                levelComplete.textRewards.Visible = false;
                levelComplete.OnCameraAnimationCompleted += GoToNextStep;
                break;
            case Step.Victory:
                NarrativeBubble successBubble = Tutorial.ShowTutorialSpeechBubbleForStarReward(
                    "Tutorial.PopTuto_4",
                    ForcedCharacter,
                    true,
                    true
                );
                // The bubble ignores pointer input, so taps reach the screen underneath.
                successBubble.MouseChildren = successBubble.MouseEnabled = false;
                // Closing the bubble skips the level-complete reward animation; the same handler
                // is removed in Victory's EndStep.
                Tutorial.OnTutorialSpeechBubbleHide +=
                    Root.Instance.MenuStack.GetMenuByType<LevelCompleted>().SkipRewardAnimation;
                var eventManager3 = Root.GetGlobalComponent<EventManager>();
                eventManager3.OnLevelClosed += GoToNextStep;
                Tracking.TutorialInteraction(new TutorialInteractionArgs()
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.ON,
                    tutorialProgress = GameTrackingComponent.TutorialProgress.AD_TP_END
                });
                break;
            }
        }

        /// <summary>
        /// Removes itself on first call, so only the first loaded character is hidden.
        /// </summary>
        private void HideLoadedCharacter(Character loadedCharacter)
        {
            characterManager.OnCharacterLoaded -= HideLoadedCharacter;
            characterManager.Character.AnimationController.GameObject.Enabled = false;
        }

        /// <summary>
        /// Maps the A/B version to its character data table key; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetCharacterName()
        {
            switch (abTestVersion)
            {
                case TutorialABTestVersion.Merlin:
                    return "C_Merlin";
                case TutorialABTestVersion.Mickey:
                    return "C_Mickey";
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(TutorialABTestVersion)}: {abTestVersion}!");
            }
        }

        /// <summary>
        /// Undoes what the matching StartStep case hooked or changed before the tutorial moves on.
        /// </summary>
        protected override void EndStep(Step step)
        {
            switch (CurrentStep)
            {
            case Step.EnterMainMenu:
                // Nothing was hooked when the tutorial started inside the level.
                if (!StartWithLevel)
                {
                    var eventManager1 = Root.GetGlobalComponent<EventManager>();
                    eventManager1.OnEnterMainMenu -= GoToNextStep;
                }
                break;
            case Step.WaitForLevelLoad:
                if (!StartWithLevel)
                {
                    var eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnLevelIntroLoaded -= GoToNextStep;
                    Tutorial.HideTutorialHand();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.OFF,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.AD_TP_BOARD
                    });
                }
                break;
            case Step.WaitForLevelStart:
                var eventManager4 = Root.GetGlobalComponent<EventManager>();
                eventManager4.OnLevelStarted -= GoToNextStep;
                break;
            case Step.WaitForStageTransition:
                var eventManager9 = Root.GetGlobalComponent<EventManager>();
                eventManager9.OnStageTransitionFinished -= GoToNextStep;
                break;
            case Step.ShowMessage:
                Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                Tracking.TutorialInteraction(new TutorialInteractionArgs()
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.OFF,
                    tutorialProgress = GameTrackingComponent.TutorialProgress.AD_TP_INTRO
                });
                break;
            case Step.ShowHUD:
                break;
            case Step.ShowTapOnBalls:
                Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                Tutorial.HideTutorialHand();

                // Restore tap hint behavior
                tapHint.Enabled = true;
                hole.TouchTap -= GoToNextStep;
                // The hole is removed from its parent and disposed, and the field is cleared so it
                // is not reused.
                hole.Parent.RemoveChild(hole);
                hole.Dispose();
                hole = null;
                Tracking.TutorialInteraction(new TutorialInteractionArgs()
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.OFF,
                    tutorialProgress = GameTrackingComponent.TutorialProgress.AD_TP_TAP
                });
                break;
            case Step.ShowAfterTapMessage:
                var config = Root.GetGlobalComponent<ConfigDataTable>();
                // Mirrors the skip in StartStep, since the skipped step showed no bubble or
                // highlight.
                if (config.Config.SkipExtraStepInGameplayTuto)
                {
                    break;
                }

                Tutorial.RestoreCharacter();
                Tutorial.HideCover();
                Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                break;
            case Step.FreePlay:
                var gameSettings = Root.GetGlobalComponent<GameSettings>();
                // Tile swoop collecting, turned off in WaitForLevelStart, comes back on once the
                // level starts ending.
                gameSettings.TileSwoopCollectingSettings.IsEnabled = true;
                var gameLogic = Root.GetGlobalComponent<GameLogic>();
                gameLogic.OnLevelEnding -= GoToNextStep;
                break;
            case Step.LevelEndSequence:
                var eventManager2 = Root.GetGlobalComponent<EventManager>();
                eventManager2.OnLevelFinished -= GoToNextStep;
                break;
            case Step.WaitForCameraAnimation:
                LevelCompleted levelComplete = Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();
                levelComplete.OnCameraAnimationCompleted -= GoToNextStep;
                levelComplete.DisableSkipRewardAnimation = false;
                break;
            case Step.Victory:
                Tutorial.OnTutorialSpeechBubbleHide -=
                    Root.Instance.MenuStack.GetMenuByType<LevelCompleted>().SkipRewardAnimation;
                var eventManager3 = Root.GetGlobalComponent<EventManager>();
                eventManager3.OnLevelClosed -= GoToNextStep;
                // Releases the forced character and turns rewarding back on, undoing
                // WaitForLevelStart and WaitForStageTransition.
                ForcedCharacter = null;
                characterManager.ForcedCharacter = null;
                characterManager = null;
                rewarding.Enabled = true;
                rewarding = null;
                Tracking.TutorialInteraction(new TutorialInteractionArgs()
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.OFF,
                    tutorialProgress = GameTrackingComponent.TutorialProgress.AD_TP_END
                });
                break;
            }
        }

        /// <summary>
        /// Runs once, when the player collects the highlighted cluster, and then unhooks itself.
        /// </summary>
        private void FirstClusterCollected(Cluster cluster)
        {
            tapLogic.LimitTapToTiles = null;
            Tutorial.RestoreHighlight();
            Tutorial.RestoreCharacter();
            var eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected -= FirstClusterCollected;
            // Hooking before hiding the bubble makes this hide call trigger the move to
            // ShowAfterTapMessage; ShowTapOnBalls' EndStep removes the hook.
            Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
            Tutorial.HideTutorialSpeechBubble();
        }

        /// <summary>
        /// Runs once, when any allowed cluster is collected during the follow-up message, and moves
        /// the tutorial to FreePlay.
        /// </summary>
        private void SecondClusterCollected(Cluster cluster)
        {
            tapLogic.LimitTapToTiles = null;
            Tutorial.RestoreHighlight();
            Tutorial.RestoreCharacter();
            var eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected -= SecondClusterCollected;
            Tutorial.HideTutorialSpeechBubble();
            GoToNextStep();
        }

        /// <summary>
        /// Coroutine started by ShowHUD that moves the camera back, shows the hidden character,
        /// restores the fade and then advances.
        /// </summary>
        private IEnumerator DoMoveCameraBack()
        {
            // Runs over one second from the current offset to the offset minus the initial offset;
            // for example, from Down*25 back to zero if the base offset was zero.
            var cameraTransitioning = new LinearVector3Transitioning(
                stagedCamera.PositionOffset,
                stagedCamera.PositionOffset - kInitialCameraOffset,
                Time.FromSeconds(1f),
                true
            );

            while (cameraTransitioning.IsTransitioning)
            {
                // Each frame advances the transition by the world delta time and applies the new
                // offset; yield returns null to wait one frame.
                cameraTransitioning.Update(GameApplication.Instance.World.DeltaTime);
                stagedCamera.PositionOffset = cameraTransitioning.Current;
                yield return null;
            }

            // Shows the character that HideLoadedCharacter hid and plays its wave.
            characterManager.Character.AnimationController.GameObject.Enabled = true;
            characterManager.Character.AnimationController.PlayWave();

            // Restore board edge fade for initial animation
            boardEdgeFade.Clipping = originalClipping;

            GoToNextStep();
        }
    }
}
