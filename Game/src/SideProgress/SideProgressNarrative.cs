/*
 * Runs the side-progress event story on the campaign map. The current point of interest is the
 * first point in the current location whose narrative is not completed. The last point is treated
 * as the end scene and as the fallback. The code decides whether the current point's story may
 * start and asks NarrativeMode to activate it. It also keeps one point's mesh visible and snaps
 * the camera to a CameraSnapper under that mesh. A scene-load subscription, held from OnStart to
 * OnStop, records whether the loaded level is a side-progress event. Global components are fetched
 * from World on each access.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.Components.CampaignMap;
using Game.DataTables;
using Game.Levels;
using Game.Narrative;
using Game.Online;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Poi = Game.Components.CampaignMap.Locations.Poi;

namespace Game.SideProgress
{
    public class SideProgressNarrative : Component, IFastAccess
    {
        [Debug("Events")]
        public static bool DisableForcedStory { get; set; } = false;

        [Debug("Events")]
        public static bool CanProgressTLENarrativeOffline { get; set; } = false;
        public bool ForceStoriesUntilPhotoShoot { get; set; } = false;
        public bool ShouldLoadTLEIsland { get; private set; } = false;

        /// <summary>
        /// True when the offline debug override is off and the online component reports any status
        /// other than ONLINE.
        /// </summary>
        public bool ShouldBlockTLE => !CanProgressTLENarrativeOffline && World.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE;

        private LevelManager levelManager => World.GetGlobalComponent<LevelManager>();
        private MainMenuLogic mainMenuLogic => World.GetGlobalComponent<MainMenuLogic>();
        private Campaign campaign => World.GetGlobalComponent<Campaign>();
        private Components.Progression progression => World.GetGlobalComponent<Components.Progression>();
        private Economy economy => World.GetGlobalComponent<Economy>();

        public override void OnStart()
        {
            levelManager.SceneLoaded += SceneLoaded;
        }

        public override void OnStop()
        {
            levelManager.SceneLoaded -= SceneLoaded;
        }

        private void SceneLoaded(object sender, SceneLoadEventArgs args)
        {
            // Level loads without LevelInfo leave the flag as it was.
            if (args.LevelInfo != null)
            {
                ShouldLoadTLEIsland = args.LevelInfo.Type == LevelType.SideProgressEvent;
            }
        }

        public void ResetShouldLoadTLEIsland() => ShouldLoadTLEIsland = false;

        /// <summary>
        /// Returns false when the story is blocked or needs an action point the player lacks.
        /// Otherwise it returns whatever TryToActivateStory reports.
        /// </summary>
        public bool CanContinueStory()
        {
            Poi poiToLoad = GetCurrentPOI();
            if (IsStoryBlocked(poiToLoad))
            {
                return false;
            }
            else if (CanStartStory(poiToLoad))
            {
                return StartNarrative(poiToLoad);
            }
            return false;
        }

        private bool CanStartStory(Poi poiToLoad)
        {
            // A narrative without a photo shoot can always start. One with a photo shoot needs a
            // SideProgressActionPoint balance above zero.
            return !campaign.NarrativeContainsPhotoShoot(poiToLoad.POIData.Narrative) || economy.GetBalance(CurrencyType.SideProgressActionPoint) > 0;
        }

        private bool IsStoryBlocked(Poi poiToLoad)
        {
            SideProgressManager sideProgressManager = World.GetGlobalComponent<SideProgressManager>();
            Poi lastPOI = mainMenuLogic.Map.CurrentLocation.Pois.Last();
            // Blocked when there is no current point, or when it is the last point, meaning every
            // earlier narrative is done and only the end scene remains. Also blocked while the
            // active event has no completed levels.
            return !(poiToLoad != null && poiToLoad != lastPOI) || sideProgressManager.ActiveEvent.LevelsCompleted < 1;
        }

        public bool StartNarrative(Poi poiToLoad)
        {
            NarrativeMode narrativeMode = World.GetGlobalComponent<NarrativeMode>();
            // Only NarrativeID is read from this wrapper, which is built with zero and false.
            var data = new POIAndCustomization(poiToLoad.POIData, 0, false);

            return narrativeMode.TryToActivateStory(data.NarrativeID);
        }

        /// <summary>
        /// Works on data-table rows rather than map points. Unlike GetCurrentPOI, it also scans the
        /// last point and returns null once every narrative is completed.
        /// </summary>
        internal CampaignDataTable.PoiData GetCurrentPOIForLocation(CampaignDataTable.LocationData location)
        {
            foreach (var poi in location.Pois)
            {
                if (!progression.IsNarrativeCompleted(poi.Narrative))
                {
                    return poi;
                }
            }

            return null;
        }

        /// <summary>
        /// Skips the blocked and action-point checks, hides every other point, and starts the
        /// current point's story.
        /// </summary>
        public bool ForceContinueStory()
        {
            Poi poiToLoad = GetCurrentPOI();
            DisablePOIs(poiToLoad);
            return StartNarrative(poiToLoad);
        }

        public void DisablePOIs(Poi exception = null)
        {
            foreach (Poi poi in mainMenuLogic.Map.CurrentLocation.Pois)
            {
                // Compares references. With no exception given, every mesh in the location is
                // disabled.
                if (exception == poi)
                {
                    exception.CurrentPoiMeshObject.Enabled = true;
                    continue;
                }
                poi.CurrentPoiMeshObject.Enabled = false;
            }
        }

        private Poi GetCurrentPOI()
        {
            List<Poi> pois = mainMenuLogic.Map.CurrentLocation.Pois;
            // Only points before the last are scanned. With four points and the first two
            // completed, the third is returned. With the first three completed, the loop finds
            // nothing and the fourth point is returned.
            foreach (Poi poi in pois.Take(pois.Count - 1))
            {
                if (!progression.IsNarrativeCompleted(poi.POIData.Narrative))
                {
                    return poi;
                }
            }
            
            return pois.Last();
        }

        public CameraComponent FindActiveTLECamera(Poi poi)
        {
            if (poi != null)
            {
                CameraSnapper cameraSnapper = poi.CurrentPoiMeshObject.GetComponentInChildren<CameraSnapper>();
                CameraComponent cameraComponent;
                // The camera component must sit on the same object as the snapper. Otherwise the
                // result is null and callers leave the camera alone.
                if (cameraSnapper != null && (cameraComponent = cameraSnapper.GetComponent<CameraComponent>()) != null)
                {
                    return cameraComponent;
                }
            }
            return null;
        }

        public void SpendTLEActionPoint()
        {
            // Spends one point, the currency that CanStartStory checks before a photo-shoot
            // narrative may start.
            economy.Spend(CurrencyType.SideProgressActionPoint, 1, false, null);
        }

        public void SwitchToTLECamera(Poi poi = null)
        {
            CameraComponent tleCamera = FindActiveTLECamera(poi ?? GetCurrentPOI());
            if (tleCamera != null)
            {
                CameraBrain cb = mainMenuLogic.CameraBrain;
                // Runs only when a camera was found: the camera is frozen under the TLE control
                // type, then snapped.
                cb.FreezeCamera(true, CameraBrain.ControlType.TLE);
                cb.SnapCamera(tleCamera);
            }
        }

        public void ShowOnlyActivePOI()
        {
            Poi poi = GetCurrentPOI();
            if (poi != null)
            {
                poi.CurrentPoiMeshObject.Enabled = true;
                DisablePOIs(poi);
            }
        }

        public void ShowEndScene()
        {
            // The last point is the end scene. It is shown and framed whatever the narrative
            // progress.
            Poi poi = mainMenuLogic.Map.CurrentLocation.Pois.Last();
            DisablePOIs(poi);
            poi.CurrentPoiMeshObject.Enabled = true;
            SwitchToTLECamera(poi);
        }

        public Poi ShowOnlyPOI(string narrativeId)
        {
            // Enables the point tied to the given narrative, hides all others, and hands the point
            // back to the caller.
            Poi poi = mainMenuLogic.Map.FindPoiByNarrative(narrativeId);
            poi.CurrentPoiMeshObject.Enabled = true;
            DisablePOIs(poi);
            return poi;
        }

        public bool AllNarrativesCompleted(CampaignDataTable.LocationData activeEventLocation)
        {
            if (activeEventLocation == null)
            {
                return false;
            }

            // Only points before the last count, matching GetCurrentPOI, so the end scene's own
            // narrative is not checked.
            List<CampaignDataTable.PoiData> pois = activeEventLocation.GetPOIsExceptLast();
            foreach (var poi in pois)
            {
                if (!progression.IsNarrativeCompleted(poi.Narrative))
                {
                    return false;
                }
            }
            return true;
        }

        public void EnableActivePOI(Game.Components.CampaignMap.Map m)
        {
            // Unsubscribes itself, so each subscription sets up the map once. The map argument is
            // not read.
            this.World.GetGlobalComponent<EventManager>().MainMenuMapCreated -= EnableActivePOI;
            SetupPOI();
        }

        public void SetupPOI()
        {
            // The current point is made visible and the others hidden before the camera is snapped
            // to that point.
            ShowOnlyActivePOI();
            SwitchToTLECamera();
        }
    }
}
