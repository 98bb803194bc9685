/*
 * Saves story narrative ids in three string lists: completed ones to mark, new ones to check, and
 * active ones.
 */
using System.Collections.Generic;

namespace Game.SaveData
{
    public class StoryProgressionSaveData : BaseSaveData
    {
        public List<string> CompletedStoryNarrativeIdsToMark { get; set; } = new List<string>();
        public List<string> NewStoryNarrativeIdsToCheck { get; set; } = new List<string>();
        public List<string> ActiveStoryNarrativeIds { get; set; } = new List<string>();
    }
}
