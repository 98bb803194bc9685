/*
 * Saved battle pass state: purchase flag and the two claim levels.
 */
namespace Game.SaveData
{
    public interface IBattlePassSaveData
    {
        bool IsBattlePassPurchased { get; }
        int FreeRewardClaimLevel { get; set; }
        int ExtraRewardClaimLevel { get; set; }
    }
}
