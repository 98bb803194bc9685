/*
 * Parses reward names into rewards and adds amounts, defaulting to one.
 */
namespace Game.Rewards
{
    public interface IRewardManager
    {
        IReward Parse(string rewardName);
        bool Add(IReward reward, int amount = 1);
    }
}
