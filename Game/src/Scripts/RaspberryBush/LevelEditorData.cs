/*
 * Holds the hit total after which a raspberry bush is collected.
 */
namespace Game.Scripts.RaspberryBush
{
    public class LevelEditorData
    {
        public int SpawnTotal { get; set; }
    }
}
