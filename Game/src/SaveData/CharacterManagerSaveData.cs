/*
 * Character manager save data holding one selected character identifier string.
 */
using Newtonsoft.Json;

namespace Game.SaveData
{
    public class CharacterManagerSaveData : BaseSaveData
    {
        [JsonProperty("selectedCharacter")] public string SelectedCharacter { get; set; }
    }
}
