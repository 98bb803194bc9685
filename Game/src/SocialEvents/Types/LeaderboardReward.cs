/*
 * Parses leaderboard prize tiers from an awards JSON array. LeaderboardRewards sorts array objects
 * into percentile tiers (those with a percentile key) and rank tiers (those with a rank_interval
 * key). An object with both keys appears in both lists. Each tier's gifts are turned into
 * QuantifiedRewards by name through the RewardFacade.
 */
using Ixtarex.Engine;
using Game.Rewards;
using Ixtarex;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Game.SocialEvents.Types
{
    abstract public class LeaderboardReward
    {
        /// <summary>
        /// Resolved from the world on every access rather than cached.
        /// </summary>
        private static RewardFacade RewardFacade => GameApplication.Instance.World.GetGlobalComponent<RewardFacade>();

        public IEnumerable<QuantifiedReward> Rewards { get; }

        protected LeaderboardReward(JToken gifts)
        {
            // Gifts whose name the facade cannot parse become null entries, so Rewards keeps one
            // entry per gift, in order.
            this.Rewards = gifts.Select(ParseReward).ToList();
        }

        protected static QuantifiedReward ParseReward(JToken gift)
        {
            QuantifiedReward reward = null;
            
            IReward sReward = RewardFacade.Parse(gift.Value<string>("name"));
            
            if (sReward != null)
            {
                int amount = gift.Value<int>("value");
                reward = new QuantifiedReward(sReward, amount);
            }

            return reward;
        }
    }

    public class RankedReward : LeaderboardReward
    {
        public int From { get; }
        public int To { get; }
        public int MinimumScore { get; }

        internal RankedReward(JToken award) : base(award["gifts"])
        {
            // rank_interval holds two numbers, from and to, e.g. [1, 10].
            JArray rankInterval = (JArray)award["rank_interval"];

            this.From = rankInterval[0].Value<int>();
            this.To = rankInterval[1].Value<int>();
            this.MinimumScore = award.Value<int>("minimum_score");
        }
    }

    public class PercentileReward : LeaderboardReward
    {
        public int Percentile { get; }

        internal PercentileReward(JToken award) : base(award["gifts"])
        {
            Percentile = award.Value<int>("percentile");
        }
    }

    public class LeaderboardRewards
    {
        public IReadOnlyList<PercentileReward> ByPercentile { get; }
        public IReadOnlyList<RankedReward> ByRank { get; }

        public LeaderboardRewards(JToken awards)
        {
            // When awards is not an array, both lists stay null.
            if (awards is JArray array)
            {
                this.ByPercentile = ParseRewards(array, "percentile", award => new PercentileReward(award));
                this.ByRank = ParseRewards(array, "rank_interval", award => new RankedReward(award));   
            }
        }

        List<TReward> ParseRewards<TReward>(JArray array, string key, System.Func<JObject, TReward> rewardParser)
        {
            return array.OfType<JObject>().Where(award => award.ContainsKey(key)).Select(rewardParser).ToList();
        }
    }
}
