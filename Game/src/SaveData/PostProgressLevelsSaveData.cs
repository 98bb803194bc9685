/*
 * Saves post-progress state: the current level names, the date of the last finished level, the
 * progress state and the last played level number.
 */
using System;
using System.Collections.Generic;
using Game.PostProgress;
using Game.Scripts.Quests;
using Game.Utils.JsonConverters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Game.SaveData
{
    public class PostProgressLevelsSaveData: BaseSaveData
    {
        /// <summary>
        /// Replace swaps in the loaded set rather than adding saved names to the default one.
        /// </summary>
        [JsonProperty("currentLevels", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public HashSet<string> CurrentLevels { get; set; } = new HashSet<string>();

        public DateTimeOffset LastFinishedLevelDate { get; set; }

        [JsonConverter(typeof(PostProgressStateEnumConverter))]
        public PostProgressState PostProgressState { get; set; } = PostProgressState.None;

        public int LastPlayedLevelNum { get; set; }
    }
}
