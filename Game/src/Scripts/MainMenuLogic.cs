/*
 * Main menu component that ties audio to the loaded save, moves the campaign camera, starts
 * narratives on points of interest and decides whether the game may start. OnStart hooks
 * StartAudio to the save-loaded event, so audio follows each save as it loads. StartNarrativeOnPOI
 * switches the map location before it activates a story. CanStartGame runs its checks in a fixed
 * order and leaves the first failure's code in FailureReason.
 */
using Game.Components;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Game.DataTables;
using Game.Narrative;
using Game.SaveData;
using Game.Store;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Game.Scripts
{
    /// <summary>
    /// Stores all the game objects and componets required for the menu
    /// </summary>
    [Ixtarex.Engine.Component("Scripts/Main menu logic")]
    public class MainMenuLogic : Ixtarex.Engine.Component
    {
        public static bool IsLoading { get; set; } = false;

        private const string referencesCategory = "References";
        
        [Category(referencesCategory)]
        public Map Map { get; set; }

        [Category(referencesCategory)]
        public CampaignCamera CampaignCamera { get; set; }
        
        [Category(referencesCategory)]
        public CameraBrain CameraBrain { get; set; }

        /// <summary>
        /// Holds the code from the last failing CanStartGame check; a passing call does not clear
        /// it, so read it only after a false result.
        /// </summary>
        public string FailureReason { get; private set; }

        /// <summary>
        /// Looks up the child named RecreateMissingPhotos on every access and yields null when that
        /// child is absent.
        /// </summary>
        public RecreateNarrativePhoto RecreateNarrativePhoto => World.Root.GetChildByName("RecreateMissingPhotos")?.GetComponent<RecreateNarrativePhoto>();

        /// <inheritdoc />
        public override void OnStart()
        {
            // The subscription stays in place, so StartAudio runs on every later save load, not
            // only the first.
            World.GetGlobalComponent<PlayerSaveStorage>().OnSaveLoaded += () => StartAudio();
            PassThroughPostProcess passThru = World.GetGlobalComponent<PassThroughPostProcess>();
            if (passThru != null)
                passThru.Enabled = true;
        }

        /// <summary>
        /// Start audio setup from Save Data
        /// </summary>
        private void StartAudio()
        {
            AudioGlobalActorComponent audio = World.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audio != null)
            {
                PlayerSaveData save = World.GetGlobalComponent<PlayerSave>().SaveData;
                // Each flag picks one of a pair of named audio actions; for example IsMusicEnabled
                // false starts music_off.
                audio.StartAction(save.IsMusicEnabled ? "music_on" : "music_off");
                audio.StartAction(save.IsSfxAmbEnabled ? "sfx_amb_on" : "sfx_amb_off");
            }
        }

        public void AnimateCameraTo(string narrativeID) =>
            CampaignCamera.AnimateTo(Map.FindPoiByNarrative(narrativeID).POINode.WorldPosition);

        public async Task<bool> StartNarrativeOnPOI(POIAndCustomization poiAndCustomization, string forcedNarrativeID)
        {
            // The location switch is awaited first and still happens when the story then fails to
            // activate.
            await Map.TrySwitchLocationWithClouds(poiAndCustomization.POI);
            
            // A non-null forcedNarrativeID overrides the POI's own narrative.
            string story = forcedNarrativeID ?? poiAndCustomization.NarrativeID;
            bool result = World.GetGlobalComponent<NarrativeMode>().TryToActivateStory(story);
            if (result)
            {
                // For an InterPOI, the character's home is moved to the POI found by the activated
                // story's ID.
                if (poiAndCustomization.POI.Type == CampaignDataTable.PoiType.InterPOI)
                {
                    CharacterData character = World.GetGlobalComponent<CharacterDataTable>().Characters[poiAndCustomization.CharacterID];
                    Poi poiOnLoc = Map.FindPoiByNarrative(story);
                    Map.ReplaceCharacterHome(character, poiOnLoc);
                }
            }
            return result;
        }

        public bool CanStartGame()
        {
            if (!World.GetGlobalComponent<StoreManager>().IsLoaded)
            {
                FailureReason = "NoStore";
                return false;
            }
            
            // Every mandatory DLC must be mounted; a single unmounted entry fails the check.
            if (!DlcManager.Instance.MandatoryDlc.All(DlcManager.Instance.IsDlcMounted))
            {
                FailureReason = "NoDlc";
                return false;
            }

            PlayerSave save = World.GetGlobalComponent<PlayerSave>();
            // Banned and mandatory-update saves share one reason code; a banned save that also has
            // a version mismatch reports MandatoryUpdate, because this check comes first.
            if (save.SaveData.IsBanned || save.SaveData.IsMandatoryUpdate)
            {
                FailureReason = "MandatoryUpdate";
                return false;
            }

            if (!save.IsVersionMatch)
            {
                FailureReason = "NoVersionMatch";
                return false;
            }
            
            return true;
        }
    }
}
