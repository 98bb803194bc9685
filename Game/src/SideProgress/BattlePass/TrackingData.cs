/*
 * Income event arguments for one battle pass reward, filled in two steps. The constructor only
 * stores the reward, and Init later reads its amount and resolved currency, then sets each
 * tracking field in a fixed order.
 */
using System;
using Game.Components;
using Game.Rewards;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;

namespace Game.SideProgress.BattlePass
{
    public class TrackingData : CurrencyItemIncomeArgs
    {
        private readonly Reward reward;
        private int amount;
        private Currency currency;
    
        public TrackingData(Reward reward)
        {
            this.reward = reward;
        }

        /// <summary>
        /// amount and currency are set first because InitArgAmount and InitArgNonPurchasedEarn read
        /// them. InitArgEarn must follow InitArgIncomeCriteria, because it branches on
        /// income_criteria.
        /// </summary>
        public void Init()
        {
            amount = reward.Amount;
            currency = GetRewardCurrency();
            
            InitArgItemName();
            InitArgProgressIndex();
            InitArgIncomeSource();
            InitArgIncomeCriteria();
            InitArgIncomeStep();
            InitArgAmount();
            InitArgEarn();
        }

        /// <summary>
        /// Parses the reward id through RewardFacade; the result is null when the parsed reward is
        /// not a Currency.
        /// </summary>
        private Currency GetRewardCurrency()
        {
            RewardFacade rewardFacade = reward.World.GetGlobalComponent<RewardFacade>();
            string id = reward?.GetQuantifiedReward()?.Reward?.Id;
            IReward reward_ = rewardFacade.Parse(id);
            
            return reward_ as Currency;
        }
        
        private void InitArgItemName()
        {
            string id = reward?.GetQuantifiedReward()?.Reward?.Id;
            GameTrackingComponent.ItemName itemName;
            // The parse ignores case; if it fails, itemName keeps the enum's default value. For
            // gold, InitArgNonPurchasedEarn may later replace it.
            Enum.TryParse(id, true, out itemName);
            this.item_name01 = itemName;
        }

        private void InitArgProgressIndex()
        {
            progress_index = TrackingHelperFunctions.GetPlayerProgress();
        }

        
        private void InitArgIncomeSource()
        {
            income_source = GameTrackingComponent.IncomeSource.BATTLE_PASS;
        }

        private void InitArgIncomeCriteria()
        {
            // Any reward that is not a FreeReward counts as premium.
            income_criteria = reward is FreeReward ? GameTrackingComponent.IncomeCriteria.BATTLE_PASS_FREE_REWARD : GameTrackingComponent.IncomeCriteria.BATTLE_PASS_PREMIUM_REWARD;
        }

        private void InitArgIncomeStep()
        {
            income_step = reward.Order;
        }

        private void InitArgAmount()
        {
            // An item amount is recorded only for non-currency rewards; currencies are reported
            // through the earned fields instead.
            if (currency == null)
            {
                this.item_amount01 = amount;
            }
        }

        private void InitArgEarn()
        {
            // Only one of the two branches runs, since income_criteria holds a single value.
            if (income_criteria == GameTrackingComponent.IncomeCriteria.BATTLE_PASS_FREE_REWARD)
            {
                InitArgNonPurchasedEarn();
            }
 
            if (income_criteria == GameTrackingComponent.IncomeCriteria.BATTLE_PASS_PREMIUM_REWARD)
            {
                InitArgPurchasedEarn();
            }
        }

        private void InitArgPurchasedEarn()
        {
            // The premium amount always goes to purchased_hard_currency_earned, whatever the
            // reward's currency type.
            this.purchased_hard_currency_earned = amount;
        }

        private void InitArgNonPurchasedEarn()
        {
            // Free non-currency rewards, and currency types other than the three below, set no
            // earned field.
            if (currency != null)
            {
                switch (currency.Type)
                {
                    case DataTables.CurrencyType.ActionPoint:
                        this.action_points_earned = amount;
                        break;
                    case DataTables.CurrencyType.Life:
                        this.lives_earned = amount;
                        break;
                    case DataTables.CurrencyType.Gold:
                        // Gold replaces the item name set earlier from the reward id.
                        this.item_name01 = GameTrackingComponent.ItemName.GOLD;
                        this.gold_earned = amount;
                        break;
                }
            }
        }
    }
}
