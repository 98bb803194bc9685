/*
 * Saves a share of the gold the player earns at the end of Main and PostProgress levels into a
 * stored balance that cannot pass a maximum. Once the balance reaches a minimum while a store
 * promotion runs, the player can claim it as gold. Whether the event is available depends on a
 * store item in the PiggyBank category, how many levels the player has completed, whether they
 * have already claimed, and a promotion end date kept in save data. OnStart subscribes handlers
 * that push the saved end date later, add level rewards, and reset the balance when the promotion
 * expires or a later-ending offer appears; OnStop removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Rewards;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Online;
using Ixtarex.CaptainPlanet;
using Game.DataTables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ixtarex.Aspects;
using Game.Scripts.Events;
using Game.Tracking;
using Game.Tracking.DataClasses;
using PiggyStatus = Game.Tracking.GameTrackingComponent.PiggyStatus;
using Game.Levels;
using Game.SaveData;
using Ixtarex.Engine;

namespace Game.Components.PiggyBank
{
    public class PiggyBankManager : PermanentComponent<PiggyBankSaveData>
    {
        private const string PiggyBankShopCategory = "PiggyBank";
        /// <summary>
        /// Taken off the remaining time so the offer looks like it ends a minute early.
        /// IsEventRunning adds it back, so claiming still works during that last minute.
        /// </summary>
        private const int safetyDelaySeconds = 60;
        [Debug("Inventory")]
        public static bool CanAlwaysBuyPiggyBank { get; set; } = false;
        [Debug("Inventory")]
        public static bool ForceEnablePiggyBank { get; set; } = false;

        [Fast]
        bool deactivated = false;
        [Fast]
        public bool IsEventEnabled => (IsEventActive && TimeLeft > TimeSpan.Zero) || ForceEnablePiggyBank;
        [Fast]
        public TimeSpan TimeLeft
        {
            get
            {
                // Forced mode reports a fixed minute, so the timer stays positive even with no
                // stored end date.
                if (ForceEnablePiggyBank)
                {
                    return TimeSpan.FromMinutes(1);
                }

                // With no stored end date, the promotion has no time left.
                if (SaveData.PromotionEndDate != null)
                {
                    var localTimeNow = timeManager.GetTimeStampLocal();
                    var timeLeft = SaveData.PromotionEndDate.Subtract(localTimeNow);
                    timeLeft -= TimeSpan.FromSeconds(safetyDelaySeconds);
                    return timeLeft;
                }

                return TimeSpan.Zero;
            }
        }
        public static bool IsPiggyItem(IapStoreItem i) => PiggyBankItem.Parse(i.ItemType) != null;
        [Fast]
        public IapStoreItem PiggyBankIapItem => iapManager.GetIapItems(PiggyBankShopCategory).Where(IsPiggyItem).FirstOrDefault();

        [Fast]
        public int CurrentProgress => (int)SaveData.AccumulatedGold;
        [Fast]
        public int MinimumTreshold => piggyBankData.MinimumPurchaseThreshold;
        [Fast]
        public int MaximumTreshold => piggyBankData.MaximumPurchaseThreshold;
        [Fast]
        public float RewardMultiplier => piggyBankData.LevelGoldRewardMultiplier;

        [Fast]
        public bool CanOpenPiggyBank => IsMileStoneCompleted(CurrentProgress) && IsEventRunning;
        [Fast]
        public bool IsPiggyBankFull => CurrentProgress >= MaximumTreshold;

        [Fast]
        public bool JustGotActivated => deactivated && IsEventEnabled;

        [Fast]
        public bool ShouldShowMileStonePopup
        {
            get { return SaveData.FirstTimeMileStoneReached; }
            set { SaveData.FirstTimeMileStoneReached = value; }
        }
        [Fast]
        public int LastEarnedReward { get; set; }
        private IPiggyBankDataProvider piggyBankData => World.GetGlobalComponent<PiggyBankDataTable>().PiggyBankData;
        private IAPManager iapManager => GameApplication.Instance.GetSystem<IAPManager>();
        private EventManager eventManager => World.GetGlobalComponent<EventManager>();
        private EasyOnlineComponent easyOnline => World.GetGlobalComponent<EasyOnlineComponent>();
        private PlayerSaveStorage playerSaveStorage => World.GetGlobalComponent<PlayerSaveStorage>();
        private TimeManager timeManager => World.GetGlobalComponent<TimeManager>();
        private PlayerSave playerSave => World.GetGlobalComponent<PlayerSave>();

        /// <summary>
        /// Requires a store item and enough completed levels. It also requires that the player has
        /// not claimed in this promotion, unless the debug flag allows buying again. ClaimReward
        /// sets IsPiggyBankPurchased and DeactivatePiggyBank clears it.
        /// </summary>
        private bool IsEventActive => PiggyBankIapItem != null
            && playerSave.LevelsCompleted >= piggyBankData.PiggyBankUnlockLevel
            && (!SaveData.IsPiggyBankPurchased || CanAlwaysBuyPiggyBank);

        private bool IsEventRunning => IsEventActive && (TimeLeft + TimeSpan.FromSeconds(safetyDelaySeconds)) > TimeSpan.Zero;

        public override void OnStart()
        {
            base.OnStart();
            // A store refresh does not check expiry right away; DeactivateOldPiggyBank puts off
            // the check until the next save load.
            iapManager.OnIapRefreshed += DeactivateOldPiggyBank;
            eventManager.OnAfterHestiaApplied += Configure;
            eventManager.OnLevelEndRewardAddedToInventory += AddRewardToPiggyBank;
            playerSaveStorage.OnServerSaveReceived += OnServerSaveReceived;
        }

        public override void OnStop()
        {
            base.OnStop();
            iapManager.OnIapRefreshed -= DeactivateOldPiggyBank;
            eventManager.OnAfterHestiaApplied -= Configure;
            eventManager.OnLevelEndRewardAddedToInventory -= AddRewardToPiggyBank;
            playerSaveStorage.OnServerSaveReceived -= OnServerSaveReceived;
        }

        /// <summary>
        /// Only ever moves the saved end date later and saves at once. Because the saved date is
        /// updated before TryDeactivatePiggyBank runs, that check does not treat this same store
        /// end time as a newer offer.
        /// </summary>
        void Configure()
        {
            var iapPiggyBankItem = PiggyBankIapItem;
            if (iapPiggyBankItem != null && !string.IsNullOrEmpty(iapPiggyBankItem.PromotionEndTime))
            {
                var endTime = DateTimeOffset.Parse(iapPiggyBankItem.PromotionEndTime);
                if (endTime > SaveData.PromotionEndDate)
                {
                    SaveData.PromotionEndDate = endTime;
                    playerSaveStorage.SerializeAll();
                }
            }

            TryDeactivatePiggyBank();
        }

        /// <summary>
        /// Gold from other level types, or other currencies, is ignored. Nothing is added while the
        /// bank is full or the event is disabled.
        /// </summary>
        public void AddRewardToPiggyBank(QuantifiedReward reward)
        {
            var levelManager = World.GetGlobalComponent<LevelManager>();
            if (levelManager.CurrentLevel?.Type == LevelType.Main
                || levelManager.CurrentLevel?.Type == LevelType.PostProgress)
            {
                if (!IsPiggyBankFull)
                {
                    if (reward.Reward is Currency currency && currency.Type == CurrencyType.Gold)
                    {
                        if (IsEventEnabled)
                        {
                            var beforeValue = CurrentProgress;
                            // Example: multiplier 0.5, a reward of 300 gold, balance 900 and
                            // maximum 1000. LastEarnedReward becomes 150 and the new balance 1050
                            // is clamped to 1000. LastEarnedReward keeps the unclamped 150.
                            LastEarnedReward = (int)(RewardMultiplier * reward.Amount);
                            var afterValue = CurrentProgress + LastEarnedReward;
                            afterValue = Math.Min(afterValue, MaximumTreshold);
                            SaveData.AccumulatedGold = afterValue;
                            // The popup flag is set only in the call where the balance first
                            // crosses the minimum. ShouldShowMileStonePopup exposes it and
                            // DeactivatePiggyBank clears it.
                            if (JustReachedMilestone(beforeValue, afterValue))
                            {
                                SaveData.FirstTimeMileStoneReached = true;
                            }
                            World.GetGlobalComponent<GameTrackingComponent>().PiggyBank(afterValue, PiggyStatus.GOLD_ADDED);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at most once per full day while the bank is full and the player is online.
        /// Each time, it records the time locally and sends it to the server as Unix seconds.
        /// MinValue means the notification has never been shown. Example: shown 23 hours ago gives
        /// Days 0, so the result is false.
        /// </summary>
        public bool ShouldShowMaximumNotification()
        {
            if (!IsPiggyBankFull)
            {
                return false;
            }

            if (easyOnline.ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                return false;
            }

            DateTimeOffset now = DateTimeOffset.Now;
            if (SaveData.MaximumReachedShownTime != DateTimeOffset.MinValue)
            {
                var days = (now - SaveData.MaximumReachedShownTime).Days;
                if (days < 1)
                {
                    return false;
                }

                SaveData.MaximumReachedShownTime = now;
                TypedNetworkMessage<long>.Send(ENetworkMessageType.SET_PIGGY_MAX_REACHED_TIME, now.ToUnixTimeSeconds());
                
                return true;
            }
            else
            {
                SaveData.MaximumReachedShownTime = now;
                TypedNetworkMessage<long>.Send(ENetworkMessageType.SET_PIGGY_MAX_REACHED_TIME, now.ToUnixTimeSeconds());
                return true;
            }
        }

        public void ResetDeactivation()
        {
            // Reports activation to tracking before clearing the flag that JustGotActivated reads.
            World.GetGlobalComponent<GameTrackingComponent>().PiggyBank(0, Tracking.GameTrackingComponent.PiggyStatus.ACTIVATED);

            deactivated = false;
        }
        private bool JustReachedMilestone(int beforeValue, int afterValue) => !IsMileStoneCompleted(beforeValue) && IsMileStoneCompleted(afterValue);
        private bool IsMileStoneCompleted(int progress) => progress >= MinimumTreshold;

        /// <summary>
        /// Grants the whole balance as gold when CanOpenPiggyBank holds. The returned list is empty
        /// if it does not, or if RewardFacade.Add fails. The balance is not cleared here; setting
        /// IsPiggyBankPurchased makes IsEventActive false, which stops further gold from being
        /// added.
        /// </summary>
        public IReadOnlyList<QuantifiedReward> ClaimReward()
        {
            var resultList = new List<QuantifiedReward>();
            if (CanOpenPiggyBank)
            {
                var reward = new QuantifiedReward(new Currency(CurrencyType.Gold), CurrentProgress);

                if (World.GetGlobalComponent<RewardFacade>().Add(reward))
                {
                    resultList.Add(reward);
                }

                SaveData.IsPiggyBankPurchased = true;
                // Marking the purchase, crediting PurchasedGold, saving and tracking all happen
                // whether or not Add succeeded.
                AddRewardToPurchasedCurrency(reward.Amount);
                playerSaveStorage.SerializeAll();
                TrackReward(reward.Amount, reward.Reward.Id);
            }

            return resultList;
        }

        private void TrackReward(int amount, string id)
        {
            var currencyEarnArgs = new CurrencyItemIncomeArgs
            {
                item_name01 = Tracking.TrackingHelperFunctions.GetItemName(id),
                item_amount01 = amount,
                progress_index = Tracking.TrackingHelperFunctions.GetPlayerProgress(),
                income_criteria = Tracking.GameTrackingComponent.IncomeCriteria.PIGGY_BANK_OPEN,
                income_source = Tracking.GameTrackingComponent.IncomeSource.PIGGY_BANK_OPEN
            };

            World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(currencyEarnArgs);
            World.GetGlobalComponent<GameTrackingComponent>().PiggyBank(amount, PiggyStatus.PURCHASE);

        }

        /// <summary>
        /// A missing or negative PurchasedGold entry is overwritten with the amount; otherwise the
        /// amount is added to it.
        /// </summary>
        private void AddRewardToPurchasedCurrency(int amount)
        {
            World.GetGlobalComponent<Economy>().SaveData.CurrencyAmount.TryGetValue(CurrencyType.PurchasedGold, out var currentAmount);
            if (currentAmount == null || currentAmount < 0)
            {
                World.GetGlobalComponent<Economy>().SaveData.CurrencyAmount[CurrencyType.PurchasedGold] = amount;
            }
            else
            {
                World.GetGlobalComponent<Economy>().SaveData.CurrencyAmount[CurrencyType.PurchasedGold] += amount;
            }
        }

        private void DeactivateOldPiggyBank(bool isRefreshed)
        {
            // Subscribes to OnSaveLoaded through the world context. TryDeactivatePiggyBank
            // unsubscribes itself, so each refresh leads to one check on the next save load.
            GameApplication.Instance.World.Context.Post(x =>
            {
                playerSaveStorage.OnSaveLoaded += TryDeactivatePiggyBank;
            }
            , this);
        }

        void OnServerSaveReceived()
        {
            TryDeactivatePiggyBank();
        }

        /// <summary>
        /// Resets the balance when the saved end date has passed, without the safety minute. It
        /// also resets when the store item ends later than the saved date, which marks a new
        /// promotion.
        /// </summary>
        private void TryDeactivatePiggyBank()
        {
            // Removing the handler first keeps a subscription added by DeactivateOldPiggyBank from
            // running more than once.
            playerSaveStorage.OnSaveLoaded -= TryDeactivatePiggyBank;
            var localTimeNow = timeManager.GetTimeStampLocal();
            var timeLeft = SaveData.PromotionEndDate.Subtract(localTimeNow);
            if (timeLeft < TimeSpan.Zero)
            {
                DeactivatePiggyBank();
            }
            else
            {
                var itemEndTime = PiggyBankIapItem?.PromotionEndTime;

                if (!string.IsNullOrEmpty(itemEndTime))
                {
                    var endTime = DateTimeOffset.Parse(itemEndTime);
                    //If the store item expires later than our own expiration date we cancel the current offer 
                    if (endTime > SaveData.PromotionEndDate)
                    {
                        DeactivatePiggyBank();
                    }
                }
            }
        }

        private void DeactivatePiggyBank()
        {
            // The reset is reported to tracking only if the maximum notification had been shown in
            // this promotion.
            if (SaveData.MaximumReachedShownTime != DateTimeOffset.MinValue)
            {
                World.GetGlobalComponent<GameTrackingComponent>().PiggyBank(0, PiggyStatus.RESETED);
            }
            // Clears all progress for the promotion but leaves PromotionEndDate as it is.
            // Configure moves that date forward when a new store end time arrives.
            SaveData.AccumulatedGold = 0;
            SaveData.FirstTimeMileStoneReached = false;
            SaveData.MaximumReachedShownTime = DateTimeOffset.MinValue;
            SaveData.IsPiggyBankPurchased = false;
            playerSaveStorage.SerializeAll();
            // Lets JustGotActivated report the next enabled period as a fresh activation.
            deactivated = true;
        }

    }
}
