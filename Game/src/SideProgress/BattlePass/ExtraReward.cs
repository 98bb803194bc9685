/*
 * Premium-track reward: claiming runs ClaimPressed, then marks an Unlocked reward Claimed and
 * grants it.
 */
using System;

namespace Game.SideProgress.BattlePass
{
    public class ExtraReward : RewardQuantified
    {
        public ExtraReward(int order) : base(order) { }

        public Action ClaimPressed;

        public override void Claim()
        {
            ClaimPressed?.Invoke();

            if (State == RewardState.Unlocked)
            {
                State = RewardState.Claimed;
                ReceiveRewards();
            }
        }
    }
}
