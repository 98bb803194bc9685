/*
 * Holds battle pass purchase and claim-level state, its tiers and unclaimed rewards; fills the
 * pass either from quantified rewards or from per-level reward pool data, and unlocks tiers up to
 * a level.
 */
using System.Collections.Generic;
using Game.Rewards;

namespace Game.SideProgress.BattlePass
{
    public interface IBattlePassManager
    {
        bool IsPurchased { get; set; }
        int FreeRewardClaimLevel { get; set; }
        int ExtraRewardClaimLevel { get; set; }
        IEnumerable<Tier> Tiers { get; }
        IEnumerable<Reward> UnclaimedRewards { get; }
        void FillBattlePass(List<QuantifiedReward> rewardData);
        void FillBattlePass(IEnumerable<IBattlePassRewardData> rewardData);
        void UnlockTiersUntil(int tierLevel);
    }
}
