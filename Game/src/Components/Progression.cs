/*
 * Answers progression queries over the campaign: which main stories are active or coming next,
 * whether narratives are unlocked or completed, which island to load, and which characters are
 * unlocked. References to global components are cached once in OnStart, and most queries read
 * those fields, so OnStart must run before they are called. Every story object comes from one
 * private CreateStory path that gathers unlock state, phase progress and a photo path, then picks
 * TLEStory, MainStory or CustomizationStory. Completion is judged from the saved step reported by
 * NarrativeMode: a narrative is done when its saved step has no next step, and a final photo-shoot
 * step also needs a saved photo.
 */
namespace Game.Components
{
    using System.Collections.Generic;
    using System.Linq;
    using DataTables;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Util;
    using Inventories;
    using Levels;
    using Narrative;
    using Rewards;
    using SideProgress;
    using static DataTables.CampaignDataTable;

    /// <summary>
    /// Apart from the cached references, its only state is UncheckedStoryRewards, which this class
    /// itself never fills or reads; every other answer is derived on each call from tables and
    /// global components.
    /// </summary>
    [Component("Components/Progression")]
    [Aspects(typeof(GlobalFastAccessAspect))]
    public class Progression : Component
    {
        /// <summary>
        /// Stories awarded but not yet shown.
        /// </summary>
        public List<IReward> UncheckedStoryRewards { get; } = new List<IReward>();

        // Global components, fast access
        private Campaign                campaign;
        /// <summary>
        /// These fields stay null until OnStart assigns them.
        /// </summary>
        private CampaignDataTable       campaignDataTable;
        private QuestManager            questManager;
        private CharacterDataTable      characterDataTable;
        private PlayerSave              playerSave;
        private Inventory               inventory;

        /// <summary>
        /// Unlike the fields above, this is looked up again on every access.
        /// </summary>
        private NarrativeDataTable narrativeDataTable => World.GetGlobalComponent<NarrativeDataTable>();
        
        /// <summary>
        /// Caches the global components; calling ActiveMainStories or GetLocationToLoad before this
        /// would dereference null fields.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // Fast global components
            campaign                = World.GetGlobalComponent<Campaign>();
            campaignDataTable       = World.GetGlobalComponent<CampaignDataTable>();
            questManager            = World.GetGlobalComponent<QuestManager>();
            characterDataTable      = World.GetGlobalComponent<CharacterDataTable>();
            playerSave              = World.GetGlobalComponent<PlayerSave>();
            inventory               = World.GetGlobalComponent<Inventory>();
        }


        /// <summary>
        /// Skips TLEPOI entries and keeps POIs whose narrative Campaign reports as in progress; the
        /// query is lazy, so it is re-evaluated on each enumeration and its order follows the POIs
        /// dictionary's enumeration order.
        /// </summary>
        public IEnumerable<PoiData> ActiveMainStories() => campaignDataTable.POIs.Values.Where(poiData => poiData.Type != PoiType.TLEPOI && campaign.IsNarrativeInProgress(poiData.Narrative));
        /// <summary>
        /// Returns null when no main story is in progress; which story counts as next depends on
        /// the dictionary order above.
        /// </summary>
        public PoiData NextActiveMainStory() => ActiveMainStories().FirstOrDefault();

        /// <summary>
        /// Lazy, so each enumeration builds fresh MainStory objects.
        /// </summary>
        public IEnumerable<MainStory> CreateActiveMainStories() => ActiveMainStories().Select(poiData => CreateMainStory(poiData));
        public IEnumerable<MainStory> CreateComingStories()
        {
            var comingPois = new List<PoiData>();

            // Only POIs on an island location are followed; if the POI is on no island, nothing is
            // added. Direct successors are taken from the whole POI table, then the island's own
            // POIs are added in rounds until a round finds nothing new. Example: B is unlocked by
            // A, C by B and D by C, with C and D on A's island; the rounds add [B], then [C], then
            // [D], then an empty round ends the loop.
            void AddComingPois(PoiData poiData)
            {
                var poiLocation = campaignDataTable.Locations.Where(loc => loc.Type == LocationType.Island).FirstOrDefault(loc => loc.Pois.Any(poi => poi.POI == poiData.POI));
                if (poiLocation != null)
                {
                    // Except keeps POIs from being added twice when several active stories share
                    // successors.
                    comingPois.AddRange(campaignDataTable.POIs.Values.Where(poi => poi.UnlockBy.Any(unlock => unlock == poiData.POI)).Except(comingPois));
                    List<PoiData> moreComingPois = comingPois;
                    do
                    {
                        // On the first pass moreComingPois is the whole collected list, and
                        // afterwards only the previous round's batch; Except against everything
                        // collected guarantees the loop ends, since the island has finitely many
                        // POIs.
                        moreComingPois = poiLocation.Pois.Where(poi => poi.UnlockBy.Any(unlock => moreComingPois.Any(disabled => unlock == disabled.POI))).Except(comingPois).ToList();
                        comingPois.AddRange(moreComingPois);
                    } while (moreComingPois.Any());
                }
            }

            var activeStories = ActiveMainStories();
            // Count enumerates the lazy query once, and the foreach enumerates it again.
            if (activeStories.Count() > 0)
            {
                foreach (var poiData in activeStories)
                {
                    AddComingPois(poiData);
                }
            }
            else
            {
                // With no main story in progress, the chain starts from the last finished main
                // narrative's POI.
                AddComingPois(campaign.LastFinishedMainNarrativePoiData());
            }

            var config = World.GetGlobalComponent<ConfigDataTable>().Config;
            // LimitTeasers drops any coming POI whose name appears in campaign.DisabledPois.
            if (config.LimitTeasers)
                comingPois = comingPois.Where(poi => campaign.DisabledPois.None(dPoi => dPoi.POI == poi.POI)).ToList();

            // As an iterator, none of the work above runs until the result is first enumerated.
            foreach (var poi in comingPois)
            {
                yield return CreateMainStory(poi);
            }
        }

        /// <summary>
        /// Index 0 sends CreateStory down its main or TLE branch; any other index yields a
        /// CustomizationStory.
        /// </summary>
        public MainStory CreateMainStory(PoiData poi) => (MainStory)CreateStory(poi, 0);
        public CustomizationStory CreateCustomizationStory(PoiData poi, int customizationIndex) => (CustomizationStory)CreateStory(poi, customizationIndex);

        /// <summary>
        /// Accepts a "name:index" string and returns null when no location contains a POI of that
        /// name.
        /// </summary>
        public Story CreateStory(string poiAndCustomization)
        {
            var (poi, customizationIndex) = SplitPOINameAndCustomizationIndex(poiAndCustomization);
            var poiData = FindPOI(poi);
            if (poiData == null)
                return null;

            return CreateStory(poiData, customizationIndex);
        }

        private Story CreateStory(PoiData poi, int customizationIndex)
        {
            // POIAndCustomization decides which narrative and character the story uses for this
            // index; if the character ID is absent from the table, character stays null.
            var narrativeAndCharacterID = new POIAndCustomization(poi, customizationIndex);
            var narrativeID         = narrativeAndCharacterID.NarrativeID;
            var characterID         = narrativeAndCharacterID.CharacterID;
            World.GetGlobalComponent<CharacterDataTable>().Characters.TryGetValue(characterID, out var character);

            string photoFilePath = null;

            // A story counts as unlocked when its narrative is completed or Campaign reports it
            // unlocked.
            var storyUnlocked   = IsStoryUnlocked(narrativeID);
            var phase           = 0;
            var phaseMax        = 0;

            // Only completed narratives get a photo path; it stays null otherwise.
            if (IsNarrativeCompleted(narrativeID))
            {
                photoFilePath = NarrativePhotoData.GetPhotoPathForNarrativeId(narrativeID);
            }
            // Phase and phaseMax stay 0 unless Campaign reports the narrative unlocked.
            if (campaign.IsPoiNarrativeUnlocked(narrativeID))
            {
                (phase, phaseMax) = campaign.GetNarrativeProgress(narrativeID);
            }

            // Index 0 is the POI's own story, split by POI type; any other index is a
            // customization story.
            if (customizationIndex == 0)
            {
                if (poi.Type == PoiType.TLEPOI)
                {
                    return new TLEStory(
                        narrativeAndCharacterID,
                        character,
                        narrativeID,
                        photoFilePath,
                        storyUnlocked,
                        phase,
                        phaseMax
                    );
                }
                else
                {
                    return new MainStory(
                        narrativeAndCharacterID,
                        character,
                        narrativeID,
                        photoFilePath,
                        storyUnlocked,
                        phase,
                        phaseMax
                    );
                }
            }
            else
            {
                return new CustomizationStory(
                    narrativeAndCharacterID,
                    character,
                    narrativeID,
                    photoFilePath,
                    storyUnlocked,
                    phase,
                    phaseMax
                );
            }
        }

        /// <summary>
        /// Remaining story points are the count until the current level minus the
        /// DelayedActionPoint balance. Example: count 10, balance 4 and cost 5 give 6 &gt;= 5, so
        /// true; a balance of 6 gives 4, so false.
        /// </summary>
        public bool IsInDynamicVoidSection()
        {
            var levelManager = World.GetGlobalComponent<LevelManager>();
            var economy = World.GetGlobalComponent<Economy>();
            var config = World.GetGlobalComponent<ConfigDataTable>().Config;
            var actionPointsUntilNextLevel = economy.GetBalance(CurrencyType.DelayedActionPoint);
            var actionPointsInStoryLeft = levelManager.ActionPointCountUntilCurrentLevel() - actionPointsUntilNextLevel;
            return actionPointsInStoryLeft >= config.AvailableActionPointCost;
        }

        /// <summary>
        /// True only when a next main level exists, it has a reward pool entry, and no reward in
        /// that pool has the ActionPoint currency name as its Id; an empty pool therefore also
        /// yields true.
        /// </summary>
        public bool IsInStaticVoidSection()
        {
            LevelManager levelManager = World.GetGlobalComponent<LevelManager>();
            if (levelManager.HasNextLevel(LevelType.Main))
            {
                LevelData nextMainLevelData = levelManager.GetNextLevelData(LevelType.Main);
                
                LevelDataTable levelProgressionDataTable = World.GetGlobalComponent<LevelDataTable>();
                
                levelProgressionDataTable.RewardPools.TryGetValue(nextMainLevelData, out List<RewardPoolData> rewards);
                if (rewards != null)
                {
                    return rewards.None(reward => reward.Id == CurrencyType.ActionPoint.ToString());
                }
            }
            return false;
        }

        public bool IsStoryUnlocked(string narrativeId) => IsNarrativeCompleted(narrativeId) || campaign.IsPoiNarrativeUnlocked(narrativeId);

        /// <summary>
        /// Scans active main stories in order from the saved step, or the first step when none is
        /// saved, up to the first ActionPrompt step. The first narrative that has one decides the
        /// result, and later narratives are not checked. Example: a prompt costing 3 returns true
        /// for 3 points and false for 2.
        /// </summary>
        public bool CanProgressInStoryWithActionPoints(long actionPoints)
        {
            NarrativeDataTable narrativeDataTable = World.GetGlobalComponent<NarrativeDataTable>();
            List<NarrativeTable> narrativesTables = ActiveMainStories()
                .Select(poiData => poiData.Narrative)
                .Select(narrativeId => narrativeDataTable.GetNarrativeTable(narrativeId))
                .ToList();
            foreach (NarrativeTable narrativeTable in narrativesTables)
            {
                // The returned value is a step ID within the narrative, not a narrative ID.
                string narrativeId = World.GetGlobalComponent<NarrativeMode>().GetSavedNarrativeProgress(narrativeTable.NarrativeId);
                if (narrativeId == null)
                {
                    narrativeId = narrativeTable.Steps.FirstOrDefault()?.Id;
                }
                // The scan includes the current step itself.
                int index = narrativeTable.Steps.IndexOf(narrativeTable.StepsByID[narrativeId]);
                for (int i = index; i < narrativeTable.Steps.Count; ++i)
                {
                    var narrativeStep = narrativeTable.Steps[i];
                    if (narrativeStep.Type == NarrativeStepType.ActionPrompt)
                    {
                        return narrativeStep.ActionPointCost <= actionPoints;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A pending TLE island wins once, because its flag is reset here, so the next call falls
        /// back. Otherwise the first island in table order with an unfinished POI narrative is
        /// chosen. If every island is finished, the last island is chosen; at least one island must
        /// exist, because Last throws on an empty list.
        /// </summary>
        public LocationData GetLocationToLoad()
        {
            LocationData location = null;
            SideProgressNarrative sideProgressNarrative = World.GetGlobalComponent<SideProgressNarrative>();
            SideProgressManager   sideProgressManager   = World.GetGlobalComponent<SideProgressManager>();
            var islands = campaignDataTable.Locations.Where(l => l.Type == LocationType.Island).ToList();

            if (sideProgressNarrative.ShouldLoadTLEIsland && sideProgressManager.ActiveEventLocation != null)
            {
                location = sideProgressManager.ActiveEventLocation;
                sideProgressNarrative.ResetShouldLoadTLEIsland();
            }
            else
            {
                foreach (LocationData island in islands)
                {
                    bool locationHasUnfinishedStories = island.Pois.Any(poi => !IsNarrativeCompleted(poi.Narrative));
                    if (locationHasUnfinishedStories)
                    {
                        location = island;
                        break;
                    }
                }
            }
            if (location == null)
            {
                location = islands.Last();
            }
            return location;
        }

        /// <summary>
        /// A null or empty ID counts as not completed, as does a narrative with no saved progress.
        /// </summary>
        public bool IsNarrativeCompleted(string narrativeId)
        {
            bool completed = false;
            if (!string.IsNullOrEmpty(narrativeId))
            {
                NarrativeTable narrativeTable = narrativeDataTable.GetNarrativeTable(narrativeId);
                NarrativeStep narrativeProgress = GetNarrativeProgress(narrativeTable);
                bool reachedEndOfNarrative = narrativeProgress != null && narrativeTable.NextStep(narrativeProgress) == null;
                if (reachedEndOfNarrative)
                {
                    // For a final photo-shoot step of either kind, completion also requires a
                    // non-null saved photo entry for this narrative ID.
                    if (narrativeProgress.Type == NarrativeStepType.PhotoShoot || narrativeProgress.Type == NarrativeStepType.TLEPhotoShoot)
                    {
                        var narrativeMode = World.GetGlobalComponent<NarrativeMode>();
                        if (narrativeMode == null)
                            return false;

                        return narrativeMode.SaveData.NarrativePhotos.TryGetValue(narrativeId, out var narrativePhotoData) && narrativePhotoData != null;
                    }
                    else
                    {
                        completed = true;
                    }
                }
            }
            return completed;
        }

        /// <summary>
        /// Returns null when NarrativeMode is missing or nothing is saved. A saved ID that
        /// StepsByID does not contain falls back to the first step, so it reads as progress at the
        /// start rather than none.
        /// </summary>
        public NarrativeStep GetNarrativeProgress(NarrativeTable narrativeTable)
        {
            var narrativeMode = World.GetGlobalComponent<NarrativeMode>();
            if (narrativeMode == null)
                return null;

            string narrativeId = narrativeMode.GetSavedNarrativeProgress(narrativeTable.NarrativeId);
            NarrativeStep narrativeProgress = null;
            if (!string.IsNullOrEmpty(narrativeId))
            {
                narrativeTable.StepsByID.TryGetValue(narrativeId, out narrativeProgress);
                if (narrativeProgress == null)
                {
                    narrativeProgress = narrativeTable.Steps.FirstOrDefault();
                }
            }
            return narrativeProgress;
        }

        /// <summary>
        /// Always yields the main story first, then customization 1 and 2 only when their narrative
        /// names are non-empty.
        /// </summary>
        public IEnumerable<Story> EnumeratePOIStories(PoiData poiData)
        {
            characterDataTable.Characters.TryGetValue(poiData.MainCharacter, out var mainCharacter);

            yield return CreateMainStory(poiData);

            if (!string.IsNullOrEmpty(poiData.CustomizationNarrative1))
            {
                yield return CreateCustomizationStory(poiData, 1);
            }

            if (!string.IsNullOrEmpty(poiData.CustomizationNarrative2))
            {
                yield return CreateCustomizationStory(poiData, 2);
            }
        }

        /// <summary>
        /// Splits at the last colon, so earlier colons stay in the name. Examples: "A:2" gives
        /// ("A", 2), "A:x" gives ("A", 0), and "A" gives ("A", 0).
        /// </summary>
        private (string poi, int customizationIndex) SplitPOINameAndCustomizationIndex(string target)
        {
            var colonIndex = target.LastIndexOf(':');
            if (colonIndex >= 0)
            {
                var poi = target.Substring(0, colonIndex);
                var customizationIndex = target.Substring(colonIndex + 1);
                
                int parsedIndex;
                if (int.TryParse(customizationIndex, out parsedIndex))
                {
                    return (poi, parsedIndex);
                }

                return (poi, 0);             
            }

            return (target, 0);
        }

        /// <summary>
        /// Searches locations in table order and returns the first POI with an exact name match, or
        /// null.
        /// </summary>
        private PoiData FindPOI(string poiName)
        {
            return campaignDataTable.Locations.SelectMany(l => l.Pois).FirstOrDefault(p => p.POI == poiName);
        }
        
        /// <summary>
        /// Picks the enabled character with the highest UnlockLevel among those at or below
        /// LevelsCompleted that the inventory shows as unlocked.
        /// </summary>
        public CharacterData GetLastUnlockedCharacter()
        {
            var result = characterDataTable.EnabledCharacters
                .Where(ch => ch.UnlockLevel <= playerSave.LevelsCompleted && ch.IsUnlockedIn(inventory))
                .MaxByOrDefault(ch => ch.UnlockLevel);

            return result;
        }

        /// <summary>
        /// Same selection as above, limited to characters with a non-empty Island.
        /// </summary>
        public CharacterData GetLastUnlockedCharacterWithAlbumPage()
        {
            var result = characterDataTable.EnabledCharacters
                .Where(ch => ch.UnlockLevel <= playerSave.LevelsCompleted && ch.IsUnlockedIn(inventory) && !string.IsNullOrEmpty(ch.Island))
                .MaxByOrDefault(ch => ch.UnlockLevel);

            return result;
        }

        /// <summary>
        /// Picks the lowest UnlockLevel among characters not yet unlocked in the inventory whose
        /// level is at or above LevelsCompleted; a character at exactly the completed count still
        /// qualifies.
        /// </summary>
        public CharacterData GetNextUnlockedCharacter()
        {
            var result = characterDataTable.EnabledCharacters
                .Where(ch => ch.UnlockLevel >= playerSave.LevelsCompleted && !ch.IsUnlockedIn(inventory))
                .MinByOrDefault(ch => ch.UnlockLevel);

            return result;
        }
    }
}
