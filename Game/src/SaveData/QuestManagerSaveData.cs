/*
 * Saves quest progress: ongoing Quest objects keyed by string, and finished quests as
 * string-to-int entries, under fixed camelCase JSON names.
 */
using System.Collections.Generic;
using Game.Scripts.Quests;
using Newtonsoft.Json;

namespace Game.SaveData
{
    public class QuestManagerSaveData : BaseSaveData
    {
        [JsonProperty("ongoingQuests")]
        public Dictionary<string, Quest> OngoingQuests { get; set; } = new Dictionary<string, Quest>();

        [JsonProperty("finishedQuests")]
        public Dictionary<string, int> FinishedQuests { get; set; } = new Dictionary<string, int>();
    }
}
