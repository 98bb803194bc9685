/*
 * Keeps three lists of narrative ids stored in save data: active main stories, new stories not yet
 * checked, and completed stories not yet marked. On each entry to the main menu, active stories
 * are recomputed from Progression, and ids that were not previously active are added to the new
 * list. The server is then notified and the data saved. When a narrative that the campaign table
 * marks as main finishes, it moves to the completed list, is dropped from the new list, and is
 * saved. Each change to a list sends a network message for that id.
 */
using Game.Online;
using Game.Scripts.Events;
using Game.SaveData;
using Game.DataTables;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Newtonsoft.Json;

namespace Game.Components
{
    public class StoryProgression : PermanentComponent<StoryProgressionSaveData>
    {
        /// <summary>
        /// These return the SaveData lists themselves, so changes made through them are what gets
        /// serialized.
        /// </summary>
        public List<string> CompletedStoryNarrativeIdsToMark => SaveData.CompletedStoryNarrativeIdsToMark;
        public List<string> NewStoryNarrativeIdsToCheck => SaveData.NewStoryNarrativeIdsToCheck;
        public List<string> ActiveStoryNarrativeIds => SaveData.ActiveStoryNarrativeIds;
        /// <summary>
        /// Looked up on every access instead of being cached.
        /// </summary>
        private EventManager EventManager => World.GetGlobalComponent<EventManager>();

        Progression progression;
        Campaign campaign;
        CampaignDataTable campaignDataTable;

        public override void OnStart()
        {
            base.OnStart();
            // Dependencies are fetched before subscribing, so handlers never see unset fields.
            InitDependencies();
            StartListenEventManager();
        }

        public override void OnStop()
        {
            base.OnStop();
            StopListenEventManager();
        }

        public bool IsNewStoryAvailable() => NewStoryNarrativeIdsToCheck.Any();

        public void RemoveCompletedStory(string narrativeId)
        {
            if (CompletedStoryNarrativeIdsToMark.Contains(narrativeId))
            {
                // Messages are sent only when the id was present; List.Remove drops just the first
                // occurrence.
                CompletedStoryNarrativeIdsToMark.Remove(narrativeId);
                TypedNetworkMessage<string>.Send(ENetworkMessageType.STORY_PROGRESSION_COMPLETED_REMOVE, narrativeId);
            }
        }

        public void RemoveNewStory(string narrativeId)
        {
            if (NewStoryNarrativeIdsToCheck.Contains(narrativeId))
            {
                NewStoryNarrativeIdsToCheck.Remove(narrativeId);
                TypedNetworkMessage<string>.Send(ENetworkMessageType.STORY_PROGRESSION_NEW_REMOVE, narrativeId);
            }
        }

        public void SerializeProgression() => World.GetGlobalComponent<PlayerSaveStorage>().Serialize(this);

        private void InitDependencies()
        {
            progression = World.GetGlobalComponent<Progression>();
            campaign = World.GetGlobalComponent<Campaign>();
            campaignDataTable = World.GetGlobalComponent<CampaignDataTable>();
        }

        private void StartListenEventManager()
        {
            EventManager.OnEnterMainMenu += OnEnterMainMenu;
            EventManager.OnNarrativeFinished += OnNarrativeFinished;
        }

        private void StopListenEventManager()
        {
            EventManager.OnEnterMainMenu -= OnEnterMainMenu;
            EventManager.OnNarrativeFinished -= OnNarrativeFinished;
        }

        //Story should be updated and check for new story when every time enter main menu.
        private void OnEnterMainMenu(EnterMainMenuEventArgs obj)
        {
            var currentActiveStories = GetCurrentActiveStories();
            // Must run before UpdateActiveStories, because it compares against the previous active
            // list; e.g. previous {A,B} and current {B,C} add C as new, then active becomes {B,C}.
            UpdateNewStories(currentActiveStories);
            UpdateActiveStories(currentActiveStories);

            // Send client data to server when enter main menu
            TypedNetworkMessage<object>.Send(ENetworkMessageType.STORY_PROGRESSION_UPDATE, null);
            SerializeProgression();
        }

        /// <summary>
        /// Deferred, so each of the two update methods enumerates it again.
        /// </summary>
        private IEnumerable<string> GetCurrentActiveStories() => progression.ActiveMainStories().Select(poiData => poiData.Narrative);

        private void UpdateNewStories(IEnumerable<string> currentActiveStories)
        {
            var activeStoryNarrativeIds = ActiveStoryNarrativeIds;
            // Except yields distinct ids not already in the active list.
            var newStoryIds = currentActiveStories.Except(activeStoryNarrativeIds);
            NewStoryNarrativeIdsToCheck.AddRange(newStoryIds);
        }

        private void UpdateActiveStories(IEnumerable<string> currentActiveStories)
        {
            // The source sequence does not read this list, so clearing it first leaves the source
            // intact.
            ActiveStoryNarrativeIds.Clear();
            ActiveStoryNarrativeIds.AddRange(currentActiveStories);
        }

        private void OnNarrativeFinished(string narrativeId)
        {
            // Unknown ids and non-main narratives are ignored.
            if (IsStory(narrativeId))
            {
                AddCompletedStory(narrativeId);
                RemoveNewStory(narrativeId);
                SerializeProgression();
            }
        }

        private void AddCompletedStory(string narrativeId)
        {
            // Prevents duplicate entries and repeat messages.
            if (!CompletedStoryNarrativeIdsToMark.Contains(narrativeId))
            {
                CompletedStoryNarrativeIdsToMark.Add(narrativeId);
                TypedNetworkMessage<string>.Send(ENetworkMessageType.STORY_PROGRESSION_NARRATIVE_ADD, narrativeId);
            }
        }

        private bool IsStory(string narrativeId)
        {
            var stories = campaignDataTable.POIsByNarrativeID;
            return stories.TryGetValue(narrativeId, out var poiAndCustomization) && poiAndCustomization.IsMain;
        }
    }
}
