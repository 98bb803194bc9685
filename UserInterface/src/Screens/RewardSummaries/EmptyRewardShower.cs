/*
 * Reward shower chosen for an empty reward list. Its ShowReward leaves the screen unchanged.
 */
namespace UserInterface.Screens.RewardSummaries
{
    public class EmptyRewardShower : RewardShower
    {
        public override void ShowReward()
        {
        }
    }
}
