/*
 * Reward backed by a QuantifiedReward, which it adds through RewardFacade, then saves and tracks.
 */
using Game.Components;
using Game.Rewards;
using Ixtarex.Engine;

namespace Game.SideProgress.BattlePass
{
    public class RewardQuantified : Reward
    {
        public QuantifiedReward QuantifiedReward { get; set; }

        public override int Amount => QuantifiedReward.Amount;

        public RewardQuantified(int order) : base(order) { }

        protected override void ReceiveRewards()
        {
            // The reward is added before everything is serialized, so the saved state includes it,
            // and tracking runs last.
            rewardFacade.Add(QuantifiedReward);

            playerSaveStorage.SerializeAll();

            new Tracking(this).Track();
        }

        public override QuantifiedReward GetQuantifiedReward()
        {
            return QuantifiedReward;
        }
    }
}
