/*
 * Picks the reward shower by reward count. No rewards gives the empty shower and exactly one gold
 * reward gives the gold shower. Anything else, including one non-gold reward, gives the bundle
 * shower.
 */
namespace UserInterface.Screens.RewardSummaries
{
    public class RewardShowerCreator : Creator<RewardShower>
    {
        public RewardShowerCreator(Data data)
            : base(data)
        {
        }

        public override RewardShower Create()
        {
            if(data.Rewards.Count == 0)
            {
                return new EmptyRewardShower();
            }

            if(1 == data.Rewards.Count && null != data.GoldItem)
            {
                return new GoldRewardShower();
            }

            return new BundleRewardShower();
        }
    }
}
