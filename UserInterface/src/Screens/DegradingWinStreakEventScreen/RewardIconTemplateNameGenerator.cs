/*
 * Builds a particle template path from booster rewards by turning each booster unit into one
 * letter and sorting the letters. Set QuantifiedRewards, call GenerateTemplateName, then read
 * TemplateName. Each reward adds its letter Amount times. The letters are joined, reordered by
 * their position in BoosterCodeOrder, and placed between the fixed prefix and the .tx suffix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Boosters;
using Game.Rewards;
using Ixtarex.Util;

namespace UserInterface.Screens.DegradingWinStreakEventScreen
{
    public class RewardIconTemplateNameGenerator
    {
        /// <summary>
        /// Maps each supported booster type to its letter. The sequence of Values also sets the
        /// letter order used by OrderBoosterCodes.
        /// </summary>
        readonly IReadOnlyDictionary<BoosterType, char> BoosterCodeOrder = new Dictionary<BoosterType, char>
        {
            {BoosterType.BoosterRocket, 'R'},
            {BoosterType.BoosterBomb, 'B'},
            {BoosterType.BoosterDiscoBall, 'D'}
        };

        public IReadOnlyCollection<QuantifiedReward> QuantifiedRewards { get; set; }

        public string TemplateName { get; private set; }

        public void GenerateTemplateName()
        {
            TemplateName = CreateTemplateName();
        }

        string CreateTemplateName()
        {
            const string prefix = "Templates/UIParticles/EventDWS";
            string boosterIds = CreateBoosterCombinationCode();
            string templateName = prefix + "_" + boosterIds + ".tx";
            return templateName;
        }

        string CreateBoosterCombinationCode()
        {
            IEnumerable<string> boosterCodes = QuantifiedRewards.Select(GetBoosterCode);
            string rawCodes = string.Join("", boosterCodes);
            string codes = OrderBoosterCodes(rawCodes);
            return codes;
        }

        string GetBoosterCode(QuantifiedReward quantifiedReward)
        {
            var builder = new StringBuilder();
            // An Amount of zero or less gives an empty string, so that reward adds no letters.
            for(int i = 0; i < quantifiedReward.Amount; i++)
            {
                char code = GetBoosterCode(quantifiedReward.Reward.Id);
                builder.Append(code);
            }

            return builder.ToString();
        }

        char GetBoosterCode(string rewardId)
        {
            var booster = Booster.Parse(rewardId);
            char code = GetBoosterCode(booster);
            return code;
        }

        char GetBoosterCode(Booster booster)
        {
            bool hasBoosterType = BoosterCodeOrder.ContainsKey(booster.Type);

            // A booster type that is not in the map makes the indexer throw KeyNotFoundException.
            return BoosterCodeOrder[booster.Type];
        }

        string OrderBoosterCodes(string codes)
        {
            char[] boosterCodeOrder = BoosterCodeOrder.Values.ToArray();
            // OrderBy is stable and keeps equal letters together. If Values yields R, B, D, the
            // raw code "BBR" from two bombs and one rocket becomes "RBB", which gives
            // "Templates/UIParticles/EventDWS_RBB.tx".
            var orderedCodes = codes.OrderBy(code => boosterCodeOrder.IndexOf(code));
            string orderedCodesString = string.Join("", orderedCodes);
            return orderedCodesString;
        }
    }
}
