/*
 * Quest row adding a single target Amount to the base quest fields.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Quests
{
    public class UseSkillQuestData : QuestData
    {
        public int Amount     { get; set; }
    }
}
