/*
 * Reward states: Locked (zero, the default), Unlocked and Claimed.
 */
namespace Game.SideProgress.BattlePass
{
    public enum RewardState
    {
        Locked,
        Unlocked,
        Claimed
    }
}
