using Game.Tutorials;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Game.SaveData
{
    public class TutorialManagerSaveData : BaseSaveData
    {
        [JsonProperty("finishedTutorials", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public HashSet<string> FinishedTutorials { get; set; } = new HashSet<string>();

        // In case the save was cleared (the device was deleted) the game should not push anymore a tutorial to the user and set it as complete
        public bool CanBeSaved { get; set; } = true;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TutorialABTestVersion? ABVersion { get; set; }
    }
}
