/*
 * Keeps the player's currency balances in save data and changes them through Gain and Spend, which
 * clamp each balance to the limits in the economy data table. Every real change is announced
 * twice: through OnCurrencyChanged with the new balance, and through the CurrencyAmountChanged
 * stream with only the currency type. Spend checks the balance first, splits gold spending into
 * purchased and free parts, and reports the spend to tracking. Currency wraps a CurrencyType, so
 * rewards named by a string can be parsed and added to balances through the reward manager
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Subjects;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Rewards;
using Game.SaveData;
using Game.Scripts;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Tutorials;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace Game.Components
{
    [Component("Economy", true)]
    public class Economy : PermanentComponent<EconomySaveData>, IRewardManager
    {
        private readonly Subject<CurrencyType> currencyAmountChanged =
            new Subject<CurrencyType>();

        private TimeManager TimeManager => World.GetGlobalComponent<TimeManager>();
        private EconomyDataTable EconomyDataTable => World.GetGlobalComponent<EconomyDataTable>();
        private TutorialManager TutorialManager => World.GetGlobalComponent<TutorialManager>();
        private LevelManager LevelManager => World.GetGlobalComponent<LevelManager>();
        private GameTrackingComponent GameTrackingComponent => World.GetGlobalComponent<GameTrackingComponent>();
        private Level Level => World.GetGlobalComponent<Level>();

        /// <summary>
        /// True while the stored passive life reward end time is later than the server time.
        /// </summary>
        public bool EligibleForPassiveLifeReward => SaveData.GetPassiveCurrencyData().PassiveLifeRewardEndTime > TimeManager.GetServerTimeStamp();

        public event Action<CurrencyType, long> OnCurrencyChanged;
        public IObservable<CurrencyType> CurrencyAmountChanged => currencyAmountChanged;

        IReward IRewardManager.Parse(string rewardName)
        {
            return Currency.Parse(rewardName);
        }

        bool IRewardManager.Add(IReward reward, int amount)
        {
            // A reward that is not a Currency is rejected with false and changes nothing.
            if (!(reward is Currency currency))
                return false;
            Gain(currency.Type, amount);
            return true;
        }

        public long GetBalance(CurrencyType currency)
        {
            // A currency with no entry reads as the default Pint value.
            SaveData.CurrencyAmount.TryGetValue(currency, out Pint amount);
            return amount;
        }

        public bool HasBalance(CurrencyType currency)
        {
            return GetBalance(currency) > 0;
        }

        private void SetBalance(CurrencyType currency, long amount)
        {
            // Clamps into the range from MinLimit to AbsoluteMaxLimit; with limits of 0 and 100, a
            // value of 120 becomes 100 and -5 becomes 0.
            SaveData.CurrencyAmount[currency] =
                Math.Max(EconomyDataTable.CurrenciesData[currency].MinLimit,
                    Math.Min(amount, EconomyDataTable.CurrenciesData[currency].AbsoluteMaxLimit));
        }

        public long GetMissingAmount(CurrencyType currency, long amount)
        {
            if (amount <= 0)
                return 0;

            var balance = GetBalance(currency);

            // Needing 50 with a balance of 30 gives 20; with a balance of 60 it gives 0.
            return amount > balance ? amount - balance : 0;
        }

        public bool HasSurplusAmount(CurrencyType currency, out long amount)
        {
            amount = 0;
            // A limit of zero or less skips the check and reports no surplus.
            if (TryGetData(currency, out var currencyData) &&
                currencyData.AbsoluteMaxLimit > 0)
            {
                var balance = GetBalance(currency);
                var absoluteMaxLimit = currencyData.AbsoluteMaxLimit;

                amount = balance > absoluteMaxLimit ? balance - absoluteMaxLimit : 0;
                return amount > 0;
            }

            return false;
        }

        public void Gain(CurrencyType currency, long amount)
        {
            if (amount == 0)
                return;

            var balance = GetBalance(currency);

            if (currency == CurrencyType.Gold && amount > 0)
            {
                // Adds the requested gain before clamping, so this can grow by more than the
                // balance does.
                SaveData.AccumlatedGold += amount;
            }

            SetBalance(currency, balance + amount);
            var newBalance = GetBalance(currency);

            // When clamping leaves the balance unchanged, for example gaining while at the
            // maximum, no event fires.
            if (balance == newBalance)
                return;

            OnCurrencyChanged?.Invoke(currency, newBalance);
            currencyAmountChanged.OnNext(currency);

            // Running out is reported only when a tutorial manager exists and its hard tutorial
            // has ended.
            if (newBalance == 0 && TutorialManager?.IsHardTutorialEnded() == true)
            {
                Pointcut.RunOutOfResource(currency.ToString());
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
        public bool Spend(CurrencyType currency, long amount = 1, bool useTracking = true, Action<CurrencySpentArgs> trackingArgsModifyCallback = null)
        {
            // A zero amount passes both checks, changes no balance, and is still tracked.
            if (amount < 0)
                return false;

            if (GetBalance(currency) < amount)
                return false;

            long purchasedCurrencyUsed = 0;
            long freeCurrencyUsed = amount;

            if (currency == CurrencyType.Gold)
            {
                // A negative purchased gold balance is treated as zero.
                long purchasedCurrency = GetBalance(CurrencyType.PurchasedGold) > 0 ? GetBalance(CurrencyType.PurchasedGold) : 0;

                if (purchasedCurrency > 0)
                {
                    // Purchased gold is used first; with 30 purchased and 50 spent, 30 counts as
                    // purchased and 20 as free.
                    purchasedCurrencyUsed = purchasedCurrency > amount ? amount : purchasedCurrency;
                    freeCurrencyUsed = amount - purchasedCurrencyUsed;
                }

                if (purchasedCurrencyUsed != 0)
                {
                    // Lowers the PurchasedGold balance by the spent amount, with SetBalance
                    // clamping the result.
                    Gain(CurrencyType.PurchasedGold, -amount);
                }
            }

            Gain(currency, -amount);

            if (useTracking)
            {
                // Amounts are cast to int for tracking; a currency with no tracking mapping is
                // reported as NO_CURRENCY.
                CurrencySpentArgs trackingArgs = new CurrencySpentArgs(TrackingHelperFunctions.GetTrackingCurrency(currency) ?? GameTrackingComponent.Currency.NO_CURRENCY, (int)amount)
                {
                    progress_index = TrackingHelperFunctions.GetPlayerProgress(),
                    level_id = Level?.Data.TrackingID ?? 0,

                    purchased_currency_paid = (int)purchasedCurrencyUsed,
                    free_currency_paid = (int)freeCurrencyUsed,

                    level_version = LevelManager.CurrentLevel?.Data.LevelVersion ?? 0
                };

                // Lets the caller adjust the arguments before they are sent.
                trackingArgsModifyCallback?.Invoke(trackingArgs);
                GameTrackingComponent.OnCurrencySpent(trackingArgs);
            }

            return true;
        }

        public bool TryGetData(CurrencyType key, out CurrencyData data)
        {
            return EconomyDataTable.CurrenciesData.TryGetValue(key, out data);
        }
    }

    public class Currency : IReward
    {
        public string Id => Type.ToString();
        public CurrencyType Type { get; }

        public static Currency Parse(string rewardName)
        {
            // Enum.TryParse also accepts numeric strings, so IsDefined rejects numbers that have
            // no named member; any invalid name yields null.
            var typeValid = Enum.TryParse(rewardName, out CurrencyType cType);
            if (typeValid && Enum.IsDefined(typeof(CurrencyType), cType))
            {
                return new Currency(cType);
            }

            return null;
        }

        public Currency(CurrencyType type)
        {
            Type = type;
        }

        /// <summary>
        /// Equality depends only on Type; Id is derived from Type, so GetHashCode stays consistent
        /// with it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Currency other)
            {
                return Type == other.Type;
            }

            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = 1325953389;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            return hashCode;
        }
    }
}
