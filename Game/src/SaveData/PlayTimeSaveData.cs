/*
 * Save data holding the player's total play time in whole seconds.
 */
namespace Game.SaveData
{
    public class PlayTimeSaveData: BaseSaveData
    {
        public long PlayTimeSeconds { get; set; }
    }
}
