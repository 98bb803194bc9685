/*
 * Quest row whose only extra field is the target Amount.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Quests
{
    public class WinLevelsUsingCharacterQuestData : QuestData
    {
        public int Amount { get; set; }
    }
}
