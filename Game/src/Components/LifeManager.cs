/*
 * Manages life currencies per type: regenerates them over time, charges them for failed or
 * abandoned levels, and grants timed infinite lives as rewards. The balances live in Economy,
 * while this component's save data keeps, per type, a pending failure count, an infinite-life
 * window and the last generation time. Starting a level increments the pending count and saves it;
 * finishing the level decrements it. A count left over by an interrupted level survives in save
 * data and is charged by AccountForLivesLost once SEMComponent posts its start. OnUpdate
 * regenerates lives for each saved type, but only after a main level line exists.
 */
namespace Game.Components
{
    using Game.DataTables;
    using Game.Levels;
    using Game.Rewards;
    using Game.SaveData;
    using Game.Scripts;
    using Game.Scripts.Events;
    using Game.SideProgress;
    using Game.SocialEvents;
    using Game.Tracking;
    using Game.Tutorials;
    using Ixtarex.Engine;
    using Ixtarex.Engine.TableLoader;
    using Game.Tracking.DataClasses;
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using Ixtarex.Engine.UI.Diagnostics;
    using Game.Utils;

    public class LifeManager : PermanentComponent<LifeManagerSaveData>, IRewardManager
    {
        /// <summary>
        /// Holds the SEMComponent subscription so that OnStop can dispose it.
        /// </summary>
        private IDisposable disposables;
        /// <summary>
        /// When set, CanPlay returns true whatever the balance is. Because it is static, it applies
        /// to every instance.
        /// </summary>
        [Debug("Debug")]
        public static bool CanAlwaysPlay { get; set; }
        public IObservable<CurrencyType> LifeAmountChanged => this.Economy.CurrencyAmountChanged;

        /// <summary>
        /// Each of these properties looks up its global component on every access; none of them is
        /// cached.
        /// </summary>
        EventManager EventManager => World.GetGlobalComponent<EventManager>();
        PlayerSave PlayerSave => World.GetGlobalComponent<PlayerSave>();
        SideProgressManager SideProgressManager => World.GetGlobalComponent<SideProgressManager>();
        PlayerSaveStorage PlayerSaveStorage => World.GetGlobalComponent<PlayerSaveStorage>();
        Level Level => World.GetGlobalComponent<Level>();
        TutorialManager TutorialManager => World.GetGlobalComponent<TutorialManager>();
        GameTrackingComponent GameTrackingComponent => World.GetGlobalComponent<GameTrackingComponent>();
        TimeManager TimeManager => World.GetGlobalComponent<TimeManager>();
        Economy Economy => World.GetGlobalComponent<Economy>();
        LevelManager LevelManager => World.GetGlobalComponent<LevelManager>();
        EconomyDataTable EconomyDataTable => World.GetGlobalComponent<EconomyDataTable>();

        public override void OnStart()
        {
            base.OnStart();

            this.EventManager.OnLevelStarted += OnLevelStarted;
            this.EventManager.OnLevelFinished += OnLevelFinish;
            disposables = new CompositeDisposable()
            {
                this.World.GetGlobalComponent<SEMComponent>().OnPostStarted
                    .Subscribe(_ => AccountForLivesLost())
            };
        }

        /// <summary>
        /// For each life type, charges the pending failure count, logged as the level end screen,
        /// and then clears that count. The count is cleared even when LoseLife skips the charge
        /// because infinite lives are active. Any window that is not active, whether expired or in
        /// the future, is reset to MinValue.
        /// </summary>
        void AccountForLivesLost()
        {
            var keysChanged = new System.Collections.Generic.List<CurrencyType>();
            var EventEndTimeChanged = false;
            foreach(var pair in SaveData.Lives)
            {
                var currencyType = pair.Key;
                var data = pair.Value;
                if (data.LoseLifeAtFailureQueue > 0)
                {
                    LoseLife(currencyType, data.LoseLifeAtFailureQueue, 
                        (trackingArgs) => {
                            trackingArgs.purchase_location = GameTrackingComponent.Screen.LEVEL_END_SCREEN;
                        });
                    data.LoseLifeAtFailureQueue = 0;

                    keysChanged.Add(currencyType);
                }

                if (!HasInfiniteLives(currencyType))
                {
                    // Notes whether any window held a real value, so that a save is made even when
                    // no life was charged.
                    if (!EventEndTimeChanged && 
                        (data.InfiniteLivesBeginTime != DateTimeOffset.MinValue || data.InfiniteLivesEndTime != DateTimeOffset.MinValue))
                    {
                        EventEndTimeChanged = true;
                    }
                    data.InfiniteLivesBeginTime = DateTimeOffset.MinValue;
                    data.InfiniteLivesEndTime = DateTimeOffset.MinValue;
                }
            }

            // The else-if means that when both Life and SideProgressEventLife were charged, only
            // the player's consecutive counter is updated.
            if (keysChanged.Any(l => l == CurrencyType.Life))
            {
                this.PlayerSave.UpdateConsecutives(success: false);
            }
            else if (keysChanged.Any(l => l == CurrencyType.SideProgressEventLife))
            {
                SideProgressManager.UpdateConsecutives(success: false);
            }

            if (EventEndTimeChanged || keysChanged.Any())
            {
                // Serialization is posted to the world context rather than run inline, and only
                // when something changed.
                GameApplication.Instance.World.Context.Post(() => this.PlayerSaveStorage.SerializeAll());
            }
        }

        public override void OnStop()
        {
            //unsubscribe
            this.EventManager.OnLevelStarted -= OnLevelStarted;
            this.EventManager.OnLevelFinished -= OnLevelFinish;
            disposables?.Dispose();
            base.OnStop();
        }

        /// <summary>
        /// The pending count grows only once the hard tutorial has ended, or when there is no
        /// TutorialManager. A missing Level falls back to type 0. Saving right away means a level
        /// that never reaches OnLevelFinish is charged on the next start.
        /// </summary>
        void OnLevelStarted()
        {
            if (TutorialManager?.IsHardTutorialEnded() ?? true)
            {
                var lifeType = Level?.Data.LifeType ?? 0;
                SaveData.GetOrAddLifeSaveData(lifeType).LoseLifeAtFailureQueue++;
                PlayerSaveStorage.SerializeAll();
            }
        }

        public void OnLevelFinish(object sender, LevelFinishedEventArgs args)
        {
            var lifeType = Level?.Data.LifeType ?? 0;
            if (TutorialManager?.IsHardTutorialEnded() ?? true)
            {
                // Mirrors the increment in OnLevelStarted under the same condition, and also runs
                // on success, so a finished level leaves nothing pending.
                SaveData.GetOrAddLifeSaveData(lifeType).LoseLifeAtFailureQueue--;
            }

            if (!args.Success)
            {
                this.LoseLife(lifeType, 1, trackingArgs =>
                {
                    // Remaining steps mean the player quit early; no steps left means the level
                    // ended in failure.
                    if (args.RemainingSteps > 0)
                    {
                        trackingArgs.purchase_location = GameTrackingComponent.Screen.QUIT_LEVEL;
                    }
                    else
                    {
                        trackingArgs.purchase_location = GameTrackingComponent.Screen.LEVEL_END_SCREEN;
                    }
                });
            }

            PlayerSaveStorage.SerializeAll();
        }

        /// <summary>
        /// Both ends of the window are exclusive. When TimeManager is null, the lifted comparisons
        /// give false, and MinValue defaults also give false.
        /// </summary>
        public bool HasInfiniteLives(CurrencyType lifeType)
        {
            if (SaveData.Lives.TryGetValue(lifeType, out var saveData))
                return this.TimeManager?.GetTimeStamp() > saveData.InfiniteLivesBeginTime &&
                       this.TimeManager?.GetTimeStamp() < saveData.InfiniteLivesEndTime;
            else
                return false;
        }

        /// <summary>
        /// Returns -1 when the type has no save data, and a negative value once the window has
        /// passed. For example, an end time of 10:05 with the current time 10:00 gives 300.
        /// </summary>
        public int RemainingInfiniteLivesTimeSeconds(CurrencyType lifeType)
        {
            if (SaveData.Lives.TryGetValue(lifeType, out var saveData))
                return (int)(saveData.InfiniteLivesEndTime - TimeManager.GetTimeStamp()).TotalSeconds;

            return -1;
        }

        void AddInfiniteLives(InfiniteLivesItemTimeData infiniteLivesItem)
        {
            // An active window is extended from its current end, so adding 30 minutes with 10 left
            // gives 40. Otherwise a new window starts now.
            if (HasInfiniteLives(infiniteLivesItem.Type))
            {
                var saveData = SaveData.GetOrAddLifeSaveData(infiniteLivesItem.Type);
                saveData.InfiniteLivesEndTime = saveData.InfiniteLivesEndTime.AddMinutes(infiniteLivesItem.Minutes);
            }
            else
            {
                DateTimeOffset currentTime = TimeManager.GetTimeStamp();
                var saveData = SaveData.GetOrAddLifeSaveData(infiniteLivesItem.Type);
                saveData.InfiniteLivesBeginTime = currentTime;
                saveData.InfiniteLivesEndTime = currentTime.AddMinutes(infiniteLivesItem.Minutes);
            }
        }

        public long NumberOfLives(CurrencyType currencyType)
        {
            return Economy.GetBalance(currencyType);
        }

        public int LoseLifeAtFailureQueue(CurrencyType currencyType)
        {
            var lifeSaveData = SaveData.GetOrAddLifeSaveData(currencyType);

            return lifeSaveData.LoseLifeAtFailureQueue;
        }

        public long MissingLives(CurrencyType currencyType)
        {
            long missingAmount = 0;

            // The TryGetData result is not checked; data is used whichever way it returns.
            Economy.TryGetData(currencyType, out var data);
            missingAmount = Economy.GetMissingAmount(currencyType, data.AbsoluteMaxLimit);

            return missingAmount;
        }

        public bool CanPlay(CurrencyType lifeType)
        {
            return CanAlwaysPlay || (this.NumberOfLives(lifeType) > 0 || this.HasInfiniteLives(lifeType));
        }

        public void GainLife(CurrencyType lifeType, long amount = 1, Action<CurrencyItemIncomeArgs> trackingArgsModifyCallback = null)
        {
            Economy.Gain(lifeType, amount);

            var trackingArgs = new CurrencyItemIncomeArgs();
            trackingArgs.progress_index = TrackingHelperFunctions.GetPlayerProgress();
            trackingArgs.lives_earned = (int)amount;
            trackingArgs.income_criteria = lifeType == CurrencyType.LevelChallengeLife ? GameTrackingComponent.IncomeCriteria.HEARTS_RECHARGE : trackingArgs.income_criteria;
            trackingArgs.income_source = lifeType == CurrencyType.LevelChallengeLife ? GameTrackingComponent.IncomeSource.TEN_LEVEL_CHALLENGE : trackingArgs.income_source;
            trackingArgs.item_name01 = lifeType == CurrencyType.LevelChallengeLife ? GameTrackingComponent.ItemName.LEVELCHALLENGELIFEREFILL : trackingArgs.item_name01;
            trackingArgsModifyCallback?.Invoke(trackingArgs);
            GameTrackingComponent.OnCurrencyItemIncomes(trackingArgs);
        }

        /// <summary>
        /// Lives are never charged while infinite lives are active. The caller's callback runs
        /// after the GIVE_UP and QUIT_LEVEL defaults are set, so it can override them.
        /// </summary>
        public void LoseLife(CurrencyType lifeType, long amount = 1, Action<CurrencySpentArgs> trackingArgsModifyCallback = null)
        {
            if (HasInfiniteLives(lifeType))
                return;

            var prevLifeBalance = Economy.GetBalance(lifeType);
            Economy.Spend(lifeType, amount, true, (trackingArgs) =>
            {
                trackingArgs.spend_action = GameTrackingComponent.SpendAction.GIVE_UP;
                trackingArgs.item_name = GameTrackingComponent.ItemName.GIVE_UP;
                trackingArgs.purchase_location = GameTrackingComponent.Screen.QUIT_LEVEL;
                trackingArgsModifyCallback?.Invoke(trackingArgs);
            });
            var currentLifeBalance = Economy.GetBalance(lifeType);
            Economy.TryGetData(lifeType, out var lifeData);
            // When the balance drops from the maximum, the regeneration clock starts now (a later
            // stored time is kept). Otherwise time spent at the cap would instantly refill the
            // life.
            if (prevLifeBalance != currentLifeBalance && prevLifeBalance == lifeData.AbsoluteMaxLimit)
            {
                var currentTime = TimeManager.GetTimeStamp();
                var liveGenerationData = SaveData.GetOrAddLifeSaveData(lifeType);
                var prevLifeGenerationTime = liveGenerationData.PrevLifeGenerationTime;
                liveGenerationData.PrevLifeGenerationTime = (prevLifeGenerationTime < currentTime) ? currentTime : prevLifeGenerationTime;
            }

            if (currentLifeBalance == 0)
            {
                GameTrackingComponent.OnInventoryStatusChanged(GameTrackingComponent.InventoryTrigger.OUT_OF_LIVES);
            }
        }

        public long RefillLives(CurrencyType lifeType, Action<CurrencyItemIncomeArgs> trackingArgsModifyCallback = null)
        {
            // Adds exactly the shortfall up to AbsoluteMaxLimit and returns it, so the caller
            // knows how many lives were given.
            long missingLives = MissingLives(lifeType);
            GainLife(lifeType, missingLives, (trackingArgs) => { trackingArgsModifyCallback?.Invoke(trackingArgs); });
            return missingLives;
        }

        /// <summary>
        /// Below the cap, the result is GenerationTime minus the time elapsed since
        /// PrevLifeGenerationTime; for example, 1800 s with 600 s elapsed gives 1200 s. At the cap,
        /// or when Economy or TimeManager is missing, it returns the full GenerationTime if the
        /// data was read, otherwise zero.
        /// </summary>
        public TimeSpan GetRemainingTimeUntilLifeGeneration(CurrencyType lifeType)
        {
            CurrencyData lifeData = null;

            if (Economy != null && TimeManager != null && Economy.TryGetData(lifeType, out lifeData) && Economy.GetBalance(lifeType) < lifeData.AbsoluteMaxLimit)
            {
                var lifeGenerationData = SaveData.GetOrAddLifeSaveData(lifeType);
                var timeSinceLastLifeGenerationTime = TimeManager.GetTimeStamp() - lifeGenerationData.PrevLifeGenerationTime;

                return TimeSpan.FromSeconds(lifeData.GenerationTime - timeSinceLastLifeGenerationTime.TotalSeconds);
            }

            return (lifeData != null) ? TimeSpan.FromSeconds(lifeData.GenerationTime) : TimeSpan.Zero;
        }

        public override void OnUpdate()
        {
            bool hasMainTrack = this.LevelManager.LevelLines.ContainsKey(LevelType.Main);

            if (hasMainTrack)
            {
                foreach (var life in this.SaveData.Lives.Keys)
                {
                    this.UpdateLife(life);
                }
            }
        }

        void UpdateLife(CurrencyType lifeType)
        {
            if (Economy.TryGetData(lifeType, out var lifeData))
            {
                // Any surplus above the limit is removed first, through LoseLife, which skips it
                // while infinite lives are active.
                if (Economy.HasSurplusAmount(lifeType, out long surplusAmount))
                {
                    LoseLife(lifeType, surplusAmount);
                }

                // A GenerationTime of 0 disables regeneration and also prevents a division by zero
                // in CalculateLifeGainAmount.
                if (lifeData.GenerationTime == 0) return;

                var currentLifeBalance = Economy.GetBalance(lifeType);
                if (currentLifeBalance < lifeData.AbsoluteMaxLimit)
                {
                    var lifeGainAmount = CalculateLifeGainAmount(lifeType, lifeData);
                    // This runs even when the gain is 0, which adds no time, so the clock keeps
                    // running until a whole interval has passed.
                    UpdateLifeGenerationTime(lifeType, lifeData, lifeGainAmount);
                    if (lifeGainAmount > 0)
                        GainLife(lifeType, lifeGainAmount, (trackingArgs) => {
                            trackingArgs.income_criteria = GameTrackingComponent.IncomeCriteria.HEARTS_RECHARGE;
                            trackingArgs.income_source = GameTrackingComponent.IncomeSource.HEART_RECHARGE;
                            trackingArgs.lives_earned = (int) lifeGainAmount;
                            trackingArgs.progress_index = TrackingHelperFunctions.GetPlayerProgress();
                        });
                }
            }
        }

        /// <summary>
        /// Counts how many whole intervals have elapsed, capped by the room left below the maximum
        /// and never below 0. For example, with GenerationTime 1800, 4000 s elapsed and a balance
        /// of 4 out of 5: floor(2.22) = 2, the room is 1, so the result is 1.
        /// </summary>
        long CalculateLifeGainAmount(CurrencyType lifeType, CurrencyData lifeData)
        {
            var lifeGenerationData = SaveData.GetOrAddLifeSaveData(lifeType);
            var timeSinceLastLifeGenerationTime = TimeManager.GetTimeStamp() - lifeGenerationData.PrevLifeGenerationTime;

            var count = GameMath.FloorInt((float)timeSinceLastLifeGenerationTime.TotalSeconds / lifeData.GenerationTime);
            var limitDifference = lifeData.AbsoluteMaxLimit - Economy.GetBalance(lifeType);
            var allowedCount = System.Math.Max(0, System.Math.Min(count, limitDifference));

            return allowedCount;
        }

        void UpdateLifeGenerationTime(CurrencyType lifeType, CurrencyData lifeData, long gain)
        {
            var liveGenerationData = SaveData.GetOrAddLifeSaveData(lifeType);
            // The clock advances by exactly gain intervals instead of being set to now, so
            // leftover time carries over. For example, a gain of 2 at 1800 s after 4000 s elapsed
            // moves the clock 3600 s, leaving 400 s toward the next life.
            liveGenerationData.PrevLifeGenerationTime += TimeSpan.FromSeconds(lifeData.GenerationTime * gain);
        }

        public IReward Parse(string rewardName)
        {
            // Looks up the InfiniteLifeValues table by Id and returns null when no row matches.
            var items = GameApplication.Instance.World.GetGlobalComponent<EconomyDataTable>().GetTable<GenericListTable<InfiniteLivesItemTimeData>>("InfiniteLifeValues").Table;
            var rewardItem = items.FirstOrDefault(item => item.Id == rewardName);
            return rewardItem;
        }

        public bool Add(IReward reward, int amount = 1)
        {
            if(reward is InfiniteLivesItemTimeData infiniteLifeItemTime)
            {
                // Builds a copy with Minutes multiplied by amount rather than changing the table
                // row; for example, 30 minutes times 3 gives 90.
                var nonSingletonItem = new InfiniteLivesItemTimeData
                {
                    Id = infiniteLifeItemTime.Id,
                    Minutes = infiniteLifeItemTime.Minutes * amount,
                    Type = infiniteLifeItemTime.Type
                };
                AddInfiniteLives(nonSingletonItem);
                return true;
            }
            // Any reward other than an infinite-lives item is rejected.
            return false;
        }

        /// <summary>
        /// One row of the InfiniteLifeValues table: the life type and how many minutes of infinite
        /// lives it grants.
        /// </summary>
        public class InfiniteLivesItemTimeData : IReward
        {
            public string Id { get; set; }
            public long Minutes { get; set; }
            public CurrencyType Type { get; set; }
        }
    }
}
