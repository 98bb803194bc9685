/*
 * Per-item amounts keyed by IInventoryItem objects, serialized under "items" through
 * DictionaryJsonConverter instead of the default dictionary handling.
 */
using Game.DataTables;
using Game.Items;
using Game.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Game.SaveData
{
    public class InventorySaveData : BaseSaveData
    {
        [JsonProperty("items")]
        [JsonConverter(typeof(DictionaryJsonConverter))]
        public Dictionary<IInventoryItem, Pint> Items { get; set; } = new Dictionary<IInventoryItem, Pint>();
    }
}
