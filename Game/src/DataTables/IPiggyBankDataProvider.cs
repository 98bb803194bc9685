/*
 * Settable piggy bank settings: unlock level, level gold reward multiplier, and minimum and
 * maximum purchase thresholds.
 */
namespace Game.DataTables
{
    public interface IPiggyBankDataProvider
    {
        int PiggyBankUnlockLevel { get; set; }
        float LevelGoldRewardMultiplier { get; set; }
        int MinimumPurchaseThreshold { get; set; }
        int MaximumPurchaseThreshold { get; set; }
    }
}
