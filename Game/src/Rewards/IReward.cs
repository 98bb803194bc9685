/*
 * A reward exposes only its string identifier through this contract.
 */
namespace Game.Rewards
{
    public interface IReward
    {
        string Id { get; }
    }
}
