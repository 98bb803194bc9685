/*
 * Runs one level's gameplay from start to finish. OnStart hooks the victory and fail conditions,
 * level loading, stage transitions, input, booster use, move purchases and app minimize/resume.
 * From then on the component counts moves and play time and ends the level. All handlers share one
 * stored tracking record under the key "LevelTrackingData". A finished stage transition creates
 * it, moves, boosters, purchases and app lifecycle events update it, and FinishLevel reports it
 * and removes it. Ending has two stages: a fulfilled condition creates a LevelEndSequence, and
 * FinishLevel, called directly or through GiveUp, sends rewards and the result to tracking and
 * then raises the finish events.
 */
using Game.Rewards;
using Game.Tracking;
using Game.Tracking.DataClasses;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Ixtarex.Engine;
using Game.Boosters;
using Game.Characters;
using Game.Levels;
using Game.LevelEnd;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.PaintArea;
using Game.Scripts.Spawning;
using Game.Scripts.Stages;
using Ixtarex.Util;
using ComponentAttribute = Ixtarex.Engine.ComponentAttribute;
using System;
using Game.Utils;
using Game.Components;
using Ixtarex.Firebase.Crashlytics;
using Game.SocialEvents;
using Game.SocialEvents.Rewarding;
using Ixtarex.Aspects;
using System.Reactive.Subjects;
using System.ComponentModel;
using Ixtarex.Templates;
namespace Game.Scripts
{
    [ComponentAttribute("Scripts/GameLogic")]
    public class GameLogic : Component, IFastAccess
    {
        /// <summary>
        /// FinishLevel maps each mode to a tracking result: Success to WIN, Failure to LOSE and
        /// GiveUp to GIVE_UP. Only Success sets LeftLastLevelByVictory and the Success flag of the
        /// finish event.
        /// </summary>
        public enum LevelEndMode
        {
            Success,
            Failure,
            GiveUp
        }

        [Category(kConfigCategory)]
        public Time LevelEndScreenDelay { get; set; } = Time.Zero;

        [Category(kConfigCategory)]
        public int RemainingStepsForFrenzyMode { get; set; } = 0;

        [TemplateIgnore(true)]
        public bool Retrying { get; set; } = false;

        /// <summary>
        /// Stays null until LevelLoaded attaches it. Move, GiveUp, FinishLevel, the minimize
        /// handler and CreateLevelTrackingData all read remaining moves or purchase counts from it,
        /// so none of them may run before the level has loaded.
        /// </summary>
        public MoveCounterCondition MoveCounterCondition { get; private set; } = null;

        /// <summary>
        /// OnStart subscribes to this condition without a null check, so it must be assigned before
        /// the component starts. IsLevelEnded also reads its Fulfilled flag.
        /// </summary>
        [Category(kReferencesCategory)]
        [AllowNull(false)]
        public ConditionHandler VictoryCondition { get; set; }

        /// <summary>
        /// Shares the same handler as VictoryCondition. Its GameObject also hosts the
        /// MoveCounterCondition added in LevelLoaded.
        /// </summary>
        [Category(kReferencesCategory)]
        [AllowNull(false)]
        public ConditionHandler FailCondition { get; set; }

        /// <summary>
        /// LevelConditionFulfilled reads the camera target and character scale from this selector
        /// without a null check.
        /// </summary>
        [Category(kReferencesCategory)]
        public CharacterSelector CharacterSelector { get; set; }

        /// <summary>
        /// The keys are fixed in OnStart, and nothing here resets the counts. When the tracking
        /// record is rebuilt after a later stage transition, the next booster use or move purchase
        /// writes totals counted since OnStart again.
        /// </summary>
        private Dictionary<BoosterType, int> boostersCount;

        [TemplateIgnore(true)]
        public BoosterReminderEventArgs BoosterReminderEventArgs { get; set; }
        /// <summary>
        /// Receives one value per FinishLevel call, at the very end of that method.
        /// WhenLevelFinished exposes it only as an IObservable, so outside code can subscribe but
        /// cannot push values.
        /// </summary>
        private readonly Subject<LevelFinishedEventArgs> whenLevelFinished = new Subject<LevelFinishedEventArgs>();

        /// <summary>
        /// Set by FinishLevel. It stops GiveUp from finishing twice, stops the minimize and resume
        /// handlers from touching the record, and, through IsLevelEnded, stops the play timer.
        /// </summary>
        private bool levelFinished = false;

        private const string kReferencesCategory = "References";

        private const string kConfigCategory = "Config";

        /// <summary>
        /// Counts calls to Move. It is separate from MoveCounterCondition, which tracks moves
        /// against the level's limit.
        /// </summary>
        public Pint MoveCounter { get; set; } = 0;

        /// <summary>
        /// Becomes true on the first finished stage transition, and nothing here sets it back to
        /// false.
        /// </summary>
        public bool IsLevelStarted => gameStarted;

        /// <summary>
        /// True as soon as either condition is fulfilled, which can happen before FinishLevel runs.
        /// That means the play timer stops at the moment the outcome is decided, not when the
        /// result is reported.
        /// </summary>
        public bool IsLevelEnded => VictoryCondition.Fulfilled || FailCondition.Fulfilled || levelFinished;

        public int InProgressFlyerCount { get; set; } = 0;

        public bool BoosterPlacementInProgress { get; set; } = false;

        /// <summary>
        /// The private setter raises OnLevelEnding only when the reference actually changes.
        /// Assigning the same sequence twice therefore notifies nobody the second time.
        /// </summary>
        public LevelEndSequence LevelEndSequence
        {
            get
            {
                return levelEndSequence;
            }

            private set
            {
                if (value != levelEndSequence)
                {
                    levelEndSequence = value;
                    OnLevelEnding?.Invoke(levelEndSequence);
                }
            }
        }

        /// <summary>
        /// Receives the newly assigned sequence. Handlers run inside LevelConditionFulfilled,
        /// before the sequence gets its camera target and scale.
        /// </summary>
        public event System.Action<LevelEndSequence> OnLevelEnding;

        /// <summary>
        /// Raised from OnInputAvailable, at most once for each Move that armed notifyOnMoveEnd.
        /// </summary>
        public event System.Action OnMoveEnded;

        /// <summary>
        /// The hammer lives on this level's GameObject and is created there if missing. The other
        /// boosters below are global components looked up in OnStart.
        /// </summary>
        public Hammer HammerSkill { get; private set; }

        public SkillChargeBooster SkillChargeBooster { get; private set; }

        public BoardRearrangeBooster BoardRearrangeBooster { get; private set; }

        public RowClearerBooster RowClearerBooster { get; private set; }

        public ColumnClearerBooster ColumnClearerBooster { get; private set; }

        /// <summary>
        /// Builds a new three-item list on every read. SkillChargeBooster and BoardRearrangeBooster
        /// are not part of it.
        /// </summary>
        public List<ExplosiveBoosterComponent> ExplosiveBoosters
        {
            get
            {
                return new List<ExplosiveBoosterComponent>
                {
                    HammerSkill,
                    RowClearerBooster,
                    ColumnClearerBooster
                };
            }
        }

        /// <summary>
        /// Reads each booster's IsActive without checking for null, so it must only be read after
        /// OnStart has filled the three references.
        /// </summary>
        public bool IsAnyExplosiveBoosterActive
        {
            get
            {
                return ExplosiveBoosters.Any((ExplosiveBoosterComponent b) => b.IsActive);
            }
        }

        public IObservable<LevelFinishedEventArgs> WhenLevelFinished => whenLevelFinished;
        /// <summary>
        /// Drives OnUpdate. All three parts must hold: the level has started, it is not paused, and
        /// no condition or FinishLevel has ended it.
        /// </summary>
        private bool GameplayTimerRunning => gameStarted && !paused && !IsLevelEnded;

        /// <summary>
        /// Found on the same GameObject in OnStart. The spawning calculator in LevelLoaded is given
        /// the global Level instead.
        /// </summary>
        private Level level = null;

        private bool paused = false;

        /// <summary>
        /// Accumulated only by OnUpdate and reset to zero on each finished stage transition. Every
        /// tracking write stores it rounded to whole seconds.
        /// </summary>
        private Time playTime = Time.Zero;

        /// <summary>
        /// Besides marking the level as started, this gates the minimize and resume handlers, so
        /// those handlers write nothing before the first stage transition has finished.
        /// </summary>
        private bool gameStarted = false;

        /// <summary>
        /// Set by Move and cleared by OnInputAvailable. It pairs each move with one OnMoveEnded
        /// notification.
        /// </summary>
        private bool notifyOnMoveEnd = false;

        private LevelEndSequence levelEndSequence = null;

        /// <summary>
        /// Collects the components first and then subscribes, because the handlers it registers
        /// read these references when they run.
        /// </summary>
        public override void OnStart()
        {
            level         = GetComponent<Level>();
            // The null-coalescing add means HammerSkill is never null after OnStart, unlike the
            // global boosters, which depend on the world providing them.
            HammerSkill   = GetComponent<Hammer>()             ?? GameObject.AddComponent<Hammer>();
            SkillChargeBooster = World.GetGlobalComponent<SkillChargeBooster>();
            BoardRearrangeBooster = World.GetGlobalComponent<BoardRearrangeBooster>();
            RowClearerBooster = World.GetGlobalComponent<RowClearerBooster>();
            ColumnClearerBooster = World.GetGlobalComponent<ColumnClearerBooster>();
            // Victory and failure both route to LevelConditionFulfilled, which tells them apart
            // only through the later FinishLevel call.
            VictoryCondition.ConditionFulfilled += LevelConditionFulfilled;
            FailCondition.ConditionFulfilled    += LevelConditionFulfilled;
            // LevelLoaded creates MoveCounterCondition and the spawning setup, so this
            // subscription must be in place before the level finishes loading.
            level.OnLevelLoaded                 += LevelLoaded;

            // Each line looks up the global EventManager again. OnStop removes these same handlers
            // one by one.
            World.GetGlobalComponent<EventManager>().OnMovesPurchased      += OnMovesPurchased;
            World.GetGlobalComponent<EventManager>().OnBoosterUsed            += OnBoosterUsed;
            World.GetGlobalComponent<EventManager>().OnStageTransitionStarted += OnStageTransitionStarted;
            World.GetGlobalComponent<EventManager>().OnStageTransitionFinished += OnStageTransitionFinished;
            World.GetGlobalComponent<InputHandler>().OnInputAvailable          += OnInputAvailable;
            // These are application-wide events. Without the removal in OnStop, the application
            // would keep this component alive and its handlers firing.
            GameApplication.Instance.AppMinimized += Instance_AppMinimized;
            GameApplication.Instance.AppResumed += Instance_AppResumed;
           
            // Only these four booster types have entries. All of them start at zero for the whole
            // lifetime of this component.
            boostersCount = new Dictionary<BoosterType, int>
            {
                { BoosterType.BoosterHammer, 0 },
                { BoosterType.BoosterRearrange, 0 },
                { BoosterType.BoosterRowClearer, 0 },
                { BoosterType.BoosterColumnClearer, 0 }
            };
        }

        /// <summary>
        /// On resume the saved record is kept but its result goes back to INTERRUPT, undoing the
        /// CLOSE_APP set when the app was minimized.
        /// </summary>
        private void Instance_AppResumed()
        {
            // Before the level has started, or after it has finished, there is either no record or
            // one that FinishLevel already removed, so nothing is written.
            if (gameStarted && !levelFinished)
            {
                // Only result and isValid change here, so every other field keeps the values
                // written when the app was minimized. Changes made through Value are saved when
                // the using block disposes the accessor.
                using (LocalStorageAccessor<LevelFinishedArgs> args = new LocalStorageAccessor<LevelFinishedArgs>(
                "LevelTrackingData", null))
                {
                    args.Value.result = GameTrackingComponent.Result.INTERRUPT;
                    // isValid is the flag LevelConditionFulfilled checks before it writes
                    // end-of-level progress into the record.
                    args.Value.isValid = true;
                }
            }
        }

        /// <summary>
        /// Takes a full snapshot of the level into the stored tracking record with result
        /// CLOSE_APP, so the record describes the session even if the app is never resumed.
        /// </summary>
        private void Instance_AppMinimized()
        {
            // The same guard as on resume. A level that has finished leaves nothing to snapshot.
            if(gameStarted && !levelFinished)
            {
                // Each tuple pairs one objective's progress count with its status, in the order
                // the helper returns them.
                List<(int progress, GameTrackingComponent.ObjectiveStatus objectiveStatus)> objProgressAndState = 
                    TrackingHelperFunctions.GetObjectiveProgressAndState();

                // Only the first three objectives are tracked; missing ones are written as 0
                // progress and status 0. With two objectives, objective_progress_3 becomes 0.
                int numOfObjectives = objProgressAndState.Count();

                // These are the pre-level boosters that went into this level. At most four of them
                // are recorded.
                List<GameTrackingComponent.ItemName> boosterList = TrackingHelperFunctions.GetGeneratedBoosters();
                using (LocalStorageAccessor<LevelFinishedArgs> args = new LocalStorageAccessor<LevelFinishedArgs>(
                "LevelTrackingData"))
                {
                    args.Value.character = TrackingHelperFunctions.GetCurrentCharacter();
                    // extra_moves_count and moves_left come from MoveCounterCondition, so
                    // minimizing before the level has loaded cannot fill these fields.
                    args.Value.extra_moves_count         = MoveCounterCondition.MovePurchaseCounter;
                    args.Value.hammer_use_count          = boostersCount[BoosterType.BoosterHammer];
                    args.Value.rearrange_use_count       = boostersCount[BoosterType.BoosterRearrange];
                    args.Value.rowclearer_use_count      = boostersCount[BoosterType.BoosterRowClearer];
                    args.Value.columnclearer_use_count   = boostersCount[BoosterType.BoosterColumnClearer];
                    args.Value.level_id = level.Data.TrackingID;
                    args.Value.level_version             = level.Data.LevelVersion;
                    args.Value.moves_left                = MoveCounterCondition.GetRemaining();
                    // moves_start is the level's configured limit, not the remaining count. For
                    // example, a 30-move level with 12 moves played stores moves_start 30 and
                    // moves_left according to the counter.
                    args.Value.moves_start               = level.Moves;
                    args.Value.objective_progress_1      = numOfObjectives >= 1 ? objProgressAndState[0].progress : 0;
                    args.Value.objective_progress_2      = numOfObjectives >= 2 ? objProgressAndState[1].progress : 0;
                    args.Value.objective_progress_3      = numOfObjectives >= 3 ? objProgressAndState[2].progress : 0;
                    args.Value.objective_status_1        = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 1 ? (int)objProgressAndState[0].objectiveStatus : 0);
                    args.Value.objective_status_2        = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 2 ? (int)objProgressAndState[1].objectiveStatus : 0);
                    args.Value.objective_status_3        = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 3 ? (int)objProgressAndState[2].objectiveStatus : 0);
                    // The ternary is cast through int, so a missing slot stores ItemName with the
                    // numeric value 0. With two boosters, booster03 is 0 and booster04 is the enum
                    // default.
                    args.Value.pre_level_booster01       = (GameTrackingComponent.ItemName)(boosterList.Count       >= 1 ? (int)boosterList[0] : 0);
                    args.Value.pre_level_booster02       = (GameTrackingComponent.ItemName)(boosterList.Count       >= 2 ? (int)boosterList[1] : 0);
                    args.Value.pre_level_booster03       = (GameTrackingComponent.ItemName)(boosterList.Count       >= 3 ? (int)boosterList[2] : 0);
                    // ElementAtOrDefault yields the enum default when fewer than four boosters
                    // exist, matching the 0 fallback used for the first three slots.
                    args.Value.pre_level_booster04       = boosterList.ElementAtOrDefault(3);
                    args.Value.progress_index            = TrackingHelperFunctions.GetPlayerProgress();
                    args.Value.result                    = GameTrackingComponent.Result.CLOSE_APP;
                    // Seconds are rounded to a whole number, e.g. 12.6 s of play is stored as 13.
                    args.Value.time_spent                = GameMath.RoundInt(playTime.Seconds);
                    args.Value.isValid                   = true;
                }
            }
        }

        /// <summary>
        /// Input is unhooked for the duration of the transition, so input that becomes available
        /// mid-transition cannot raise a pending OnMoveEnded.
        /// </summary>
        private void OnStageTransitionStarted(Stage obj)
        {
            World.GetGlobalComponent<InputHandler>().OnInputAvailable          -= OnInputAvailable;
        }

        private void OnStageTransitionFinished(Stage obj)
        {
            // Removing before adding keeps exactly one OnInputAvailable subscription, so repeated
            // stage transitions never make OnMoveEnded fire twice for one move.
            World.GetGlobalComponent<InputHandler>().OnInputAvailable          -= OnInputAvailable;
            World.GetGlobalComponent<InputHandler>().OnInputAvailable          += OnInputAvailable;
            // Play time restarts on every finished stage transition, so time_spent counts only
            // from the latest transition.
            playTime = Time.Zero;
            // From here the timer runs and the app lifecycle handlers become active.
            // CreateLevelTrackingData below reads MoveCounterCondition, so the level must already
            // be loaded when a transition finishes.
            gameStarted = true;

            // initializing LevelTrackingData
            using (LocalStorageAccessor<LevelFinishedArgs> args = new LocalStorageAccessor<LevelFinishedArgs>(
                "LevelTrackingData"))
            {
                // The tracking record is replaced as a whole here, so values from a previous
                // attempt never leak into this one. Its result starts as INTERRUPT and stays so
                // unless a later step overwrites it.
                args.Value = CreateLevelTrackingData();
            }
        }

        /// <summary>
        /// A move only raises OnMoveEnded once input becomes available again, so listeners run
        /// after the board has settled, not when the move is made.
        /// </summary>
        private void OnInputAvailable()
        {
            // The flag is cleared before the event is invoked, so a listener that makes input
            // available again does not trigger a second OnMoveEnded for the same move.
            if (notifyOnMoveEnd)
            {
                notifyOnMoveEnd = false;
                OnMoveEnded?.Invoke();
            }
        }

        /// <summary>
        /// Unsubscribes everything hooked in OnStart except the level and condition events, and
        /// detaches the requirement callback from spawning points so they keep no reference to this
        /// level's calculator.
        /// </summary>
        public override void OnStop()
        {
            // The removals mirror the additions in OnStart. The LevelLoaded and ConditionFulfilled
            // subscriptions are the ones left out.
            World.GetGlobalComponent<InputHandler>().OnInputAvailable          -= OnInputAvailable;

            World.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= OnStageTransitionFinished;
            World.GetGlobalComponent<EventManager>().OnStageTransitionStarted  -= OnStageTransitionStarted;
            World.GetGlobalComponent<EventManager>().OnMovesPurchased          -= OnMovesPurchased;

            World.GetGlobalComponent<EventManager>().OnBoosterUsed               -= OnBoosterUsed;
            GameApplication.Instance.AppMinimized -= Instance_AppMinimized;
            GameApplication.Instance.AppResumed -= Instance_AppResumed;

            // Only active spawning points are reached here. An inactive point keeps whatever
            // requirement callback LevelLoaded gave it.
            foreach (SpawningPoint spawningPoint in World.EnumerateActiveComponents<SpawningPoint>())
            {
                spawningPoint.TileTypeRequirementCalculator = null;
            }
        }

        /// <summary>
        /// MoveCounterCondition is only created here, when the level finishes loading. Code that
        /// reads it before this point, including the tracking handlers, finds it null.
        /// </summary>
        private void LevelLoaded()
        {
            // The move counter is attached to the fail condition's object, so running out of moves
            // is what fulfils the fail condition.
            var moveCounter = FailCondition.GameObject.AddComponent<MoveCounterCondition>();
            // The counter's target is the level's move limit. For example, a level with 25 moves
            // fulfils the fail condition once 25 moves are used, according to the counter's own
            // logic.
            moveCounter.TargetAmount = level.Moves;
            // From this assignment on, the tracking and give-up paths that read
            // MoveCounterCondition can run.
            MoveCounterCondition = moveCounter;
            // Every component under the world root is tested, and only those that are
            // PaintAreaBase instances are kept. An empty result skips the paint logic entirely.
            PaintAreaBase[] paintAreas = World.Root.AllComponents
                                              .Select(c => c as PaintAreaBase)
                                              .Where(p => p != null)
                                              .ToArray();
            // PaintAreaLogic is only added when the level contains paint areas, and every area
            // gets a back reference to that one shared instance.
            if (paintAreas.Length > 0)
            {
                // The paint logic is attached to this GameObject, which is the one that hosts
                // GameLogic.
                var paintAreaLogic = GameObject.AddComponent<PaintAreaLogic>();
                paintAreaLogic.PaintAreas = paintAreas;
                foreach (PaintAreaBase paintArea in paintAreas)
                {
                    paintArea.SetLogicReference(paintAreaLogic);
                }
            }

            // One calculator serves all spawning points and only counts tile collection goals from
            // the victory condition.
            var tileTypeRequirementCalculator = new TileTypeRequirementCalculator
                                                {
                                                    Conditions =
                                                        VictoryCondition.Conditions.OfType<TileCollectionCondition>(),
                                                    TileConnectionDataTable =
                                                        World.GetGlobalComponent<TileConnectionDataTable>(),
                                                    Level  = World.GetGlobalComponent<Level>()
                                                };
            // Every active spawning point receives delegates bound to the same calculator
            // instance, so they all share its conditions and board view.
            foreach (SpawningPoint spawningPoint in World.EnumerateActiveComponents<SpawningPoint>())
            {
                spawningPoint.TileTypeRequirementCalculator =
                tileTypeRequirementCalculator.CalculateTileTypeRequirement;

                // Each spawning point chooses whether items inside containers count toward
                // required and on-board tile amounts.
                if (spawningPoint.ConsiderItemsInContainers)
                {
                    spawningPoint.TileTypeAmountRequiredToCollect =
                        tileTypeRequirementCalculator.TileTypeAmountRequiredToCollectWithContainers;
                    spawningPoint.TileTypeAmountOnBoard =
                        tileTypeRequirementCalculator.TileTypeAmountOnBoardWithContainers;
                }
                else
                {
                    spawningPoint.TileTypeAmountRequiredToCollect =
                        tileTypeRequirementCalculator.TileTypeAmountRequiredToCollect;
                    spawningPoint.TileTypeAmountOnBoard =
                        tileTypeRequirementCalculator.TileTypeAmountOnBoard;
                }
            }
            // UI_Init is raised only after MoveCounterCondition and the spawning callbacks exist,
            // so UI handlers can read them.
            World.GetGlobalComponent<EventManager>().UI_Init?.Invoke();
            // Crash reports from this point on carry the current level's name under the key
            // "Level".
            FirebaseCrashlytics.Instance.SetCustomKey("Level", level.Data.Name);
            // The one-liner tracker is optional here because of the null-conditional call.
            // TrackPowerUps, by contrast, requires it.
            World.GetGlobalComponent<OneLinerTracking>()?.OnLevelLoaded();
        }

        /// <summary>
        /// Every move bumps the counter, raises OnMoved, arms the move-end notice and writes
        /// objective progress, time and remaining moves to the stored tracking record.
        /// </summary>
        public void Move(Tile tile)
        {
            // The counter rises before OnMoved is raised, so handlers of OnMoved already see the
            // new count.
            MoveCounter++;
            World.GetGlobalComponent<EventManager>().OnMoved?.Invoke(tile);
            // The notice is armed here but only delivered on the next OnInputAvailable, which can
            // be later than the listeners of OnMoved.
            notifyOnMoveEnd = true;

            // Objective progress is read after OnMoved has run, so it includes whatever those
            // handlers changed synchronously.
            var args = TrackingHelperFunctions.GetObjectiveProgressAndState();
            int numOfObjectives = args.Count();
            using (LocalStorageAccessor<LevelFinishedArgs> gameTrackingData = new LocalStorageAccessor<LevelFinishedArgs>(
                "LevelTrackingData"))
            {
                gameTrackingData.Value.objective_progress_1 = numOfObjectives >= 1 ? args[0].progress : 0;
                gameTrackingData.Value.objective_progress_2 = numOfObjectives >= 2 ? args[1].progress : 0;
                gameTrackingData.Value.objective_progress_3 = numOfObjectives >= 3 ? args[2].progress : 0;
                gameTrackingData.Value.objective_status_1 = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 1 ? (int)args[0].objectiveStatus : 0);
                gameTrackingData.Value.objective_status_2 = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 2 ? (int)args[1].objectiveStatus : 0);
                gameTrackingData.Value.objective_status_3 = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 3 ? (int)args[2].objectiveStatus : 0);
                gameTrackingData.Value.time_spent = GameMath.RoundInt(playTime.Seconds);
                // Remaining moves are stored on every move, so an interrupted session keeps the
                // last known count.
                gameTrackingData.Value.moves_left = MoveCounterCondition.GetRemaining();
                // Marking the record valid again here lets LevelConditionFulfilled update it when
                // the outcome arrives.
                gameTrackingData.Value.isValid = true;
            }
        }

        /// <summary>
        /// Both the victory and the fail condition end up here. A new end sequence is only created
        /// when none exists or the old one was destroyed, so when both conditions fire only one
        /// sequence starts.
        /// </summary>
        private void LevelConditionFulfilled()
        {
            // A sequence that has already been destroyed counts as absent, so a new fulfilled
            // condition after that point starts a fresh end sequence.
            if (LevelEndSequence == null || LevelEndSequence.Destroyed)
            {
                // Assigning through the property raises OnLevelEnding, so listeners run before the
                // camera target and character scale below are set.
                LevelEndSequence                   = GameObject.AddComponent<LevelEndSequence>();
                // The backing field holds the same instance the property assignment just stored.
                levelEndSequence.CameraLevelEndTarget = CharacterSelector.CameraLevelEndTarget;
                levelEndSequence.CharacterLevelEndScale = CharacterSelector.CharacterLevelEndScale;
                // Progress is read at the moment the condition fires, before FinishLevel writes
                // the final result.
                var args = TrackingHelperFunctions.GetObjectiveProgressAndState();
                int numOfObjectives = args.Count();
                using (LocalStorageAccessor<LevelFinishedArgs> gameTrackingData = new LocalStorageAccessor<LevelFinishedArgs>(
                "LevelTrackingData"))
                {
                    // When no valid record exists, nothing is written and the accessor is told to
                    // discard the record rather than save it on dispose.
                    if (gameTrackingData.Value.isValid)
                    {
                        gameTrackingData.Value.objective_progress_1 = numOfObjectives >= 1 ? args[0].progress : 0;
                        gameTrackingData.Value.objective_progress_2 = numOfObjectives >= 2 ? args[1].progress : 0;
                        gameTrackingData.Value.objective_progress_3 = numOfObjectives >= 3 ? args[2].progress : 0;
                        gameTrackingData.Value.objective_status_1 = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 1 ? (int)args[0].objectiveStatus : 0);
                        gameTrackingData.Value.objective_status_2 = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 2 ? (int)args[1].objectiveStatus : 0);
                        gameTrackingData.Value.objective_status_3 = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 3 ? (int)args[2].objectiveStatus : 0);
                        // moves_left is not rewritten here. The value from the last Move stays in
                        // the record until FinishLevel sets it.
                        gameTrackingData.Value.time_spent = GameMath.RoundInt(playTime.Seconds);
                        gameTrackingData.Value.isValid = true;
                    }
                    else
                    {
                        gameTrackingData.DisposeAction = LocalStorageAction.Ignore;
                    }
                }
            }
        }

        /// <summary>
        /// Giving up only counts once; after any FinishLevel call levelFinished is set and later
        /// calls do nothing. The player receives no rewards.
        /// </summary>
        public void GiveUp()
        {
            if (!levelFinished)
            {
                // An empty list makes rewards.Any() false in FinishLevel, so no currency income
                // event is sent for a give-up.
                List<QuantifiedReward> rewards = new List<QuantifiedReward>();

                // Remaining moves come from the counter, because no outside caller supplies them
                // on a give-up.
                FinishLevel(LevelEndMode.GiveUp, rewards, MoveCounterCondition.GetRemaining());
                // OnLevelClosed is raised only after FinishLevel has already raised
                // OnLevelFinished and pushed the WhenLevelFinished value.
                World.GetGlobalComponent<EventManager>().OnLevelClosed?.Invoke();
            }
        }

        /// <summary>
        /// Play time only advances while the level has started, is not paused and has not ended.
        /// </summary>
        public override void OnUpdate()
        {
            // World.DeltaTime is added only while GameplayTimerRunning holds, so pauses and the
            // time after the outcome are not counted.
            if (GameplayTimerRunning)
            {
                playTime += World.DeltaTime;
            }
        }

        /// <summary>
        /// Marks the level finished, reports rewards and the final result to tracking, then
        /// notifies listeners. It does not check levelFinished itself, so each call reports again.
        /// </summary>
        public void FinishLevel(LevelEndMode finishedState, IReadOnlyList<QuantifiedReward> rewards,
                                int remainingSteps, BoosterReminderEventArgs boosterReminderEventArgs = null)
        {
            // Set first, so IsLevelEnded is already true and the timer stopped while the tracking
            // values below are computed.
            levelFinished = true;

            // Later passed to listeners as the Success flag of LevelFinishedEventArgs.
            var isLevelWinned = (finishedState == LevelEndMode.Success);

            if (isLevelWinned)
            {
                // Only a win sets this flag. Failure and give-up leave it at whatever value it
                // already had.
                World.GetGlobalComponent<QuestManager>().LeftLastLevelByVictory = true;
            }

            // Any mode outside the three known ones is tracked as the enum default.
            GameTrackingComponent.Result finishReason = finishedState switch
            {
                LevelEndMode.Success => GameTrackingComponent.Result.WIN,
                LevelEndMode.Failure => GameTrackingComponent.Result.LOSE,
                LevelEndMode.GiveUp => GameTrackingComponent.Result.GIVE_UP,
                _ => default
            };

            // These start at zero and only grow from currency rewards of the matching type.
            int coins = 0;
            int lives = 0;
            int actionPoints = 0;

            // Currency rewards are summed by type; boosters and infinite-lives time go to the
            // extra items list, and other reward types are not tracked. Only the first three extra
            // items are reported, e.g. five boosters report items 1 to 3.
            if (rewards.Any())
            {
                // Extra rewards keep the order of the rewards list, which decides which three of
                // them are reported.
                var extraRewards = new List<QuantifiedReward>();

                foreach (var reward in rewards)
                {
                    switch (reward.Reward)
                    {
                        // Currency types other than ActionPoint, Life and Gold fall through the
                        // inner switch and are not counted. For example, Gold 50, Gold 25 and Life
                        // 1 give coins 75, lives 1 and actionPoints 0.
                        case Currency currency:
                        {
                            switch (currency.Type)
                            {
                                case CurrencyType.ActionPoint: actionPoints += reward.Amount; break;
                                case CurrencyType.Life: lives += reward.Amount; break;
                                case CurrencyType.Gold: coins += reward.Amount; break;
                            }
                            break;
                        }
                        // Both type patterns share one block, so boosters and infinite-lives time
                        // are listed together in reward order.
                        case Booster _:
                        case LifeManager.InfiniteLivesItemTimeData _:
                        {
                            extraRewards.Add(reward);
                            break;
                        }
                    }
                }

                // The income event is sent whenever rewards is non-empty. Even if every reward has
                // an untracked type, the event still goes out with all amounts at 0.
                var currencyItemIncomeArgs = new CurrencyItemIncomeArgs
                {
                    action_points_earned = actionPoints,
                    gold_earned          = coins,
                    income_criteria      = GameTrackingComponent.IncomeCriteria.LEVEL_COMPLETE_REWARD,
                    income_source        = TrackingHelperFunctions.GetLevelCompletedIncomeSource(),
                    lives_earned         = lives,
                    progress_index       = TrackingHelperFunctions.GetPlayerProgress(),
                    item_name01 = (GameTrackingComponent.ItemName)(extraRewards.Count > 0 ? (int)TrackingHelperFunctions.GetItemName(extraRewards[0].Reward.Id) : 0),
                    item_amount01 = extraRewards.Count > 0 ? extraRewards[0].Amount : 0,
                    item_name02 = (GameTrackingComponent.ItemName)(extraRewards.Count > 1 ? (int)TrackingHelperFunctions.GetItemName(extraRewards[1].Reward.Id) : 0),
                    item_amount02 = extraRewards.Count > 1 ? extraRewards[1].Amount : 0,
                    item_name03 = (GameTrackingComponent.ItemName)(extraRewards.Count > 2 ? (int)TrackingHelperFunctions.GetItemName(extraRewards[2].Reward.Id) : 0),
                    item_amount03 =extraRewards.Count > 2 ? extraRewards[2].Amount : 0
                };
                World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(currencyItemIncomeArgs);
            }

            // Objectives are read again here, so the final record reflects the board at the time
            // FinishLevel runs.
            var objProgressAndState = TrackingHelperFunctions.GetObjectiveProgressAndState();
            int numOfObjectives = objProgressAndState.Count();

            var boosterList = TrackingHelperFunctions.GetGeneratedBoosters();
            // This is null when no win streak event is running. The fields below then fall back to
            // level 0 and NO_EVENT.
            var runningWinStreakEvent = World.GetGlobalComponent<SEMComponent>().RunningRewarding<AdvantageRewarding>();

            using (LocalStorageAccessor<LevelFinishedArgs> args = new LocalStorageAccessor<LevelFinishedArgs>(
                "LevelTrackingData"))
            {
                // RemoveAndSave deletes the stored record on dispose, so a finished level leaves
                // no record behind to be reported again as interrupted.
                args.DisposeAction                   = LocalStorageAction.RemoveAndSave;
                args.Value.character                 = TrackingHelperFunctions.GetCurrentCharacter();
                args.Value.progress_index            = TrackingHelperFunctions.GetPlayerProgress();
                args.Value.hammer_use_count          = boostersCount[BoosterType.BoosterHammer];
                args.Value.rearrange_use_count       = boostersCount[BoosterType.BoosterRearrange];
                args.Value.rowclearer_use_count      = boostersCount[BoosterType.BoosterRowClearer];
                args.Value.columnclearer_use_count   = boostersCount[BoosterType.BoosterColumnClearer];
                // moves_left comes from the caller's remainingSteps, not from
                // MoveCounterCondition, so callers decide what counts as remaining.
                args.Value.moves_left                = remainingSteps;
                args.Value.result                    = finishReason;
                args.Value.objective_progress_1      = numOfObjectives >= 1 ? objProgressAndState[0].progress : 0;
                args.Value.objective_progress_2      = numOfObjectives >= 2 ? objProgressAndState[1].progress : 0;
                args.Value.objective_progress_3      = numOfObjectives >= 3 ? objProgressAndState[2].progress : 0;
                args.Value.objective_status_1        = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 1 ? (int)objProgressAndState[0].objectiveStatus : 0);
                args.Value.objective_status_2        = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 2 ? (int)objProgressAndState[1].objectiveStatus : 0);
                args.Value.objective_status_3        = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 3 ? (int)objProgressAndState[2].objectiveStatus : 0);
                args.Value.time_spent                = GameMath.RoundInt(playTime.Seconds);
                // Purchased moves are read from the counter at finish time, which includes any
                // purchases made during the level.
                args.Value.extra_moves_count         = MoveCounterCondition.MovePurchaseCounter;
                args.Value.level_id = level.Data.TrackingID;
                // Each one-liner value falls back to 0 when the tracker is missing.
                args.Value.skill_use_count           = World.GetGlobalComponent<OneLinerTracking>()?.SkillUsedCount ?? 0;
                args.Value.skill_charge_count        = World.GetGlobalComponent<OneLinerTracking>()?.SkillChargedCount ?? 0;
                args.Value.moves_with_skill_charged  = World.GetGlobalComponent<OneLinerTracking>()?.MovesWithSkillCharged ?? 0;
                args.Value.pre_level_booster01       = (GameTrackingComponent.ItemName)(boosterList.Count      >= 1 ? (int)boosterList[0] : 0);
                args.Value.pre_level_booster02       = (GameTrackingComponent.ItemName)(boosterList.Count      >= 2 ? (int)boosterList[1] : 0);
                args.Value.pre_level_booster03       = (GameTrackingComponent.ItemName)(boosterList.Count      >= 3 ? (int)boosterList[2] : 0);
                args.Value.pre_level_booster04       = boosterList.ElementAtOrDefault(3);
                args.Value.post_progress_level       = TrackingHelperFunctions.GetPostProgressIndex();
                args.Value.isValid                   = true;
                args.Value.level_version             = level.Data.LevelVersion;
                args.Value.token_collected_amount    = World.GetGlobalComponent<OneLinerTracking>()?.TokenCollected ?? 0;
                args.Value.token_spawn_amount        = World.GetGlobalComponent<OneLinerTracking>()?.TokenSpawned ?? 0;
                // win_streak_level records the running event's progress, or 0 when no event runs.
                args.Value.win_streak_level          = runningWinStreakEvent?.Progress ?? 0;
                args.Value.win_streak_event_type     = runningWinStreakEvent == null ? GameTrackingComponent.WinStreakEventType.NO_EVENT : runningWinStreakEvent.SocialEvent.GetTrackingWinStreakEventType();
                // The record is reported inside the using block, before disposal removes it from
                // storage.
                World.GetGlobalComponent<GameTrackingComponent>().OnLevelFinished(args.Value);
            }
            // Power-up tracking is sent after the level result, using counters kept by
            // OneLinerTracking.
            TrackPowerUps();

            // CurrentLevel comes from the LevelManager, so the event describes whichever level the
            // manager considers current.
            var levelFinishedArgs = new LevelFinishedEventArgs
            {
                LevelInfo = World.GetGlobalComponent<LevelManager>().CurrentLevel,
                Success   = isLevelWinned,
                Rewards   = rewards,
                RemainingSteps = remainingSteps,
                BoosterReminderEventArgs = boosterReminderEventArgs
            };
            // The event manager hears about the result before subscribers to WhenLevelFinished.
            World.GetGlobalComponent<EventManager>().OnLevelFinished?.Invoke(this, levelFinishedArgs);
            // A subscriber added after this call does not receive this value through the Subject.
            whenLevelFinished.OnNext(levelFinishedArgs);
        }

        /// <summary>
        /// Every key below must exist in the tracker's dictionaries, and the tracker must be
        /// present, or building the event throws.
        /// </summary>
        private void TrackPowerUps()
        {
            // No null check follows, so the tracker must exist when a level finishes.
            OneLinerTracking tracker = World.GetGlobalComponent<OneLinerTracking>();
            // Generated counts come from tileSpawned and triggered counts from tileTriggered. The
            // combo fields are read only from tileTriggered.
            PowerUpEventArgs powerUpTracking = new PowerUpEventArgs
                                                   {
                                                       vertical_rocket_generated   = tracker.tileSpawned["PowerupRocketVertical"],
                                                       horizontal_rocket_generated = tracker.tileSpawned["PowerupRocketHorizontal"],
                                                       bomb_generated              = tracker.tileSpawned["PowerupBomb"],
                                                       discoball_generated         = tracker.tileSpawned["PowerupDiscoBall"],

                                                       vertical_rocket_triggered   = tracker.tileTriggered["PowerupRocketVertical"],
                                                       horizontal_rocket_triggered = tracker.tileTriggered["PowerupRocketHorizontal"],
                                                       bomb_triggered              = tracker.tileTriggered["PowerupBomb"],
                                                       discoball_triggered         = tracker.tileTriggered["PowerupDiscoBall"],

                                                       rocket_rocket_combo_triggered   = tracker.tileTriggered["PowerupCrossRocket"],
                                                       rocket_bomb_combo_triggered     = tracker.tileTriggered["PowerupMultiRocket"],
                                                       rocket_discoball_combo_triggered = tracker.tileTriggered["PowerupRecolorRocket"],
                                                       bomb_bomb_combo_triggered       = tracker.tileTriggered["PowerupMegaBomb"],
                                                       bomb_discoball_combo_triggered  = tracker.tileTriggered["PowerupRecolorBomb"],
                                                       discoball_discoball_combo_triggered = tracker.tileTriggered["PowerupBoardClear"],
                                                       level_id = level.Data.TrackingID,
                                                       level_version = level.Data.LevelVersion,
                                                       progress_index = TrackingHelperFunctions.GetPlayerProgress()
                                                   };
            // The power-up event carries the same level id, version and progress index as the
            // level result sent just before it.
            GameApplication.Instance.World.GetGlobalComponent<GameTrackingComponent>().PowerUpEvent(powerUpTracking);
        }

        /// <summary>
        /// Booster use counts start at zero here, and the result starts as INTERRUPT so an
        /// unfinished session is reported that way unless it is later overwritten.
        /// </summary>
        private LevelFinishedArgs CreateLevelTrackingData()
        {
            // Boosters and objectives are read when the stage transition finishes, so the initial
            // record shows progress at that point, typically the start state.
            var boosterList = TrackingHelperFunctions.GetGeneratedBoosters();
            var objProgressAndState = TrackingHelperFunctions.GetObjectiveProgressAndState();
            int numOfObjectives = objProgressAndState.Count();
            var runningWinStreakEvent = World.GetGlobalComponent<SEMComponent>().RunningRewarding<AdvantageRewarding>();

            // Only hammer_use_count is set explicitly to 0. The other three booster counts keep
            // the LevelFinishedArgs defaults until a booster use or purchase rewrites them.
            LevelFinishedArgs args = new LevelFinishedArgs()
            {
                character              = TrackingHelperFunctions.GetCurrentCharacter(),
                extra_moves_count      = MoveCounterCondition.MovePurchaseCounter,
                hammer_use_count       = 0, 
                level_id = level.Data.TrackingID,
                level_version          = level.Data.LevelVersion,
                moves_left             = MoveCounterCondition.GetRemaining(),
                moves_start            = level.Moves,
                objective_progress_1   = numOfObjectives >= 1 ? objProgressAndState[0].progress : 0,
                objective_progress_2   = numOfObjectives >= 2 ? objProgressAndState[1].progress : 0,
                objective_progress_3   = numOfObjectives >= 3 ? objProgressAndState[2].progress : 0,
                objective_status_1     = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 1 ? (int)objProgressAndState[0].objectiveStatus : 0),
                objective_status_2     = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 2 ? (int)objProgressAndState[1].objectiveStatus : 0),
                objective_status_3     = (GameTrackingComponent.ObjectiveStatus)(numOfObjectives >= 3 ? (int)objProgressAndState[2].objectiveStatus : 0),
                pre_level_booster01    = (GameTrackingComponent.ItemName)(boosterList.Count       >= 1 ? (int)boosterList[0] : 0),
                pre_level_booster02    = (GameTrackingComponent.ItemName)(boosterList.Count       >= 2 ? (int)boosterList[1] : 0),
                pre_level_booster03    = (GameTrackingComponent.ItemName)(boosterList.Count       >= 3 ? (int)boosterList[2] : 0),
                pre_level_booster04    = boosterList.ElementAtOrDefault(3),
                progress_index         = TrackingHelperFunctions.GetPlayerProgress(),
                result                 = GameTrackingComponent.Result.INTERRUPT,
                time_spent             = GameMath.RoundInt(playTime.Seconds),
                win_streak_level       = runningWinStreakEvent?.Progress ?? 0,
                win_streak_event_type = runningWinStreakEvent == null ? GameTrackingComponent.WinStreakEventType.NO_EVENT : runningWinStreakEvent.SocialEvent.GetTrackingWinStreakEventType(),
                isValid                = true 
                };
            // The caller assigns this record as a whole to storage, replacing any earlier one.
            return args;
        }

        /// <summary>
        /// Booster types other than the four set up in OnStart are not in the dictionary, so
        /// incrementing one throws.
        /// </summary>
        private void OnBoosterUsed(BoosterType boosterType)
        {
            // The count is raised before the record is opened, so the write below already includes
            // this use.
            boostersCount[boosterType] ++;

            // All four counts are rewritten every time, keeping the record in step with the
            // dictionary even if an earlier write was missed.
            using (LocalStorageAccessor<LevelFinishedArgs> args = new LocalStorageAccessor<LevelFinishedArgs>(
                "LevelTrackingData"))
            {
                args.Value.time_spent              = GameMath.RoundInt(playTime.Seconds);
                args.Value.hammer_use_count        = boostersCount[BoosterType.BoosterHammer];
                args.Value.rearrange_use_count     = boostersCount[BoosterType.BoosterRearrange];
                args.Value.rowclearer_use_count    = boostersCount[BoosterType.BoosterRowClearer];
                args.Value.columnclearer_use_count = boostersCount[BoosterType.BoosterColumnClearer];
                args.Value.isValid                 = true;
            }
        }

        /// <summary>
        /// Counts a goal objective as moving when any live tile whose tag matches an active goal
        /// area moves faster than 0.1 units.
        /// </summary>
        public bool IsGoalAreaObjectiveMoving()
        {
            // The goal areas are collected once, so the tag check below does not enumerate the
            // world again for each tile.
            List<GoalArea> goalAreas = World.EnumerateActiveComponents<GoalArea>().ToList();
            // A tile is selected by tag alone, when any active goal area has it as its TargetTag.
            // Its position is not checked.
            List<Tile> tilesOnGoalArea = level.AvailableTiles.Where(tile => goalAreas.Any((goalArea) => goalArea.TargetTag == tile.Tag)).ToList();
            // The checks run in order, so null tiles and disposed objects are skipped before
            // RigidBody is touched. For example, a velocity of (0.06, 0.08) has length 0.1, which
            // is not above 0.1, so that tile does not count as moving.
            bool isObjectiveMoving = tilesOnGoalArea.Any(goalItem =>
                                                            goalItem != null &&
                                                            goalItem.GameObject?.IsDisposed() == false &&
                                                            goalItem.RigidBody.LinearVelocity.Length > 0.1f);

            // An empty tile list gives false, because Any over no items is false.
            return isObjectiveMoving;
        }

        /// <summary>
        /// After updating the tracking record, all player save data is written straight away, so
        /// the purchase persists even if the app is closed next.
        /// </summary>
        private void OnMovesPurchased()
        {
            // extra_moves_count is not written here. FinishLevel and the minimize snapshot read it
            // from the counter instead.
            using (LocalStorageAccessor<LevelFinishedArgs> gameTrackingData = new LocalStorageAccessor<LevelFinishedArgs>(
               "LevelTrackingData"))
            {
                gameTrackingData.Value.time_spent = GameMath.RoundInt(playTime.Seconds);
                gameTrackingData.Value.hammer_use_count = boostersCount[BoosterType.BoosterHammer];
                gameTrackingData.Value.rearrange_use_count = boostersCount[BoosterType.BoosterRearrange];
                gameTrackingData.Value.rowclearer_use_count = boostersCount[BoosterType.BoosterRowClearer];
                gameTrackingData.Value.columnclearer_use_count = boostersCount[BoosterType.BoosterColumnClearer];
                gameTrackingData.Value.isValid = true;
            }
            // The serialize call goes through GameApplication.Instance.World, which covers all
            // player save data, not only the tracking record.
            GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
        }
    }
}
