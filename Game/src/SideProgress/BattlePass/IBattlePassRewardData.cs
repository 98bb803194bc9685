/*
 * Per-level reward row: level order plus free and premium pool names.
 */
namespace Game.SideProgress.BattlePass
{
    public interface IBattlePassRewardData
    {
        int LevelOrder { get; }
        string BattlePassFreeRewardPool { get; }
        string BattlePassPremiumRewardPool { get; }
    }
}
