/*
 * Settable implementation of IPiggyBankDataProvider holding the gold multiplier, the unlock level
 * and the purchase thresholds.
 */
namespace Game.DataTables.PiggyBank
{
    public class PiggyBankDataProvider : IPiggyBankDataProvider
    {
        public float LevelGoldRewardMultiplier { get; set; }
        public int PiggyBankUnlockLevel { get; set; }
        public int MinimumPurchaseThreshold { get; set; }
        public int MaximumPurchaseThreshold { get; set; }
    }
}
