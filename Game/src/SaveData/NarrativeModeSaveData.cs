/*
 * Narrative progress: the last narrative interacted with, the last step per narrative key, photo
 * data per key, and the finished transition cinematics. No JsonProperty names are set, so
 * Newtonsoft writes each property under its own name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Game.Narrative;
using Ixtarex.Firebase.Crashlytics;

namespace Game.SaveData
{
    public class NarrativeModeSaveData : BaseSaveData
    {
        string lastInteractedNarrative;

        public string LastInteractedNarrative
        {
            get => lastInteractedNarrative;
            // A null value is still stored; it is only logged to Crashlytics first.
            set
            {
                if (value == null)
                {
                    FirebaseCrashlytics.Instance.Log("Attampted to write null into LastInteractedNarrative!");
                }

                lastInteractedNarrative = value;
            }
        }

        public Dictionary<string, string> LastNarrativeSteps { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, NarrativePhotoData> NarrativePhotos { get; set; } = new Dictionary<string, NarrativePhotoData>();

        public List<string> FinishedTransitionCinematics { get; set; } = new List<string>();
    }
}
