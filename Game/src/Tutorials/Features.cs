/*
 * Answers whether game features are available yet, mostly from tutorial progress held by the
 * global TutorialManager. Each instance property has the same shape: when
 * TutorialManager.EnableTutorial is false the feature is on; otherwise it waits for a given
 * tutorial to be started or finished, or for an inventory or save condition. The static methods
 * instead read compliance restrictions and CRM game config from the CaptainPlanet system, falling
 * back to false or to the Singular flag when a config tag is absent.
 */
using System.ComponentModel;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils;
using Game.DataTables;
using Newtonsoft.Json.Linq;
using CaptainPlanetInstance = Ixtarex.CaptainPlanet.CaptainPlanet;
using Game.Inventories;
using Game.Narrative;
using Game.Scripts.Events;

namespace Game.Tutorials
{
    [Component(PoolName = "Tutorial/Features", Global = false)]
    public class Features : Component
    {
        private TutorialManager TutorialManager => World.GetGlobalComponent<TutorialManager>();

        // Utils
        public bool IsPhotoWallEnabled(NarrativeMode narrativeMode)
        {
            // With tutorials on, the photo wall depends only on the narrative mode's HasPhoto.
            return !TutorialManager.EnableTutorial || narrativeMode.HasPhoto();
        }

        // Properties
        [Browsable(true)]
        public bool IsCharacterProgressEnabled => !TutorialManager.EnableTutorial || TutorialManager.IsTutorialFinished("CharacterSkillTutorial");
        [Browsable(true)]
        public bool IsTaskListEnabled => !TutorialManager.EnableTutorial || TutorialManager.IsTutorialFinished("CharacterSkillTutorial");
        [Browsable(true)]
        public bool IsAlbumEnabled => !TutorialManager.EnableTutorial || CharacterDataTable.Characters["C_Minnie"].IsUnlockedIn(Inventory);
        /// <summary>
        /// This is false only when tutorials are on, GoldTutorial has neither started nor finished,
        /// IsGoldEnabledAfterLevel is false, and fewer than four levels are completed. For example,
        /// with those first three conditions and 3 levels completed it is false, and at 4 levels it
        /// becomes true.
        /// </summary>
        [Browsable(true)]
        public bool IsGoldEnabled => !(TutorialManager.EnableTutorial && !TutorialManager.IsTutorialStarted("GoldTutorial") && !TutorialManager.IsGoldEnabledAfterLevel)
            || World.GetGlobalComponent<Game.Components.PlayerSave>().LevelsCompleted >= 4;

        [Browsable(true)]
        public bool AreQuestsEnabled => !TutorialManager.EnableTutorial || TutorialManager.IsTutorialStarted("QuestsTutorial");
        /// <summary>
        /// This ignores EnableTutorial: it is true when no tutorial is running, or when the running
        /// one has the ID CharacterProgressTutorial.
        /// </summary>
        [Browsable(true)]
        public bool IsActionPointReminderEnabled => TutorialManager.CurrentTutorial == null || TutorialManager.CurrentTutorial.ID == "CharacterProgressTutorial";
        [Browsable(true)]
        public bool ArePoiNotificationsEnabled => !TutorialManager.EnableTutorial || TutorialManager.IsTutorialFinished("FirstCharacterUnlockTutorial");
        [Browsable(true)]
        public bool IsDailyLoginEnabled => !TutorialManager.EnableTutorial || TutorialManager.IsHardTutorialEnded();
        private DataTables.CharacterDataTable CharacterDataTable => World.GetGlobalComponent<DataTables.CharacterDataTable>();
        private Inventory Inventory => World.GetGlobalComponent<Inventory>();
        private static CaptainPlanetInstance CaptainPlanet => GameApplication.Instance.GetSystem<CaptainPlanetInstance>();

        public static bool IsSNSAllowed()
        {
            return !CaptainPlanet.IsRestrictionPresent(CaptainPlanetInstance.CompliancyRestriction.FORBID_SOCIAL_FEATURES);
        }

        public static bool IsSingularEnabled()
        {
            // Each null-conditional step yields null when the config or the Singular tag is
            // missing, and the final ?? turns that into false.
            return CaptainPlanet.CrmGameConfig?["Singular"]?.SafeGetBool("Enable", false) ?? false;
        }
        
        public static bool IsUserUnderageForDidomi()
        {
            var isConsentRefused = CaptainPlanet.CrmGameConfig?["didomi_disagree_all"]?.SafeGetBool("Enable", false) ?? false;
            var isInEu = GameApplication.Instance.GetSystem<CaptainPlanetInstance>().IsRestrictionPresent(CaptainPlanetInstance.CompliancyRestriction.FORBID_ADS);

            return isConsentRefused && isInEu;
        }
        
       public static bool IsTrackingAuthorizationEnabled()
       {
            if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.iOS)
            {
                return false;
            }
            
            // The ?? fallback applies only when the config or the TrackingAuthorization tag is
            // missing. A tag that is present decides the result, even when its Enable is false.
            return CaptainPlanet.CrmGameConfig?["TrackingAuthorization"]?.SafeGetBool("Enable", false)
                ?? IsSingularEnabled();
        }
        
        public static bool IsGoogleDisclaimerEnabled()
        {
            var crmTag = CaptainPlanet.CrmGameConfig?["GoogleDisclaimer"];

            if (crmTag is not null)
            {
                return crmTag.SafeGetBool("Enable", false);
            }
            
           // Without a GoogleDisclaimer tag, the disclaimer is enabled exactly when Singular is
           // disabled.
           return !IsSingularEnabled();
        }
    }
}
