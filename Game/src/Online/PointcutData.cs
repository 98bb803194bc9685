/*
 * One queued server notice: its text, its kind, and for compensation notices the reward list,
 * which is null for welcome screens.
 */
using Game.Rewards;
using System.Collections.Generic;

namespace Game.Online
{
    public class PointcutData
    {
        public List<QuantifiedReward> rewards;
        public string message;
        public PointcutType pointcutType;

        public PointcutData(List<QuantifiedReward> rewards, string message, PointcutType pointcutType)
        {
            this.rewards = rewards;
            this.message = message;
            this.pointcutType = pointcutType;
        }
    }
}
