/*
 * Quest row that adds only a target amount to the shared quest fields.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Quests
{
    public class UseSkillOnSingleLevelQuestData : QuestData
    {
        public int Amount { get; set; }
    }
}
