/*
 * Pairs an IReward with an amount and a transaction flag. Rewards are built directly, from
 * RewardPoolData entries, or from SEM template JSON. The last two resolve names through
 * RewardFacade.Parse and discard names it cannot resolve.
 */
using Game.Components;
using Game.DataTables;
using Game.Items;
using Game.Online;
using Game.SocialEvents;
using Game.SocialEvents.TemplateReaders;
using Game.Utils;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Rewards
{
    public class QuantifiedReward : ISEMTemplateReadable
    {
        public IReward Reward { get; private set; }
        public int Amount { get; private set; }
        public bool TransactionReward { get; private set; }

        /// <summary>
        /// Leaves Reward null and Amount 0 until ParseFromSEM fills them.
        /// </summary>
        public QuantifiedReward()
        {
        }

        public QuantifiedReward(IReward reward, int amount, bool transactionReward = false)
        {
            Reward = reward;
            Amount = amount;
            TransactionReward = transactionReward;
        }

        /// <summary>
        /// TransactionReward stays false and the amount is fixed at 1.
        /// </summary>
        public QuantifiedReward(IReward reward)
        {
            Reward = reward;
            Amount = 1;
        }

        /// <summary>
        /// For example, an amount of 3 prints as "3×" followed by the reward's own ToString.
        /// </summary>
        public override string ToString() => $"{Amount}×{Reward}";

        /// <summary>
        /// Entries that RewardFacade cannot parse are dropped, so the list can be shorter than the
        /// input. Empty input gives an empty list.
        /// </summary>
        public static List<QuantifiedReward> Convert(IEnumerable<RewardPoolData> rewardsData)
        {
            List<QuantifiedReward> rewards = new List<QuantifiedReward>();
            foreach (RewardPoolData rewardData in rewardsData)
            {
                QuantifiedReward quantifiedReward = Convert(rewardData);
                if (quantifiedReward != null)
                {
                    rewards.Add(quantifiedReward);
                }
            }

            return rewards;
        }

        public static QuantifiedReward Convert(RewardPoolData rewardData)
        {
            RewardFacade rewardFacade = GameApplication.Instance.World.GetGlobalComponent<RewardFacade>();
            IReward rewardItem = rewardFacade.Parse(rewardData.Id);
            return rewardItem != null ? new QuantifiedReward(rewardItem, rewardData.Amount) : null;
        }

        /// <summary>
        /// Returns false when Reward is null or not a Currency.
        /// </summary>
        public bool IsCurrency(CurrencyType type) => Reward is Components.Currency currency && currency.Type == type;

        bool ISEMTemplateReadable.ParseFromSEM(JToken jToken)
        {
            // Accepts either a JProperty itself or the first property of a JObject. For example,
            // {"SomeId": 50} yields the name "SomeId" and the amount read from the value 50. An
            // empty object gives no property and returns false.
            if ((jToken is JProperty prop || (jToken is JObject obj && (prop = obj.Properties().FirstOrDefault()) != null)) && prop != null)
            {
                RewardFacade rFacade = GameApplication.Instance.World.GetGlobalComponent<RewardFacade>();
                IReward rItem = rFacade.Parse(prop.Name);

                // On an unresolved name, the object keeps its previous values and false is
                // returned. TransactionReward is never set here.
                if (rItem != null)
                {
                    Reward = rItem;
                    Amount = Game.SocialEvents.TemplateReaders.TemplateReader.GetInt("", prop.Value);
                    return true;
                }
            }

            return false;
        }
    }
}
