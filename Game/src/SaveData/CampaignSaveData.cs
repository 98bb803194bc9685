/*
 * Campaign save data: a map from string keys to integer values, stored under "customizations".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Game.SaveData
{
    public class CampaignSaveData : BaseSaveData
    {
        [JsonProperty("customizations")] public Dictionary<string, int> Customizations { get; set; } = new Dictionary<string, int>();
    }
}
