/*
 * Holds the fixed data shown for one playable story: its POI and customization pair, character,
 * narrative, photo and the player's step progress, all set once in the constructor. The subclasses
 * add no members; they let callers tell main, TLEStory, customization and coming-soon stories
 * apart by type. TLEStory derives from MainStory, so a MainStory type test also matches it.
 */
using Game.DataTables;

namespace Game
{
    /// <summary>
    /// The story object contain the information about the story, the playable scene. It's basically a structure
    /// filled by the data in the <see cref="PoiData"/>, <see cref="CharacterData"/> and the specific infoemation
    /// related to the user (such as it's progression).
    /// </summary>
    public abstract class Story
    {
        public POIAndCustomization POIAndCustomization { get; }
        public CharacterData Character { get; }
        public string NarrativeId { get; }
        public string PhotoPath { get; }
        public bool Unlocked { get; }
        public int CurrentStep { get; }
        public int TotalStep { get; }
        /// <summary>
        /// A story that is unlocked with 3 of 5 steps done is in progress; 5 of 5, or a total of 0,
        /// is not.
        /// </summary>
        public bool IsInProgress => Unlocked && TotalStep > 0 && TotalStep > CurrentStep;

        public Story(POIAndCustomization poiAndCustomization, CharacterData character, string narrativeId, string photoPath, bool unlocked, int currentStep, int totalStep)
        {
            POIAndCustomization = poiAndCustomization;
            Character = character;
            NarrativeId = narrativeId;
            PhotoPath = photoPath;
            Unlocked = unlocked;
            CurrentStep = currentStep;
            TotalStep = totalStep;
        }
    }

    public class MainStory : Story
    {
        public MainStory(POIAndCustomization poiAndCustomization, CharacterData character, string narrativeId, string photoPath, bool unlocked, int currentStep, int totalStep) : base(
            poiAndCustomization, character, narrativeId, photoPath, unlocked, currentStep, totalStep)
        {
        }
    }

    public class TLEStory : MainStory
    {
        public TLEStory(POIAndCustomization poiAndCustomization, CharacterData character, string narrativeId, string photoPath, bool unlocked, int currentStep, int totalStep) : base(
            poiAndCustomization, character, narrativeId, photoPath, unlocked, currentStep, totalStep)
        {
        }
    }

    public class CustomizationStory : Story
    {
        public CustomizationStory(POIAndCustomization poiAndCustomization, CharacterData character, string narrativeId, string photoPath, bool unlocked, int currentStep, int totalStep) : base(
            poiAndCustomization, character, narrativeId, photoPath, unlocked, currentStep, totalStep)
        {
        }
    }

    public class ComingSoonStory : Story
    {
        /// <summary>
        /// Placeholder with no character, narrative or photo, locked and with zero steps, so
        /// IsInProgress is false.
        /// </summary>
        public ComingSoonStory(POIAndCustomization comingSoonPoi) : base(comingSoonPoi, null, null, null, false, 0, 0)
        {
        }
    }
}
