/*
 * Currency kinds. Invalid comes first, so it is the value 0 of an uninitialized CurrencyType.
 */
namespace Game.DataTables
{
    public enum CurrencyType
    {
        Invalid,
        Gold,
        PurchasedGold,
        ActionPoint,
        DelayedActionPoint,
        SideProgressActionPoint,
        Life,
        Announcement,
        SideProgressEventLife,
        LevelChallengeLife,
        TenLevelChallengeToken,
        Firefly,
        INFINITE_TLE_LIVES,
        TouchDownCollected
    }
}
