/*
 * Quest row adding a target amount and a single string of combo tags.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Quests
{
    public class CreatePowerupComboQuestData : QuestData
    {
        public int    Amount     { get; set; }
        public string ComboTags  { get; set; }
    }
}
