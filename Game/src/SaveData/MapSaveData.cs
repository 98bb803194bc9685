/*
 * Map save data: a string-to-string map of characters placed on the map.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Game.SaveData
{
    public class MapSaveData : BaseSaveData
    {
        [JsonProperty("charactersOnMap")] public Dictionary<string, string> CharactersOnMap { get; set; } = new Dictionary<string, string>();
    }
}
