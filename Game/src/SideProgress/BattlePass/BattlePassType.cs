/*
 * Battle pass kinds: twelve names with distinct values, from SIDEPROGRESS at zero to NewStructure
 * at eleven.
 */
namespace Game.SideProgress.BattlePass
{
    public enum BattlePassType
    {
        SIDEPROGRESS,
        COLLECTION,
        PROGRESSION,
        PASS,
        Event,
        Standard,
        Tier,
        Tle,
        BattlePass,
        SideprogressBattlePass,
        CollectionBattlePass,
        NewStructure
    }
}
