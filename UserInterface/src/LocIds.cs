/*
 * Localization key constants grouped by table: each value is the group name, a dot, then the
 * constant's own name, and a new key here should keep that pattern. UI holds the piggy bank info
 * keys and the play key; common holds a multiply-amount key.
 */
namespace UserInterface
{
    public static class LocIds
    {
        public static class UI
        {
            public const string PiggyBankInfoTitle = "UI.PiggyBankInfoTitle";
            public const string PiggyBankInfoDesc = "UI.PiggyBankInfoDesc";
            public const string PiggyBankInfoOne = "UI.PiggyBankInfoOne";
            public const string PiggyBankInfoTwo = "UI.PiggyBankInfoTwo";
            public const string PiggyBankInfoThree = "UI.PiggyBankInfoThree";
            public const string PiggyBankInfoOpen = "UI.PiggyBankInfoOpen";
            public const string Play = "UI.Play";
        }

        public static class common
        {
            public const string MultiplyAmount = "common.MultiplyAmount";
        }
    }
}
