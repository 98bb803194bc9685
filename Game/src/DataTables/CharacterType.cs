/*
 * How a character is obtained or what role it plays, from Tutorial to Receptionists.
 */
namespace Game.DataTables
{
    public enum CharacterType
    {
        Tutorial,
        Gift,
        LevelUnlock,
        PhotoWallReward,
        FutureUnlock,
        BattlePass,
        TLEReward,
        Shop,
        Villain,
        Receptionists,
    }
}
