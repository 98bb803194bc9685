/*
 * Saves side progress event state: the check state, the participated and configured event names,
 * and a consecutive-loss counter. It also holds two character ids and nested battle pass data with
 * a purchase flag and claimed levels for the free and extra tracks.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Game.SideProgress;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Game.SaveData
{
    public class SideProgressEventSaveData : BaseSaveData
    {
        /// <summary>
        /// The enum is written as its member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public EventState EventCheckState { get; set; } = EventState.None;

        /// <summary>
        /// Replace makes Json.NET build a new set from the saved data rather than add the entries
        /// to the set created by the initializer.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public HashSet<string> ParticipatedEventNames { get; set; } = new HashSet<string>();

        public string ConfiguredEventName { get; set; } = null;

        public int EventConsecutiveLosses { get; set; } = 0;

        public string FreeCharacter { get; set; } = null;
        public string ExtraCharacter { get; set; } = null;

        public BattlePassData BattlePass { get; set; } = new BattlePassData();
        public class BattlePassData : IBattlePassSaveData
        {
            public bool IsBattlePassPurchased { get; set; } = false;
            public int FreeRewardClaimLevel { get; set; } = 0;
            public int ExtraRewardClaimLevel { get; set; } = 0;
        }
    }
}
