/*
 * Quest row adding a target amount and a single string of powerup types.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Quests
{
    public class GeneratePowerupQuestData : QuestData
    {
        public int    Amount        { get; set; }
        public string PowerupTypes  { get; set; }
    }
}
