/*
 * Runs the end-of-level sequence once the component is attached. On start it darkens the board and
 * starts a coroutine that waits for board activity, collection, merging, flyers and a short grace
 * period to settle. It then branches to success, failure or resumption. Success builds the reward
 * list, moves the main character to the camera centre and back, and then runs either a short flow
 * for side-progress-event levels or the normal flow: gold presentation, powerup detonation,
 * level-end bombing, piggy bank and the rewards screen. Failure raises the out-of-moves prompt and
 * either buys moves and resumes or finishes the level as failed. Listeners follow along through
 * the public events, some of which carry tasks the sequence waits on, and OnStop restores the
 * board, cancels every coroutine on the object and releases the input block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.BoardEffects;
using Game.Characters;
using Game.Components;
using Game.Components.PiggyBank;
using Game.DataTables;
using Game.Rewards;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Spawning;
using Game.Scripts.TapLogic;
using Game.SocialEvents;
using Game.SocialEvents.Scoring;
using Game.Transitions;
using Game.Tutorials;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Ixtarex.Engine.World;
using Ixtarex.Util;
using Ixtarex.VSS;
using Currency = Game.Components.Currency;
using CurrencyType = Game.DataTables.CurrencyType;
using Time = Ixtarex.Engine.Time;
using Vector3 = Ixtarex.Engine.Vector3;

namespace Game.LevelEnd
{
    [Component("LevelEnd/LevelEndLogic", true)]
    public class LevelEndSequence : Component, ISkippable
    {
        /// <summary>
        /// Template loaded under the level's game object when the bombing phase of the normal
        /// success flow starts, provided the sequence was not skipped.
        /// </summary>
        public string LevelEndBombingTemplate { get; set; } = "Templates/LevelEndBombing.tx";
        /// <summary>
        /// Template spawned at the main camera's X and Y with Z set to 0, at the start of the
        /// normal success flow.
        /// </summary>
        public string LevelEndConfettiTemplate { get; set; } = "Templates/LevelEndConfetti.tx";
        /// <summary>
        /// Success reads this without a null check whenever a main character exists: the
        /// character's destination is the camera position plus this target's offset from the
        /// character's starting position.
        /// </summary>
        public GameObject CameraLevelEndTarget { get; set; }
        /// <summary>
        /// Used as the duration of both the position and the scale transition, on the way into the
        /// centre and on the way back out.
        /// </summary>
        public Time CharacterMoveDuration { get; set; } = Time.FromSeconds(0.75f);
        /// <summary>
        /// How long the character stays at the centre after arriving, measured against
        /// World.TotalTime before the end flow starts.
        /// </summary>
        public Time CharacterStayDuration { get; set; } = Time.FromSeconds(1.2f);
        public Time WinBgDelay { get; set; } = Time.FromSeconds(0.4f);
        /// <summary>
        /// Uniform scale the character transitions to at the centre; the scale captured in topScale
        /// is restored on the way back.
        /// </summary>
        public float CharacterLevelEndScale { get; set; } = 1f;

        /// <summary>
        /// Set in OnStart from the current tutorial and defaults to true when no tutorial is
        /// running; Skip does nothing while this is false.
        /// </summary>
        public bool IsSkippable { get; set; }

        /// <summary>
        /// Raised only by SetState, and only when the state actually changes; handlers may add
        /// tasks to the args' Reactions, which SetState then awaits.
        /// </summary>
        public event EventHandler<LevelEndStateChangedEventArgs> OnStateChanged;
        public event EventHandler OnCharacterStartsMovingToCenter;
        public event EventHandler OnCharacterMovedToCenter;
        public event EventHandler OnCharacterMovesFromCenter;
        public event EventHandler OnCharacterMovedBackFromCenter;
        /// <summary>
        /// Handlers may set the args' PresentationTask; the normal flow waits for it before tapping
        /// powerups, unless Skip is called first.
        /// </summary>
        public event EventHandler<GoldPresentedEventArgs> OnBaseGoldEarned;
        /// <summary>
        /// The amount is the pool gold times the piggy bank multiplier, and the event is raised
        /// only while the piggy bank event is enabled.
        /// </summary>
        public event EventHandler<GoldPresentedEventArgs> OnPiggyGoldEarned;
        /// <summary>
        /// Raised once for each bomb explosion with one extra-move reward, and once more after the
        /// bombing with any remaining gold rewards merged into a single amount.
        /// </summary>
        public event EventHandler<CurrencyChangedEventArgs> OnMoveRewardGoldEarned;
        /// <summary>
        /// Raised in the normal flow after the bombing phase, whether the bombing ran, was cut
        /// short by Skip or was never started because of an earlier skip.
        /// </summary>
        public event EventHandler OnLevelEndBombingOver;

        /// <summary>
        /// Set only while the bombing phase is running; Skip cancels and removes it, and the normal
        /// flow clears it after the bombing.
        /// </summary>
        public LevelEndBombing LevelEndBombing { get; private set; } = null;

        /// <summary>
        /// Stays null until Success runs. Success sets it to the pool rewards plus the extra-move
        /// rewards, merged by CombineRewards; it is used for granting, for the piggy amount and for
        /// the finished-event payload.
        /// </summary>
        public IReadOnlyList<QuantifiedReward> LevelEndRewards { get; private set; } = null;

        /// <summary>
        /// Holds one entry per rewarded remaining move. OnBombExploded consumes entries from the
        /// front, and the normal flow presents whatever is left after the bombing as one gold
        /// amount.
        /// </summary>
        private readonly List<QuantifiedReward> extraMoveRewards = new List<QuantifiedReward>();

        private Level level;

        /// <summary>
        /// Holds the current top-level routine: FinishLevel first, then Success or Failure. OnStop
        /// reaches every coroutine through the object's components, not through these fields.
        /// </summary>
        private Coroutine coroutine;
        /// <summary>
        /// Holds the end flow chosen by Success; Success polls its Task and removes this component
        /// once it completes.
        /// </summary>
        private Coroutine endCoroutine;

        private EventManager eventManager;
        private GameLogic gameLogic;
        /// <summary>
        /// Looked up on each access rather than cached in OnStart.
        /// </summary>
        private Levels.LevelManager LevelManager => World.GetGlobalComponent<Levels.LevelManager>();

        private FreeBlastTapLogic tapLogic;
        private InputHandler inputHandler;
        /// <summary>
        /// Assigned by the using statements in Success and Failure. OnStop disposes it in case the
        /// component stops while the block is still held.
        /// </summary>
        private InputBlockScope inputBlock;
        private BoardEffectManager boardEffectManager;

        /// <summary>
        /// Grace period from FinishLevel's start time. It only delays the end while the victory
        /// condition is not fulfilled: with a start at 10.0 s, no end decision is made before 10.35
        /// s.
        /// </summary>
        private Time waitingTime = Time.FromMilliseconds(350f);

        /// <summary>
        /// Starts as Waiting, so the first SetState to any other value raises OnStateChanged.
        /// </summary>
        private LevelEndState state = LevelEndState.Waiting;

        /// <summary>
        /// Set by Skip. Most waits in the normal flow check it, but the wait for the rewards
        /// animation and the final celebration wait do not.
        /// </summary>
        private bool skipped;

        /// <summary>
        /// Filled by the out-of-moves dialog callback and passed to FinishLevel on failure; it
        /// stays null if that callback never runs.
        /// </summary>
        private BoosterReminderEventArgs boosterReminderParams;

        /// <summary>
        /// topPosition, topScale and originalRenderLayers hold the character's pose from before it
        /// moves to the centre; Success captures them and HandleNormalFlow restores them.
        /// </summary>
        private Vector3 topPosition = Vector3.Zero;
        private Vector3 topScale = Vector3.One;
        private string originalRenderLayers = string.Empty;

        /// <summary>
        /// Easing base used for both transitions into the centre; the return trip in
        /// HandleNormalFlow names the same function directly.
        /// </summary>
        private const EaseHelper.BaseFunction characterMoveBaseFunction = EaseHelper.BaseFunction.Exponential;

        /// <summary>
        /// Caches the global and sibling components that the coroutines use, darkens the board and
        /// starts FinishLevel as a coroutine component, so the sequence begins on the following
        /// updates.
        /// </summary>
        public override void OnStart()
        {
            eventManager = World.GetGlobalComponent<EventManager>();
            gameLogic = GameObject.GetComponent<GameLogic>();
            level = GameObject.GetComponent<Level>();
            tapLogic = World.GetGlobalComponent<FreeBlastTapLogic>();
            inputHandler = World.GetGlobalComponent<InputHandler>();
            boardEffectManager = World.GetGlobalComponent<BoardEffectManager>();

            // The darkening is partly undone during the normal flow and fully undone in OnStop.
            boardEffectManager.DarkenBackground();
            boardEffectManager.DarkenTiles();
            boardEffectManager.DarkenLevelObjects();

            var tutorialManager = World.GetGlobalComponent<TutorialManager>();
            // With no current tutorial the null-conditional yields null, so the sequence becomes
            // skippable.
            IsSkippable = tutorialManager.CurrentTutorial?.IsLevelEndSequenceSkippable ?? true;

            coroutine = GameObject.AddComponent<Coroutine>(FinishLevel());
        }

        /// <summary>
        /// Restores the board effects no matter which branch ran or how far it got.
        /// </summary>
        public override void OnStop()
        {
            boardEffectManager.UndarkenBackground();
            boardEffectManager.RestoreBoard();
            boardEffectManager.RestoreLevelObjects();

            // Walks every Coroutine component on this game object, including ones this class did
            // not start, and cancels those that are not null and not already destroyed.
            var coroutines = GameObject.AllComponents.OfType<Coroutine>();
            foreach (var coroutine in coroutines)
            {
                if (coroutine?.Destroyed == false)
                {
                    coroutine.Cancel(false);
                }
            }

            // Releases the input block if a Success or Failure using block is still open, and
            // clears the field so the scope is not reached through it again.
            inputBlock?.Dispose();
            inputBlock = null;
        }

        /// <summary>
        /// Only acts while IsSkippable. It sets the flag that the normal flow's waits check, and
        /// tears down any active bombing so the loop waiting on its Active flag also ends.
        /// </summary>
        public void Skip()
        {
            if (IsSkippable)
            {
                skipped = true;
                if (LevelEndBombing != null)
                {
                    LevelEndBombing.Cancel();
                    LevelEndBombing.GameObject.RemoveComponent(LevelEndBombing);
                    LevelEndBombing = null;
                }
            }
        }

        /// <summary>
        /// Sets the state of the manager and triggers the subscribers of the state.changed event.
        /// </summary>
        /// <param name="state">The new state.</param>
        private async Task SetState(LevelEndState state)
        {
            // Setting the same state again raises nothing and waits for nothing.
            if (state != this.state)
            {
                this.state = state;
                var args = new LevelEndStateChangedEventArgs
                {
                    State = state
                };
                OnStateChanged?.Invoke(this, args);
                // Completes at once when no handler added a reaction. All callers fire and forget
                // this task, so the sequence itself never waits for reactions.
                await Task.WhenAll(args.Reactions);
            }
        }

        /// <summary>
        /// Sets the special item type to an empty string on every special-item setting of every
        /// active spawning point; Success calls it right after announcing the Success state.
        /// </summary>
        private void RemoveSpecialItemsFromSpawningPoints()
        {
            foreach (var spawningPoint in World.EnumerateActiveComponents<SpawningPoint>())
            {
                foreach (var specialItemSettings in spawningPoint.GetSpecialItemSettings())
                {
                    specialItemSettings.SpecialItemType = "";
                }
            }
        }

        private IEnumerator FinishLevel()
        {
            // Skips one frame before sampling the goal areas, conditions and tiles.
            yield return null;

            // Snapshot taken once: it keeps available tiles that some goal area is interested in
            // and whose tag some tile-collection condition still needs more of.
            var goalAreas = World.EnumerateActiveComponents<GoalArea>().ToList();
            var conditions = gameLogic.VictoryCondition.Conditions.OfType<TileCollectionCondition>().ToList();
            var neededGoalAreaItems = level.AvailableTiles.Where(tile => goalAreas.Any(goalArea => goalArea.IsInterestedIn(tile)) && conditions.Any(condition => condition.RemainingNumberOfTilesNeeded(tile.Tag) > 0)).ToList();

            // Start time for the waitingTime grace period checked by
            // IsStillWaitingToAvoidRedirection.
            var startTime = World.TotalTime;
            // Yields two frames per pass, so the wait conditions are checked every second frame.
            while (IsStillWaitingForTheGame())
            {
                yield return null;
                yield return null;
            }

            // Victory is checked first, so if both conditions are fulfilled the success branch
            // runs.
            if (gameLogic.VictoryCondition.Fulfilled)
            {
                coroutine = GameObject.AddComponent<Coroutine>(Success());
            }
            else if (gameLogic.FailCondition.Fulfilled)
            {
                coroutine = GameObject.AddComponent<Coroutine>(Failure());
            }
            else // Dynamic red flag cube changed the victory or fail condition
            {
                // Neither condition holds, so the sequence announces Resumed without waiting for
                // its reactions and removes itself.
                MoreAsync.FireAndForgetTask(SetState(LevelEndState.Resumed));
                GameObject.RemoveComponent(this);
            }

            // Board activity always holds the end back; the other checks only count while victory
            // is not yet fulfilled.
            bool IsStillWaitingForTheGame()
            {
                return IsAnyBoardActivityInProgress() ||
                    !gameLogic.VictoryCondition.Fulfilled && ShouldWaitForEndState();
            }

            bool ShouldWaitForEndState() =>
                level.IsCollecting ||
                tapLogic.IsMerging ||
                tapLogic.HasTimedTaps() ||
                inputHandler.InputBlocked ||
                gameLogic.InProgressFlyerCount > 0 ||
                HasTileOnGoalArea() ||
                AnyFlyerInMovement() ||
                IsStillWaitingToAvoidRedirection();

            // A needed tile counts as still moving while its rigid body speed is above 0.1; null
            // and disposed tiles are ignored.
            bool HasTileOnGoalArea() => neededGoalAreaItems.Any(goalItem => goalItem is not null && goalItem.GameObject?.IsDisposed() == false && goalItem.RigidBody.LinearVelocity.Length > 0.1f);
            bool AnyFlyerInMovement() => conditions.Any(c => c.AnyFlyerInMovement);
            bool IsStillWaitingToAvoidRedirection() => World.TotalTime < startTime + waitingTime;
            // True while any component in the IBoardActivity group reports IsExecuting.
            bool IsAnyBoardActivityInProgress() => World.GetGroup<BoardElements.IBoardActivity>().Components.Cast<BoardElements.IBoardActivity>().Any(a => a.IsExecuting);
        }

        private IEnumerator Success()
        {
            // The screen is kept on for the whole success sequence and released after the using
            // block closes.
            PlatformInfo.KeepScreenOn(true);

            var currentLevel = World.GetGlobalComponent<Levels.LevelManager>().CurrentLevel;
            // Input stays blocked through the character animation and the whole end flow, until
            // this component removes itself.
            using (inputBlock = inputHandler.BlockInput(nameof(LevelEndSequence)))
            {
                // Pool rewards are adjusted in place for action points before the extra-move
                // rewards are appended, so LevelEndRewards and the normal flow both see the
                // adjusted list.
                var poolRewards = GetPoolRewards();

                AccountDelayedActionPoints(poolRewards);

                var eventScoring = World.GetGlobalComponent<SEMComponent>().RunningEvents.Select(e => e.GetScoring()).OfType<TileCollectScoring>().FirstOrDefault();

                extraMoveRewards.Clear();
                extraMoveRewards.AddRange(GetExtraMoveRewards());
                LevelEndRewards = poolRewards.Concat(extraMoveRewards).CombineRewards().ToList();

                // The sequence carries on without waiting for any reactions to the Success state.
                MoreAsync.FireAndForgetTask(SetState(LevelEndState.Success));

                RemoveSpecialItemsFromSpawningPoints();
                TryActivateFrenzyMusic();

                // After the hard tutorial level, rewards are granted and the level is finished
                // right away; otherwise the normal flow does this near its end.
                if (LevelManager.AfterHardTutorialLevel)
                {
                    InvokeFinish();
                }

                var mainCharacter = World.GetGlobalComponent<CharacterManager>().Character;
                // Without a main character the animation is skipped and the end flow starts at
                // once.
                if (mainCharacter != null)
                {
                    GameObject characterObject = mainCharacter.AnimationController.GameObject;
                    originalRenderLayers = characterObject.RenderLayers;

                    mainCharacter.AnimationController.ResetToIdle();
                    // Waits one frame after resetting to idle before capturing the starting
                    // position and scale.
                    yield return null;

                    topPosition = characterObject.WorldPosition;
                    topScale = characterObject.LocalScale;

                    // The character stays on the wallpaper layer while centred; the normal flow
                    // restores the captured layers when it returns.
                    characterObject.RenderLayers = $"{RenderLayer.Wallpaper}";
                    mainCharacter.AnimationController.PlayCelebrate();

                    OnCharacterStartsMovingToCenter?.Invoke(this, EventArgs.Empty);

                    // Example: target (0,-2), starting position (0,5) gives an offset of (0,-7);
                    // with the camera at (0,3) the centre is (0,-4), keeping the character's own
                    // Z.
                    Vector3 characterOffsetFromCenter = CameraLevelEndTarget.WorldPosition - topPosition;
                    Vector3 center = (World.MainCamera.GameObject.WorldPosition + characterOffsetFromCenter).WithZ(characterObject.WorldPosition.Z);

                    var positionTransitioning = Transitioning.Builder
                        .Position(characterObject, ReferenceMode.World)
                        .To(center)
                        .Duration(CharacterMoveDuration)
                        .Ease(characterMoveBaseFunction, EaseHelper.Direction.InOut)
                        .AsComponent;

                    var scaleTransitioning = Transitioning.Builder
                        .Scale(characterObject)
                        .To(Vector3.One * CharacterLevelEndScale)
                        .Duration(CharacterMoveDuration)
                        .Ease(characterMoveBaseFunction)
                        .AsComponent;

                    // Polls each frame until both the move and the scale transition have
                    // completed.
                    var transitionTasks = Task.WhenAll(positionTransitioning.CompletionTask, scaleTransitioning.CompletionTask);
                    while (!transitionTasks.IsCompleted)
                    {
                        yield return null;
                    }

                    OnCharacterMovedToCenter?.Invoke(this, EventArgs.Empty);

                    Time endTime = World.TotalTime + CharacterStayDuration;
                    while (World.TotalTime < endTime)
                    {
                        yield return null;
                    }
                }

                // Side-progress-event levels take the short flow; all other levels take the normal
                // flow with the pool rewards, which do not include the extra-move rewards.
                endCoroutine = currentLevel.Type == Levels.LevelType.SideProgressEvent
                    ? GameObject.AddComponent<Coroutine>(HandleTLEFlow())
                    : GameObject.AddComponent<Coroutine>(HandleNormalFlow(poolRewards));

                while (!endCoroutine.Task.IsCompleted)
                {
                    yield return null;
                }

                // Removing the component here runs inside the using block, so the input block is
                // disposed as the block closes afterwards.
                GameObject.RemoveComponent(this);
            }

            PlatformInfo.KeepScreenOn(false);
        }

        /// <summary>
        /// Only changes Main levels. If the pool has no action points, one banked delayed action
        /// point becomes a single action-point reward, provided the balance is positive and
        /// progression is not in a dynamic void section. If the pool has action points while in
        /// that section, they are swapped for delayed action points of the same total.
        /// </summary>
        private void AccountDelayedActionPoints(List<QuantifiedReward> poolRewards)
        {
            var levelManager = World.GetGlobalComponent<Levels.LevelManager>();
            if (levelManager.CurrentLevel.Type != Levels.LevelType.Main)
            {
                return;
            }

            var progression = World.GetGlobalComponent<Progression>();
            var economy = World.GetGlobalComponent<Economy>();

            // Example: pool entries of 2 and 1 action points in a dynamic void section are removed
            // and replaced by one reward of 3 delayed action points, and the cost-reached event is
            // raised.
            var actionPointToAccount = poolRewards.Where(r => r.IsCurrency(CurrencyType.ActionPoint)).Sum(r => r.Amount);
            if (actionPointToAccount == 0)
            {
                var unconvertedActionPoint = economy.GetBalance(CurrencyType.DelayedActionPoint);
                if (unconvertedActionPoint > 0 && !progression.IsInDynamicVoidSection())
                {
                    economy.Spend(CurrencyType.DelayedActionPoint, 1, true);
                    poolRewards.Add(new QuantifiedReward(new Currency(CurrencyType.ActionPoint)));
                }
            }
            else
            {
                if (progression.IsInDynamicVoidSection())
                {
                    poolRewards.RemoveAll(r => r.IsCurrency(CurrencyType.ActionPoint));
                    poolRewards.Add(new QuantifiedReward(new Currency(CurrencyType.DelayedActionPoint), actionPointToAccount, false));

                    eventManager.OnAvailableActionPointCostReached?.Invoke();
                }
            }
        }

        private void TryActivateFrenzyMusic()
        {
            // Switches the gameplay music to its frenzy state only while the remaining moves
            // exceed RemainingStepsForFrenzyMode; the audio component may be absent.
            if (gameLogic.MoveCounterCondition.GetRemaining() > gameLogic.RemainingStepsForFrenzyMode)
            {
                World.GetGlobalComponent<AudioGlobalActorComponent>()?.SetState("m_gameplay_bgm", "frenzy");
            }
        }

        /// <summary>
        /// Reads the remaining moves first, grants LevelEndRewards, reports a successful finish
        /// with those rewards and moves, then serializes the save storage.
        /// </summary>
        private void InvokeFinish()
        {
            var remainingMoves = gameLogic.MoveCounterCondition.GetRemaining();
            GiveRewards(LevelEndRewards);
            gameLogic.FinishLevel(GameLogic.LevelEndMode.Success, LevelEndRewards, remainingMoves, null);
            World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
        }

        /// <summary>
        /// Grants rewards at once, then makes two 500 ms waits with Task.Delay, which runs on real
        /// time rather than World.TotalTime. Then it moves the character to a menu render layer and
        /// loads the main menu.
        /// </summary>
        private IEnumerator HandleTLEFlow()
        {
            int delayMS = 500;

            eventManager.OnTLELevelEndFlowStarted?.Invoke();
            InvokeFinish();

            Task delay = Task.Delay(delayMS);
            while (!delay.IsCompleted)
            {
                yield return null;
            }

            OnCharacterMovesFromCenter?.Invoke(this, EventArgs.Empty);
            delay = Task.Delay(delayMS);
            while (!delay.IsCompleted)
            {
                yield return null;
            }

            Character mainCharacter = World.GetGlobalComponent<CharacterManager>().Character;
            GameObject characterObject = mainCharacter.AnimationController.GameObject;
            characterObject.RenderLayers = "Menu - 2";

            eventManager.OnLevelClosed?.Invoke();
            World.GetGlobalComponent<Levels.LevelManager>().LoadMainMenu();
        }

        /// <summary>
        /// Returns the character, presents base gold, detonates the remaining powerups, runs the
        /// bombing, presents leftover and piggy gold, waits for the end screen and rewards
        /// animation, then plays a long celebration.
        /// </summary>
        private IEnumerator HandleNormalFlow(List<QuantifiedReward> poolRewards)
        {
            SpawnConfetti();

            var mainCharacter = World.GetGlobalComponent<CharacterManager>().Character;
            if (mainCharacter != null)
            {
                GameObject characterObject = mainCharacter.AnimationController.GameObject;
                OnCharacterMovesFromCenter?.Invoke(this, EventArgs.Empty);

                // The return trip uses the same duration as the move into the centre and restores
                // the captured position, scale and render layers.
                Time duration = CharacterMoveDuration;

                var positionTransitioning = Transitioning.Builder
                    .Position(characterObject, ReferenceMode.World)
                    .To(topPosition)
                    .Duration(duration)
                    .Ease(EaseHelper.BaseFunction.Exponential, EaseHelper.Direction.InOut)
                    .AsCompletionTask;

                var scaleTransitioning = Transitioning.Builder
                    .Scale(characterObject)
                    .To(topScale)
                    .Duration(duration)
                    .Ease(EaseHelper.BaseFunction.Exponential)
                    .AsCompletionTask;

                var transitionTasks = Task.WhenAll(positionTransitioning, scaleTransitioning);
                while (!transitionTasks.IsCompleted)
                {
                    yield return null;
                }

                characterObject.RenderLayers = originalRenderLayers;
                OnCharacterMovedBackFromCenter?.Invoke(this, EventArgs.Empty);
            }

            var baseGoldTask = PresentBaseGoldAmount(poolRewards);
            // Skip ends this wait early; the presentation task itself is not cancelled.
            while (!baseGoldTask.IsCompleted && !skipped)
            {
                yield return null;
            }

            // Undoes the tile and level-object darkening from OnStart before powerups are tapped.
            boardEffectManager.UndarkenTiles();
            boardEffectManager.RestoreLevelObjects();

            var powerups = level.AvailableTiles.Where(tile => tile.IsPowerup).ToList();
            if (powerups.Any())
            {
                // Every available powerup is queued as a deferred tap, and the next loop waits
                // until collection and all deferred taps are finished.
                powerups.ForEach(tile => tapLogic.DeferredTap(tile));
            }

            while ((level.IsCollecting || tapLogic.GetDeferredTaps().Any()) && !skipped)
            {
                yield return null;
            }

            if (!skipped)
            {
                var levelEndBombingGameObject = level.GameObject.AddGameObjectFromFile(LevelEndBombingTemplate);
                LevelEndBombing levelEndBombing = levelEndBombingGameObject.GetComponent<LevelEndBombing>();
                // The bombing is initialised with the number of remaining moves.
                levelEndBombing.Init(gameLogic.MoveCounterCondition.GetRemaining());
                LevelEndBombing = levelEndBombing;
                // Waits one frame after creating the bombing before reading the clusterizer's
                // bombing cluster.
                yield return null;

                var clusterizer = World.GetGlobalComponent<Clusterizer>();
                var bombCluster = clusterizer.LevelEndBombingCluster;

                // Each explosion consumes one extra-move reward through OnBombExploded.
                levelEndBombing.OnBombExploded += OnBombExploded;

                // If the cluster cannot be activated, the wait below depends only on the bombing's
                // Active flag and on Skip.
                if (levelEndBombing.CanActivate(bombCluster))
                {
                    levelEndBombing.Activate(bombCluster);
                    level.CollectCluster(bombCluster);
                }

                while (levelEndBombing.Active && !skipped)
                {
                    yield return null;
                }

                yield return null; // We should get one more update to allow the bomb to go the destzone and send the OnBombExploded
            }

            OnLevelEndBombingOver?.Invoke(this, EventArgs.Empty);

            // Waits for collection and timed taps that the bombing started.
            while ((level.IsCollecting || tapLogic.HasTimedTaps()) && !skipped)
            {
                yield return null;
            }

            // A second pass taps the powerups now in the safe area; this flow does not wait on
            // these taps directly, only on the collection loop below.
            powerups = level.TilesOnStageInSafeArea.Where(tile => tile.IsPowerup).ToList();
            powerups.ForEach(powerup => tapLogic.DeferredTap(powerup));

            // Merges the gold rewards that no explosion consumed. For example, with 5 rewarded
            // moves and 3 explosions, the 2 remaining gold entries are presented as one amount.
            var collectPointRewardForBomb = extraMoveRewards.Where(r => (r.Reward as Currency)?.Type == CurrencyType.Gold).CombineRewards().SingleOrDefault();
            if (collectPointRewardForBomb != null)
            {
                PresentExtraMoveGoldAmount(collectPointRewardForBomb);
            }

            // The list and the bombing reference are cleared so later explosions present nothing
            // more.
            extraMoveRewards.Clear();
            LevelEndBombing = null;

            while (level.IsCollecting && !skipped)
            {
                yield return null;
            }

            Task piggyBankTask = null;
            // Challenge levels skip the piggy bank. Otherwise the presentation starts, but the
            // board is darkened and the flow waits for it only while the piggy event is enabled
            // and the bank is not full.
            if (IsGoldRewardShown())
            {
                piggyBankTask = PresentPiggyReward(LevelEndRewards);
                var piggyBankManager = World.GetGlobalComponent<PiggyBankManager>();
                if (piggyBankManager.IsEventEnabled && !piggyBankManager.IsPiggyBankFull)
                {
                    boardEffectManager.DarkenTiles();
                    boardEffectManager.DarkenLevelObjects();
                    while (!piggyBankTask.IsCompleted && !skipped)
                    {
                        yield return null;
                    }

                    boardEffectManager.UndarkenTiles();
                    boardEffectManager.RestoreLevelObjects();
                }
            }

            Time startTime = World.TotalTime;
            while (World.TotalTime < startTime + gameLogic.LevelEndScreenDelay && !skipped)
            {
                yield return null;
            }

            var args = new LevelFinishedEventArgs
            {
                LevelInfo = World.GetGlobalComponent<Levels.LevelManager>().CurrentLevel,
                Success = true,
                Rewards = LevelEndRewards
            };

            // Raised before InvokeFinish in the usual case; after the hard tutorial level, rewards
            // were already granted in Success.
            World.GetGlobalComponent<EventManager>().OnLevelEndSequenceFinished?.Invoke(this, args);

            if (!LevelManager.AfterHardTutorialLevel)
            {
                InvokeFinish();
            }

            var rewardsShown = false;
            // The local handler unsubscribes itself on its first call; the loop below waits for it
            // and cannot be cut short by Skip.
            void OnRewardsAnimationEnded()
            {
                eventManager.OnShowRewardsAnimationCompleted -= OnRewardsAnimationEnded;
                rewardsShown = true;
            }

            eventManager.OnShowRewardsAnimationCompleted += OnRewardsAnimationEnded;
            while (!rewardsShown)
            {
                // Waiting for the event to be fired
                yield return null;
            }

            mainCharacter.AnimationController.ForceAnimation("celebration_long", 0f, false, -1);

            // The celebration is held for a fixed 1.2 s of World.TotalTime before the flow
            // completes.
            var celebrationDuration = Time.FromSeconds(1.2f);
            var celebrationStartTime = World.TotalTime;
            while (World.TotalTime < celebrationStartTime + celebrationDuration)
            {
                yield return null;
            }
        }

        /// <summary>
        /// The confetti is added under the SVG loader component's game object, at the camera's X
        /// and Y.
        /// </summary>
        private void SpawnConfetti()
        {
            Vector3 origin = World.MainCamera.GameObject.WorldPosition;
            Vector3 pos = new Vector3(origin.X, origin.Y, 0f);
            SvgLoaderComponent svgLoaderComponent = World.GetGlobalComponent<SvgLoaderComponent>();
            svgLoaderComponent.GameObject.AddGameObjectFromFile(LevelEndConfettiTemplate, null, pos);
        }

        /// <summary>
        /// Takes the first unconsumed extra-move reward and presents its amount; when the list is
        /// empty the explosion presents nothing.
        /// </summary>
        private void OnBombExploded(object sender, System.EventArgs args)
        {
            var reward = extraMoveRewards.FirstOrDefault();
            if (reward != null)
            {
                extraMoveRewards.Remove(reward);
                PresentExtraMoveGoldAmount(reward);
            }
        }

        /// <summary>
        /// Sums the gold amounts in the pool and raises OnBaseGoldEarned. On challenge levels it
        /// raises nothing and returns a completed task, and a null presentation task also becomes a
        /// completed task.
        /// </summary>
        private Task PresentBaseGoldAmount(IReadOnlyList<QuantifiedReward> poolRewards)
        {
            var baseGoldTask = Task.CompletedTask;
            if (IsGoldRewardShown())
            {
                var goldRewardAmount = poolRewards.Where(r => (r.Reward as Currency)?.Type == CurrencyType.Gold).Select(r => r.Amount).Sum();
                var args = new GoldPresentedEventArgs
                {
                    Currency = new Currency(CurrencyType.Gold),
                    Amount = goldRewardAmount
                };

                OnBaseGoldEarned?.Invoke(this, args);

                baseGoldTask = args.PresentationTask;
            }

            return baseGoldTask ?? Task.CompletedTask;
        }

        private bool IsGoldRewardShown()
        {
            // Gold presentation is limited to levels whose type is not LevelChallenge.
            return LevelManager.CurrentLevel.Type != Levels.LevelType.LevelChallenge;
        }

        /// <summary>
        /// The amount is truncated to an int: 41 pool gold with a 1.5 multiplier gives 61.5, which
        /// is presented as 61.
        /// </summary>
        private Task PresentPiggyReward(IReadOnlyList<QuantifiedReward> poolRewards)
        {
            var goldRewardAmount = poolRewards.Where(r => (r.Reward as Currency)?.Type == CurrencyType.Gold).Select(r => r.Amount).Sum();
            var piggyBankManager = World.GetGlobalComponent<PiggyBankManager>();
            var args = new GoldPresentedEventArgs
            {
                Currency = new Currency(CurrencyType.Gold),
                Amount = (int)(goldRewardAmount * piggyBankManager.RewardMultiplier)
            };

            if (piggyBankManager.IsEventEnabled)
            {
                OnPiggyGoldEarned?.Invoke(this, args);
            }

            // Falls back to a completed task when no presentation task was set, so callers can
            // always poll the result.
            return args.PresentationTask ?? Task.CompletedTask;
        }

        /// <summary>
        /// Always presents the currency as gold with the reward's amount, whatever currency the
        /// reward holds.
        /// </summary>
        private void PresentExtraMoveGoldAmount(QuantifiedReward reward)
        {
            var args = new CurrencyChangedEventArgs
            {
                Currency = new Currency(CurrencyType.Gold),
                Amount = reward.Amount
            };

            OnMoveRewardGoldEarned?.Invoke(this, args);
        }

        /// <summary>
        /// Uses one source. TLE level data reads the TLE table; otherwise the post-progress pools
        /// apply when there is no next Main level and they hold this level; otherwise the level
        /// table. If no source matches, the list is empty.
        /// </summary>
        private List<QuantifiedReward> GetPoolRewards()
        {
            var result = new List<QuantifiedReward>();
            var rewardFacade = World.GetGlobalComponent<RewardFacade>();

            var levelTable = World.GetGlobalComponent<LevelDataTable>();
            var levelManager = World.GetGlobalComponent<Levels.LevelManager>();
            var postProgressManager = World.GetGlobalComponent<PostProgress.PostProgressManager>();
            void parseRewardsPool(List<RewardPoolData> rewardPoolData)
            {
                foreach (RewardPoolData data in rewardPoolData)
                {
                    // Ids that the reward facade cannot parse are dropped without error.
                    IReward reward = rewardFacade.Parse(data.Id);
                    if (reward != null)
                        result.Add(new QuantifiedReward(reward, data.Amount));
                }
            };

            if (level.Data is TLELevelData tleLevelData)
            {
                var tleLevelTable = World.GetGlobalComponent<TLELevelDataTable>();
                if (tleLevelTable.RewardPools.TryGetValue(tleLevelData, out var rewardsPoolData))
                {
                    parseRewardsPool(rewardsPoolData);
                }
            }
            else if (!levelManager.HasNextLevel(Levels.LevelType.Main) &&
                postProgressManager.RewardPools.TryGetValue(level.Data, out var rewardsPoolData))
            {
                parseRewardsPool(rewardsPoolData);
            }
            else if (levelTable.RewardPools.TryGetValue(level.Data, out rewardsPoolData))
            {
                parseRewardsPool(rewardsPoolData);
            }

            return result;
        }

        /// <summary>
        /// Adds rewards only after GoldTutorial is finished and only on Main or PostProgress
        /// levels; otherwise it returns an empty list.
        /// </summary>
        private List<QuantifiedReward> GetExtraMoveRewards()
        {
            var rewards = new List<QuantifiedReward>();

            var tutorialManager = World.GetGlobalComponent<TutorialManager>();
            var levelManager = World.GetGlobalComponent<Levels.LevelManager>();
            if (tutorialManager.IsTutorialFinished("GoldTutorial") && 
                (levelManager.CurrentLevel?.Type == Levels.LevelType.Main ||
                 levelManager.CurrentLevel?.Type == Levels.LevelType.PostProgress))
            {
                var economyTable = World.GetGlobalComponent<EconomyDataTable>();
                var rewardFacade = World.GetGlobalComponent<RewardFacade>();
                var rewardData = economyTable.ExtraMovesRewardData;
                var reward = rewardFacade.Parse(rewardData.Currency.ToString());
                if (reward != null)
                {
                    var movesCap = economyTable.ExtraMovesCapData;

                    var quantity = new QuantifiedReward(reward, rewardData.RewardAmount);
                    // Example: 7 moves left with a cap of 5 gives five entries, all the same
                    // QuantifiedReward instance; 0 moves left gives none.
                    var repeat = GameMath.Min(gameLogic.MoveCounterCondition.GetRemaining(), movesCap.Amount);
                    rewards.AddRange(Enumerable.Repeat(quantity, repeat));
                }
            }

            return rewards;
        }

        /// <summary>
        /// Adds each reward in list order and raises the inventory event right after each one.
        /// </summary>
        private void GiveRewards(IReadOnlyList<QuantifiedReward> rewards)
        {
            var rewardFacade = World.GetGlobalComponent<RewardFacade>();
            foreach (QuantifiedReward reward in rewards)
            {
                rewardFacade.Add(reward);
                eventManager.OnLevelEndRewardAddedToInventory?.Invoke(reward);
            }
        }

        /// <summary>
        /// Freezes the board, announces Failure, waits for collection and the end-screen delay,
        /// then raises the out-of-moves prompt and waits until it is closed.
        /// </summary>
        private IEnumerator Failure()
        {
            // Freezes and unfreezes the global Level component rather than the cached sibling
            // level.
            World.GetGlobalComponent<Level>().FreezeBoard();

            MoreAsync.FireAndForgetTask(SetState(LevelEndState.Failure));

            using (inputBlock = inputHandler.BlockInput(nameof(LevelEndSequence)))
            {
                while (level.IsCollecting)
                {
                    yield return null;
                }

                Time startTime = World.TotalTime;
                while (World.TotalTime < startTime + gameLogic.LevelEndScreenDelay)
                {
                    yield return null;
                }

                // OnBuy and OnLeave set bought, and only OnClose ends the wait, so the choice is
                // read after the dialog closes.
                bool? bought = null;
                bool closed = false;

                OutOfMovesEventArgs args = new OutOfMovesEventArgs
                {
                    MovePurchaseCounter = gameLogic.MoveCounterCondition.MovePurchaseCounter,
                    OnBuy = () => bought = true,
                    OnLeave = () => bought = false,
                    OnClose = () => closed = true,
                    OnBoosterReminderClosed = OnBoosterReminderClosed
                };

                eventManager.OnOutOfMoves?.Invoke(args);
                while (!closed)
                {
                    yield return null;
                }
                
                World.GetGlobalComponent<Level>().UnfreezeBoard();
                // Buying adds 5 moves and announces Resumed; leaving finishes the level as a
                // failure with no rewards and any booster reminder args captured. The component
                // removes itself either way.
                if (bought.Value)
                {
                    gameLogic.MoveCounterCondition.PurchaseMoves(5);
                    MoreAsync.FireAndForgetTask(SetState(LevelEndState.Resumed));
                }
                else 
                {
                    var noRewards = new List<QuantifiedReward>();
                    gameLogic.FinishLevel(GameLogic.LevelEndMode.Failure, noRewards, 0, boosterReminderParams);
                }

                GameObject.RemoveComponent(this);
            }
        }

        /// <summary>
        /// Keeps the most recent args so the failure finish can pass them to FinishLevel.
        /// </summary>
        private void OnBoosterReminderClosed(BoosterReminderEventArgs args)
        {
            boosterReminderParams = args;
        }
    }
}
