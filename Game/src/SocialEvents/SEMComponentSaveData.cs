/*
 * Save payload holding social events keyed by string, serialized under the JSON name ActiveEvents.
 * Any assignment to the dictionary, including during deserialization, drops entries whose event is
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using Game.SaveData;
using Game.Utils;
using Newtonsoft.Json;

namespace Game.SocialEvents
{
    public class SEMComponentSaveData : BaseSaveData
    {
        Dictionary<string, SocialEvent> _offlineEvents = new Dictionary<string, SocialEvent>();

        [JsonProperty("ActiveEvents")]
        public Dictionary<string, SocialEvent> OfflineEvents
        {
            get => _offlineEvents;
            set => _offlineEvents = MoreLinqExtension.ToDictionary(value.Where(x => x.Value != null));
        }
    }
}
