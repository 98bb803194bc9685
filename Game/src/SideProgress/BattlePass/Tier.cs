/*
 * Battle pass tier at a given order, owning one free and one extra reward built with that same
 * order. Unlock marks the tier unlocked and unlocks its rewards.
 */
using Game.DataTables;

namespace Game.SideProgress.BattlePass
{
    public class Tier
    {
        public int Order { get; private set; }
        public bool IsUnlocked { get; private set; }
        public FreeReward FreeReward { get; private set; }
        public ExtraReward ExtraReward { get; private set; }
        public bool IsPhotoReward { get; internal set; }

        public Tier(int order)
        {
            Order = order;

            this.FreeReward = new FreeReward(Order);
            this.ExtraReward = new ExtraReward(Order);
        }

        /// <summary>
        /// Each reward gets whether Order is below its claim level; for example, Order 3 with
        /// freeRewardClaimLevel 5 passes true. The extra reward is unlocked only when the pass was
        /// purchased.
        /// </summary>
        public void Unlock(bool isBattlePassPurchased, int freeRewardClaimLevel, int extraRewardClaimLevel)
        {
            IsUnlocked = true;

            this.FreeReward.Unlock(Order < freeRewardClaimLevel);
            
            if (isBattlePassPurchased)
            {
                this.ExtraReward.Unlock(Order < extraRewardClaimLevel);
            }
        }
    }
}
