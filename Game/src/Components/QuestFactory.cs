/*
 * Creates quest components from quest data by naming convention. The data object's type name is
 * turned into a quest type name, and that type is added as a component on a new child of the given
 * root. IsQuestDataValid uses the same lookup to check that a matching quest type exists.
 */
#pragma warning disable 649

using System;
using Game.DataTables.Quests;
using Ixtarex.Engine;

namespace Game.Components
{
    public class QuestFactory
    {
        private const string questNamespace = "Game.Scripts.Quests";
        private const string questDataSuffix = "QuestData";
        private const string questSuffix = "Quest";
        
        private readonly GameObject root;

        public QuestFactory(GameObject root)
        {
            this.root = root;
        }

        public Scripts.Quests.Quest CreateInstance(string characterId, string questId)
        {
            // Returns null when the quest id is not in the quests data table.
            if (GameApplication.Instance.World.GetGlobalComponent<DataTables.QuestsDataTable>().Quests.TryGetValue(questId, out var questData))
            {
                var questType = GetTypeOfQuestData(questData);
                
                var questObject = this.root.AddGameObject(null, questData.Id + "_" + characterId);
                // Quest objects are excluded from saving.
                questObject.SetFlag(GameObject.FlagsType.CanSave, false);
                // characterId and questId are passed on to the added component.
                var quest = (Scripts.Quests.Quest) questObject.AddComponent(questType, characterId, questId);
                return quest;
            }

            return null;
        }

        public static bool IsQuestDataValid(QuestData questData)
        {
            var questType = GetTypeOfQuestData(questData);
            return questType != null;
        }

        private static Type GetTypeOfQuestData(QuestData questData)
        {
            var questName = QuestDataNameToQuestName(questData.GetType().Name);
            // Type.GetType with a namespace-qualified name and no assembly name searches the
            // calling assembly and mscorlib, and returns null when no type matches.
            return Type.GetType(questNamespace + "." + questName);
        }

        private static string QuestDataNameToQuestName(string questDataName)
        {
            // Drops the last nine characters and appends "Quest", so "CollectQuestData" becomes
            // "CollectQuest". The suffix itself is not checked, and a name shorter than nine
            // characters makes Substring throw.
            return questDataName.Substring(0, questDataName.Length - questDataSuffix.Length) + questSuffix;
        }
    }
}
