/*
 * Life timing state saved per currency type: when a life was last generated, the infinite-lives
 * window, and a queued count. GetOrAddLifeSaveData is the lookup that makes sure an entry exists.
 */
using System;
using System.Collections.Generic;
using Game.DataTables;
using Newtonsoft.Json;

namespace Game.SaveData
{
    public class LifeSaveData
    {
        /// <summary>
        /// All three timestamps default to the Unix epoch, so a fresh entry reads as far in the
        /// past.
        /// </summary>
        [JsonProperty("prevLifeGenerationTime")]
        public DateTimeOffset PrevLifeGenerationTime { get; set; } = DateTimeOffset.FromUnixTimeSeconds(0);

        [JsonProperty("infiniteLivesBeginTime")]
        public DateTimeOffset InfiniteLivesBeginTime { get; set; } = DateTimeOffset.FromUnixTimeSeconds(0);
        
        [JsonProperty("infiniteLivesEndTime")]
        public DateTimeOffset InfiniteLivesEndTime { get; set; } = DateTimeOffset.FromUnixTimeSeconds(0);

        [JsonProperty("loseLifeAtFailureQueue")]
        public Int32 LoseLifeAtFailureQueue { get; set; }
    }

    public class LifeManagerSaveData : BaseSaveData
    {
        [JsonProperty("Lives")]
        public Dictionary<CurrencyType, LifeSaveData> Lives { get; set; } = new Dictionary<CurrencyType, LifeSaveData>();
        
        /// <summary>
        /// A missing type gets a new entry inserted into Lives, so repeated calls for one type
        /// return the same object.
        /// </summary>
        public LifeSaveData GetOrAddLifeSaveData(CurrencyType lifeType)
        {
            if (!Lives.TryGetValue(lifeType, out var lifeSaveData))
            {
                lifeSaveData = new LifeSaveData();
                Lives[lifeType] = lifeSaveData;
            }
            return lifeSaveData;
        }
    }
}
