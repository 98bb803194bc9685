/*
 * Loads one campaign location at a time as CurrentLocation and places character meshes on the POI
 * nodes of that location. SwitchToLocation drives a load. It disposes the old location, cancels
 * any pending load through the shared switchCancellationTokenSource and builds the new one with
 * LocationFactory. It then refreshes the shadow light and MapBounds, raises MainMenuMapCreated
 * and, once the component has started, places characters and moves the camera.
 * SwitchLocationWithClouds wraps a load in OnSwitchStarted and OnSwitchEnded, whose handlers can
 * add tasks to wait on. Character-to-node assignments live in SaveData.CharactersOnMap and are
 * sent as a network message on each change, while EventManager handlers subscribed in OnStart keep
 * placements in step with unlocks and narrative progress.
 */
using Ixtarex.Aspects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Game.DataTables;
using Game.Inventories;
using Game.Narrative;
using Game.Online;
using Game.SaveData;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Utils;
using Game.Components.PostProcess;
using static Game.DataTables.CampaignDataTable;
using Game.Components.CampaignMap.Locations;
using Game.SideProgress;
using Game.Components;

namespace Game.Components.CampaignMap
{
    /// <summary>
    /// Script to Manage the map
    /// </summary>
    [Component("Components/Map", false)]
    public class Map : PermanentComponent<MapSaveData>, IFastAccess
    {
        /// <summary>
        /// Set by UpdateBoundingBox after each completed load. It is a rectangle in the world XZ
        /// plane taken from the "BoundingBox" child of MapParent.
        /// </summary>
        public AxisBox2 MapBounds { get; private set; }
        public GameObject MapParent { get; set; }
        /// <summary>
        /// OnMapChanged is raised only when NotifySet returns true for the new value, and Dispose
        /// and OnDestroy rely on that when they clear the location.
        /// </summary>
        public Location CurrentLocation { get => currentLocation; private set { if (NotifySet(ref currentLocation, value, "CurrentLocation")) OnMapChanged?.Invoke(); } }
        private CameraBrain cameraBrain => World.GetGlobalComponent<MainMenuLogic>().CameraBrain;
        /// <summary>
        /// Reads CurrentLocation without a null check, so a location must be loaded.
        /// UpdateMainCamera checks for null before it uses this.
        /// </summary>
        public bool IsCurrentLocationIsland => CurrentLocation.LocationData.Type == LocationType.Island;
        /// <summary>
        /// Set by OnNarrativeFinished when a transport POI's narrative finishes. OnRedirectionSet
        /// clears it.
        /// </summary>
        public LocationData LocationAfterTransportStory { get; set; }
        public string RevealFxTemplate { get; set; } = "Templates/Meshes/FX/fx_map_cover.tx";
        /// <summary>
        /// Distance the reveal effect is pushed along its own Front after it has been turned toward
        /// the main camera.
        /// </summary>
        public float RevealEffectOffsetTowardsCamera { get; set; } = 100;
        /// <summary>
        /// Used when RevealParameters.EffectScale is null.
        /// </summary>
        public float RevealEffectDefaultScale { get; set; } = 1;
        /// <summary>
        /// True from the start of SwitchLocationWithClouds until after its OnSwitchEnded tasks
        /// finish, including when the switch fails or is cancelled.
        /// </summary>
        public bool IsCloudLoading { get; set; } = false;

        private const string stopAmbientSoundAction = "stop_sfx_amb_main_menu";

        public event Action OnMapChanged;
        public event Action<GameObject, GameObject> OnCharacterShown;
        /// <summary>
        /// Handlers of both switch events may add tasks to MapSwitchingEventArgs.TasksToWait.
        /// InvokeAndWaitForSwitchEvent awaits all of them before the switch goes on.
        /// </summary>
        public event Action<MapSwitchingEventArgs> OnSwitchStarted;
        public event Action<MapSwitchingEventArgs> OnSwitchEnded;

        private DataTables.CharacterDataTable characterDataTable;
        private Campaign campaign;
        private Ixtarex.VSS.AudioGlobalActorComponent audioGlobalActor;
        /// <summary>
        /// One source per load. Each new SwitchToLocation cancels the previous token, so an earlier
        /// load still in progress sees cancellation. OnStop cancels it too.
        /// </summary>
        private CancellationTokenSource switchCancellationTokenSource = null;
        private Progression progression;

        private Location currentLocation;
        private LocationFactory locationFactory;

        protected override void OnCreate()
        {
            // The factory is built once, with the MapParent value that is set at this point.
            locationFactory = new LocationFactory(World, MapParent);
            // The grayscale post effect stays on for the lifetime of the map and is turned off
            // again in OnDestroy.
            World.GetGlobalComponent<GrayoutGrayscale>().Enabled = true;
        }

        protected override void OnDestroy()
        {
            // Disposing before clearing the property lets the setter raise OnMapChanged with the
            // location already released.
            CurrentLocation?.Dispose();
            CurrentLocation = null;
            World.GetGlobalComponent<GrayoutGrayscale>().Enabled = false;
        }

        public override void OnStart()
        {
            base.OnStart();
            // These global components are cached only here. Methods that use campaign, progression
            // or characterDataTable need OnStart to have run.
            campaign = World.GetGlobalComponent<Campaign>();
            progression = World.GetGlobalComponent<Progression>();
            characterDataTable = World.GetGlobalComponent<CharacterDataTable>();
            audioGlobalActor = World.GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>();

            // Each subscription uses the same method group that OnStop removes, so the handlers
            // are detached when the map stops.
            World.GetGlobalComponent<EventManager>().OnCharacterUnlocked += TryToPlaceCharacter;
            World.GetGlobalComponent<EventManager>().OnNarrativeCompleted += OnNarrativeCompleted;
            World.GetGlobalComponent<EventManager>().OnPOIsUnlocked += OnPOIsUnlocked;
            World.GetGlobalComponent<EventManager>().OnNarrativeFinished += OnNarrativeFinished;
            World.GetGlobalComponent<EventManager>().OnRedirectionSet += OnRedirectionSet;

            // The first location is loaded only when none was loaded before start. It is posted to
            // the world context rather than awaited inside OnStart.
            if (CurrentLocation == null)
            {
                World.Context.PostAsync(AutoSwitchLocation);
            }
        }

        private void OnRedirectionSet()
        {
            // Any redirection drops the destination remembered after a transport story.
            LocationAfterTransportStory = null;
        }

        private async Task AutoSwitchLocation()
        {
            try
            {
                var locationToSwitch = progression.GetLocationToLoad();
                // forceReload is false, so nothing is reloaded if this location is already
                // current. An ArgumentOutOfRangeException or a cancellation by a later switch ends
                // this automatic load quietly, and other exceptions propagate.
                await SwitchToLocation(locationToSwitch, false);
            }
            catch(ArgumentOutOfRangeException) // communicated last unlocked story
            {

            }
            catch (OperationCanceledException)
            {
                //no-ops
            }
        }

        public override void OnStop()
        {
            // The pending load is cancelled before the handlers are removed, so an in-flight
            // switch can observe cancellation once the map stops.
            switchCancellationTokenSource?.Cancel();
            World.GetGlobalComponent<EventManager>().OnCharacterUnlocked -= TryToPlaceCharacter;
            World.GetGlobalComponent<EventManager>().OnNarrativeCompleted -= OnNarrativeCompleted;
            World.GetGlobalComponent<EventManager>().OnPOIsUnlocked -= OnPOIsUnlocked;
            World.GetGlobalComponent<EventManager>().OnNarrativeFinished -= OnNarrativeFinished;
            World.GetGlobalComponent<EventManager>().OnRedirectionSet -= OnRedirectionSet;
            DlcManager.Instance.ClearMountHandlers();
            // Resets the signal raised at the end of each SwitchToLocation, so listeners wait for
            // the next map.
            World.GetGlobalComponent<EventManager>().MainMenuMapCreated.Reset();

            // Stops the menu ambience that PlayAmbientSound may have started through the same
            // audio actor.
            audioGlobalActor?.StartAction(stopAmbientSoundAction);
            base.OnStop();
        }

        public async Task<bool> SwitchLocationWithClouds(LocationData navigateTo)
        {
            // Set before OnSwitchStarted is raised, so its handlers already see the flag.
            IsCloudLoading = true;

            // Every task that a start handler puts in TasksToWait finishes before the old location
            // is disposed.
            await InvokeAndWaitForSwitchEvent(OnSwitchStarted, navigateTo);

            try
            {
                await SwitchToLocation(navigateTo);
            }
            catch (OperationCanceledException)
            {
                // Cancelled by another switch: the clouds end once that switch has loaded its
                // location, which OnSwitchEnded's handlers use.
                await World.WaitUntil(() => CurrentLocation != null);
                // Rethrown after the wait, so callers still see the cancellation. The finally
                // block below runs first either way.
                throw;
            }
            finally
            {
                // Runs even if the switch throws, for example on cancellation, so OnSwitchEnded is
                // always raised and IsCloudLoading is cleared.
                await InvokeAndWaitForSwitchEvent(OnSwitchEnded, navigateTo);

                IsCloudLoading = false;
            }

            // Also true when SwitchToLocation returned early because the destination was already
            // loaded.
            return true;
        }

        /// <summary>
        /// Direction for GetLocationFromNavigation, as a step through campaign.Locations.
        /// </summary>
        public enum Locations
        {
            Previous,
            Next
        }

        /// <summary>
        /// Returns null when the current location is the first one (Previous) or the last one
        /// (Next), when it is not in the campaign list, or for any other enum value.
        /// </summary>
        public LocationData GetLocationFromNavigation(Locations locationsNavigation)
        {
            LocationData nextLocation = null;
            if (locationsNavigation == Locations.Previous)
            {
                // Stepping backwards is the same search over the reversed list. With [A, B, C] and
                // B current, the reversed list [C, B, A] gives A.
                nextLocation = GetNextLocation(campaign.Locations.AsEnumerable().Reverse());
            }
            else if(locationsNavigation== Locations.Next)
            {
                nextLocation = GetNextLocation(campaign.Locations);
            }
            return nextLocation;
        }

        public Task<bool> TrySwitchLocationWithClouds(PoiData poiData)
        {
            // Compares by Id, so CurrentLocation must be loaded. If the POI belongs to the current
            // location, no events are raised and the task completes with false.
            var destination = campaign.GetLocationForPOINameLocID(poiData.NameLocId);
            if (destination.Id != CurrentLocation.LocationData.Id)
            {
                return SwitchLocationWithClouds(destination);
            }
            
            return Task.FromResult(false);
        }

        /// <summary>
        /// A fresh args object is used for each call. Whatever handlers add to TasksToWait is
        /// combined with Task.WhenAll, so the result finishes only after every added task.
        /// </summary>
        private Task InvokeAndWaitForSwitchEvent(Action<MapSwitchingEventArgs> act, LocationData location)
        {
            var eventArgs = new MapSwitchingEventArgs { LocationToSwitch = location };
            act?.Invoke(eventArgs);

            return Task.WhenAll(eventArgs.TasksToWait);
        }

        public Vector3 GetNotificationNodePositionForPOI(Poi poi)
        {
            // NaN signals that there is no usable position: the POI or its notification node is
            // missing, or the node is destroyed.
            if (poi != null && poi.NotificationNodeObject != null && !poi.NotificationNodeObject.Destroyed)
            {
                return poi.NotificationNodeObject.WorldPosition;
            }
            return Vector3.NaN;
        }

        public Vector3 GetIslandNavigationIndicatorNodePosition(bool IsNext)
        {
            // Searches this component's object recursively for the arrow node. Its direct
            // "textbubble" child is preferred when present, and NaN is returned when the arrow is
            // not found.
            var loc = GameObject.GetChildByName(IsNext ? "Loc_Next" : "Loc_Previous", true);

            if (loc == null)
            {
                return Vector3.NaN;
            }

            loc = loc.GetChildByName("textbubble", false) ?? loc;

            return loc.WorldPosition;
        }

        public override void OnActivate()
        {
            // On reactivation, the location object is shown again, its ambience restarted and
            // listeners told that the map changed. Nothing happens while no location is loaded.
            if (CurrentLocation != null)
            {
                CurrentLocation.GameObject.Enabled = true;
                PlayAmbientSound();
                OnMapChanged?.Invoke();
            }
        }

        public void PlayAmbientSound()
        {
            // Needs a loaded location. Locations with no ambient sound name start nothing.
            var ambientSoundAction = CurrentLocation.LocationData.AmbientSound;
            if (!string.IsNullOrEmpty(ambientSoundAction))
            {
                audioGlobalActor?.StartAction(ambientSoundAction);
            }
        }

        public void PlayMenuMusic()
        {
            audioGlobalActor?.StartAction("m_menu");
        }

        public override void OnDeactivate()
        {
            // Hides the location object but keeps it loaded, so OnActivate can show it again
            // without a reload.
            if (CurrentLocation != null)
            {
                CurrentLocation.GameObject.Enabled = false;
            }            
        }

        public void Hide() => Enabled = false;
        public void Show() => Enabled = true;

        public Task<Location> SwitchToNextLocation()
        {
            return SwitchToNextInListLocation(campaign.Locations);
        }

        public Task<Location> SwitchToPreviousLocation()
        {
            return SwitchToNextInListLocation(campaign.Locations.AsEnumerable().Reverse());
        }

        /// <summary>
        /// Returns a null result without switching when there is no next entry.
        /// </summary>
        public Task<Location> SwitchToNextInListLocation(IEnumerable<LocationData> locations)
        {
            var nextLocation = GetNextLocation(locations);
            if (nextLocation != null)
            {
                return SwitchToLocation(nextLocation);
            }
            
            return Task.FromResult<Location>(null);
        }

        /// <summary>
        /// Drops entries up to the current location, then skips the current one. With [A, B, C] and
        /// B current, SkipWhile leaves [B, C], Skip(1) leaves [C], and C is returned. With C
        /// current, or with no location loaded or not listed, every entry is skipped and null is
        /// returned.
        /// </summary>
        public LocationData GetNextLocation(IEnumerable<LocationData> locations)
        {
            return locations
                .SkipWhile(location => location.Id != CurrentLocation?.LocationData.Id)
                .Skip(1)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the hit point on the current location's heightmap, or null when there is no
        /// location, no heightmap or no hit. (CollisionMask)~0 sets every mask bit, so no collision
        /// layer is filtered out.
        /// </summary>
        public Vector3? CollideWithHeightmap(Line3 line)
        {
            Vector3? result = null;

            var minDistance = float.PositiveInfinity;
            if (CurrentLocation != null)
            {
                if (CurrentLocation.HeightMap != null)
                {
                    var collision = CurrentLocation.HeightMap.CollideClosestWithLine(line, (CollisionMask)~0);
                    if (collision.Collided)
                    {
                        var distance = (collision.CollisionPoint - line.Start).Magnitude;
                        if (!result.HasValue || distance < minDistance)
                        {
                            result = collision.CollisionPoint;
                            minDistance = distance;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Casts a vertical line from the top of the location bounds. With MaxEdge.Y = 50 and
        /// atPosition (10, 20), the line starts at (10, 50, 20) with direction Down * 50. A miss,
        /// or a missing location or heightmap, returns 0, which reads the same as a hit at height
        /// 0.
        /// </summary>
        public float GetHeightmapValueAt(Vector2 atPosition)
        {
            var result = 0f;
            if (CurrentLocation != null)
            {
                var maxEdgeY = CurrentLocation.LocationBounds.MaxEdge.Y;
                var lineEnd = Vector3.Down * maxEdgeY;

                var line = Line3.FromPointDirection(new Vector3(atPosition.X, maxEdgeY, atPosition.Y), lineEnd);
                if (CurrentLocation.HeightMap != null)
                {
                    var collision = CurrentLocation.HeightMap.CollideClosestWithLine(line, (CollisionMask)~0);
                    if (collision.Collided)
                    {
                        result = collision.CollisionPoint.Y;
                    }
                }
            }

            return result;
        }

        public Poi FindPoiByNarrative(string narrativeId)
        {
            // Null when no location is loaded or no POI hosts the narrative.
            return CurrentLocation?.Pois.FirstOrDefault(poi => poi.IsNarrativeHere(narrativeId));
        }

        public Region FindRegionByNarrative(string narrativeId)
        {
            // When nothing matches, FirstOrDefault yields a default pair whose Value is null, so a
            // miss returns null.
            return CurrentLocation?.Regions.FirstOrDefault(kv => kv.Key.POIData.Narrative == narrativeId).Value;
        }

        public Region FindRegionByPOI(string poi)
        {
            return CurrentLocation?.Regions.FirstOrDefault(kv => kv.Key.POIData.POI == poi).Value;
        }

        /// <summary>
        /// Searches character nodes first and homeless nodes second. SingleOrDefault throws if two
        /// POIs share the node name, and a location must be passed or loaded, otherwise pois is
        /// null.
        /// </summary>
        private GameObject FindCharacterNodeByName(string nodeName, Location location = null)
        {
            if (string.IsNullOrEmpty(nodeName))
            {
                return null;
            }

            var pois = location?.Pois ?? CurrentLocation?.Pois;
            var node = pois.SingleOrDefault(poiOnLoc => poiOnLoc.CharacterNode?.Name == nodeName)?.CharacterNode;

            return node ?? pois.SingleOrDefault(poiOnLoc => poiOnLoc.HomelessNode?.Name == nodeName)?.HomelessNode;
        }

        /// <summary>
        /// Only character nodes change, not homeless ones. The Destroyed == false test skips both
        /// missing and destroyed nodes.
        /// </summary>
        public void ToggleAllCharactersOnMap(bool show)
        {
            if (CurrentLocation != null)
            {
                foreach (var poi in CurrentLocation.Pois)
                {
                    if (poi.CharacterNode?.Destroyed == false)
                    {
                        poi.CharacterNode.Enabled = show;
                    }
                }
                OnMapChanged?.Invoke();
            }
        }

        private void OnNarrativeFinished(string narrativeId)
        {
            Poi endedStory = FindPoiByNarrative(narrativeId);
            // FindPoiByNarrative returns null when the narrative has no POI on the current
            // location, in which case nothing is done.
            if (endedStory != null && endedStory.POIData.Type == PoiType.Transport)
            {
                // The location after the current one in campaign order. It is null when the
                // current location is the last one.
                LocationAfterTransportStory = GetNextLocation(campaign.Locations);
            }
        }

        /// <summary>
        /// Samples the height under the object and under the point the camera looks at, then keeps
        /// the higher one. Heights of 3 and 7 give an offset of 7.
        /// </summary>
        public float GetCameraHeightOffset(Vector3 gameObjectWorldPosition, Vector3 cameraDefaultLookDistance)
        {
            var heightAtCameraScreenCenter = GetHeightmapValueAt((gameObjectWorldPosition + cameraDefaultLookDistance).Sizzle.XZ);
            var heightAtUserObject = GetHeightmapValueAt((gameObjectWorldPosition).Sizzle.XZ);
            return GameMath.Max(heightAtCameraScreenCenter, heightAtUserObject);
        }

        /// <summary>
        /// Unlike ToggleAllCharactersOnMap, this also toggles the homeless node of the narrative's
        /// POI.
        /// </summary>
        public void ToggleCharactersForNarrative(string narrativeId, bool show)
        {
            var poi = FindPoiByNarrative(narrativeId);
            if (poi != null)
            {
                if (poi.CharacterNode?.Destroyed == false)
                {
                    poi.CharacterNode.Enabled = show;
                }
                if (poi.HomelessNode?.Destroyed == false)
                {
                    poi.HomelessNode.Enabled = show;
                }
            }
        }

        /// <summary>
        /// Stores the customization in the campaign first, so the mesh lookup in SetMeshStatesOnPoi
        /// finds the new active mesh. The mesh swap is not awaited. Reveal and flash effects play
        /// only when revealParameters is not None.
        /// </summary>
        public void SetPoiCustomization(Poi poi, int customization, PoiMeshParameters meshParameters, RevealParameters revealParameters)
        {
            var poiAndCustomization = new POIAndCustomization(poi.POIData, customization, false);
            campaign.SetCustomizationOfPOI(poiAndCustomization);

            SetMeshStatesOnPoi(poi, meshParameters).FireAndForgetTask();

            if (revealParameters != RevealParameters.None)
            {
                PlayRevealEffect(poi, revealParameters);
                PlayFlashEffect(poi);
            }
        }


        /// <summary>
        /// Same flow with a temporary customization. The flash is limited to unlocked meshes, while
        /// the reveal effect plays whenever reveal parameters are given.
        /// </summary>
        public void SetPoiTemporaryCustomization(Poi poi, int customization, PoiMeshParameters meshParameters, RevealParameters revealParameters)
        {
            var poiAndCustomization = new POIAndCustomization(poi.POIData, customization, false);
            campaign.SetTemporaryCustomizationOfPOI(poiAndCustomization);

            SetMeshStatesOnPoi(poi, meshParameters).FireAndForgetTask();

            if (revealParameters != RevealParameters.None)
            {
                PlayRevealEffect(poi, revealParameters);
                if (meshParameters.Unlocked)
                {
                    PlayFlashEffect(poi);
                }
            }
        }

        /// <summary>
        /// Compares with == against the loaded data. A different location or forceReload disposes
        /// the current location before anything new loads, so the map has no location while
        /// loading. After a cancellation or an ArgumentOutOfRangeException, CurrentLocation stays
        /// null.
        /// </summary>
        public async Task<Location> SwitchToLocation(LocationData locationData, bool forceReload = false)
        {
            if (locationData == CurrentLocation?.LocationData && !forceReload)
            {
                return CurrentLocation;
            }

            CurrentLocation?.Dispose();
            CurrentLocation = null;

            // CurrentLocation is null here, so the shadow map light is cleared rather than left on
            // the disposed location's light.
            UpdateShadowMapLight();

            // Cancelling before making a new source makes an older load that is still awaiting
            // fail with cancellation, so only the latest request becomes current.
            switchCancellationTokenSource?.Cancel();
            switchCancellationTokenSource = new CancellationTokenSource();
            var switchCancellationToken = switchCancellationTokenSource.Token;
            
            Location location;
            try
            {
                // The map mesh template must be available before the factory builds the location.
                // Both awaits share the token, so a newer switch can stop either step.
                await DlcManager.Instance.TemplateRequired(locationData.MapMesh, switchCancellationToken);
                location = await locationFactory.CreateLocation(locationData, switchCancellationToken);
            }
            catch (ArgumentOutOfRangeException)// communicated last unlocked story
            {
                throw;
            }
            catch (OperationCanceledException) // switching cancelled
            {
                throw;
            }   

            // Assigned only after a load completes, which raises OnMapChanged.
            CurrentLocation = location;

            // Points the shadow map at the first directional light of the new location, if it has
            // one.
            UpdateShadowMapLight();

            UpdateBoundingBox();
            
            World.GetGlobalComponent<EventManager>().MainMenuMapCreated.Invoke(this);

            // Character placement and camera setup happen only once the component has started. A
            // load done earlier sets up the location alone.
            if (Started)
            {
                SetCharactersOnLocation();

                TryToPlaceHomelessCharacters();

                UpdateMainCamera();
            }

            return location;
        }

        public void UpdateMainCamera()
        {
            var cameraFreezed = World.GetGlobalComponent<MainMenuLogic>().RecreateNarrativePhoto.InPhotoRetakeMode;
            // The camera is left untouched while a narrative photo is being retaken.
            if (cameraFreezed) { return; }

            if (CurrentLocation == null) { return; }

            // Non-island locations use the camera from SideProgressNarrative. Islands unfreeze and
            // reset the map camera.
            if (!IsCurrentLocationIsland)
            {
                World.GetGlobalComponent<SideProgressNarrative>().SwitchToTLECamera();
            }
            else
            {
                cameraBrain.FreezeCamera(false, CameraBrain.ControlType.NONE);
                cameraBrain.ResetCamera();
            }
        }

        private void UpdateShadowMapLight()
        {
            var shadowMap = World.GetShadowMap();
            if (shadowMap != null)
            {
                // Null when no location is loaded or the location has no
                // DirectionalLightComponent.
                shadowMap.Light = CurrentLocation?.GameObject.AllComponents.OfType<DirectionalLightComponent>().FirstOrDefault();
            }
        }

        public void TryMoveCameraToPOI(Poi targetPoi = null)
        {
            var mainMenuL = World.GetGlobalComponent<MainMenuLogic>();
            var narrativeMode = World.GetGlobalComponent<NarrativeMode>();

            var lastInteractedNarrative = narrativeMode.SaveData.LastInteractedNarrative;
            var lastInteractedNarrativeIsCompleted = progression.IsNarrativeCompleted(lastInteractedNarrative);

            Poi poiToLookAt = targetPoi;

            // Given a target, an unfinished last-interacted narrative takes priority, and the
            // camera goes to that narrative's POI instead. The result becomes null if that
            // narrative has no POI here.
            if(!lastInteractedNarrativeIsCompleted&& targetPoi != null)
            {
                poiToLookAt = FindPoiByNarrative(lastInteractedNarrative);
            }

            if (poiToLookAt == null)
            {
                var activePois = GetActivePois();

                poiToLookAt = activePois.FirstOrDefault(poi => poi.IsNarrativeHere(lastInteractedNarrative));
                if ( poiToLookAt== null)
                {
                    poiToLookAt = activePois.LastOrDefault();
                }
            }

            var targetPosition = CurrentLocation.GameObject.WorldPosition;
            if (poiToLookAt?.CharacterNode != null)
            {
                // POIs with no character node keep the location position as the target.
                targetPosition = poiToLookAt.CharacterNode.WorldPosition;
            }
            mainMenuL.CampaignCamera.MoveCameraTo(targetPosition);
        }
 
        private void UpdateBoundingBox()
        {
            // Requires a "BoundingBox" child with a BoxCollider2D under MapParent. The box is
            // centred on the child's XZ position. With position (100, 40) and size (20, 10), the
            // bounds run from (90, 35) to (110, 45).
            var box = MapParent.GetChildByName("BoundingBox", false).GetComponent<BoxCollider2D>();
            MapBounds = AxisBox2.FromPoints(box.GameObject.WorldPosition.Sizzle.XZ - (box.Size * 0.5f), box.GameObject.WorldPosition.Sizzle.XZ + (box.Size * 0.5f));
        }

        private Task SetMeshStatesOnPoi(Poi poi, PoiMeshParameters parameters)
        {
            // Uses the mesh the campaign reports as active for the POI, which reflects the
            // customization just stored.
            var activeMeshOnPoi = campaign.GetActiveMeshOnPoi(poi.POIData);
            return SetMeshStatesOnPoi(poi, activeMeshOnPoi, parameters);
        }

        public async Task SetMeshStatesOnPoi(Poi poi, string activeMeshOnPoi, PoiMeshParameters parameters)
        {
            // The callback sets whatever template TemplateRequired provides and hides it at once
            // if the POI should be invisible. The load is tied to the component's
            // CancellationToken.
            await DlcManager.Instance.TemplateRequired(activeMeshOnPoi, async (string template) =>
            {
                await poi.SetMesh(template);
                if (!parameters.Visible)
                {
                    poi.CurrentPoiMeshObject.Enabled = false; 
                }
            }
            , CancellationToken);

            // Sets the active mesh again with ReloadAsync after the template step, so the POI ends
            // on that mesh. Visibility is applied to whatever object results.
            await poi.SetMesh(activeMeshOnPoi, CreateOptions.ReloadAsync);

            poi.CurrentPoiMeshObject.Enabled = parameters.Visible;

            // Listeners are told about the POI after the final mesh and visibility are in place,
            // before the locked colour is applied.
            World.GetGlobalComponent<EventManager>().OnPoiChanged?.Invoke(poi);

            // Locked POIs are tinted with the LockedBuildingColorOnMap setting.
            if (!parameters.Unlocked)
            {
                var newMesh = poi.CurrentPoiMeshObject;

                newMesh.SetFadeToColorEnabled(true);
                newMesh.SetFadeToColorShaderParam(World.GetGlobalComponent<GameSettings>().LockedBuildingColorOnMap);
            }
        }

        private void PlayFlashEffect(Poi poi)
        {
            // A 1.5 second flash on the POI's current mesh object, with no delay.
            poi.CurrentPoiMeshObject.FlashEffect(
                    Time.FromSeconds(1.5f),
                    Time.Zero,
                    Colors.fromColor,
                    Colors.toColor,
                    "",
                    false,
                    CinematicNarrative.FlashEffectFunc);
        }


        private void PlayRevealEffect(Poi poi, RevealParameters parameters)
        {
            // A named node, searched recursively under MapParent, sets the position when given and
            // found. Otherwise the POI node's position is used.
            var effectPosition = !string.IsNullOrEmpty(parameters.EffectPositionNode)
                ? MapParent.GetChildByName(parameters.EffectPositionNode, true)?.WorldPosition
                : null;

            PlayRevealEffect(effectPosition ?? poi.POINode.WorldPosition, parameters.EffectScale ?? RevealEffectDefaultScale);

            // Raised after the effect object has been spawned and placed.
            World.GetGlobalComponent<EventManager>().OnPoofEffectStared?.Invoke();
        }

        /// <summary>
        /// Spawns the effect as a child of this component's object, faces it toward the main
        /// camera, and then offsets it.
        /// </summary>
        private void PlayRevealEffect(Vector3 effectPosition, float effectScale)
        {
            var fxTemplate = RevealFxTemplate;

            var effectObject = GameObject.AddGameObjectFromFile(fxTemplate);

            effectObject.WorldPosition = effectPosition;

            var toTargetDelta = World.MainCamera.GameObject.WorldPosition - effectObject.WorldPosition;
            // Yaw comes from the horizontal delta and pitch from the height over the horizontal
            // distance. A camera 30 units above and 40 units away horizontally gives a pitch of
            // atan2(30, 40), about 36.9 degrees.
            Angle yaw = GameMath.Atan2(toTargetDelta.X, -toTargetDelta.Z);
            float xzDistance = GameMath.Sqrt(toTargetDelta.X * toTargetDelta.X + toTargetDelta.Z * toTargetDelta.Z);
            Angle pitch = GameMath.Atan2(toTargetDelta.Y, xzDistance);

            effectObject.LocalScale = Vector3.One * effectScale;
            effectObject.LocalRotation = Quaternion.FromYawPitch(yaw, pitch);
            // Raised 13 units, then pushed RevealEffectOffsetTowardsCamera units along its Front
            // after the rotation.
            effectObject.Translate(Vector3.Up * 13f);
            effectObject.Translate(effectObject.Front * RevealEffectOffsetTowardsCamera);

            var animator = effectObject.GetComponent<EmbeddedAnimatorComponent>();
            animator.Loop = false;
            // The animator plays once, and the object that raises "clipEnd" is destroyed, so each
            // effect removes itself after one play.
            animator.EventHandlers += (object sender, AnimatorEventArgs e) =>
            {
                if (e.Name == "clipEnd")
                {
                    (sender as GameObject).Destroy();
                }
            };

            // A sound plays for every reveal effect.
            audioGlobalActor?.StartAction("sfx_anim_deco_change");
        }

        /// <summary>
        /// Rebuilds characters from SaveData.CharactersOnMap for a new location. Nodes that belong
        /// to other locations are not found on this one and are skipped.
        /// </summary>
        private void SetCharactersOnLocation()
        {
            var location = CurrentLocation;

            //save characters locations in case they were changed 
            foreach (var kv in SaveData.CharactersOnMap.ToList())
            {
                var characterName = kv.Key;
                var nodeName = kv.Value;
                bool livestreamLocation = false;

                if (!string.IsNullOrEmpty(nodeName))
                {
                    var character = characterDataTable.Characters[characterName];
                    var livestreamPoi = OngoingInterPOIsByCharacterCurrentIsland(character).FirstOrDefault();
                    // A character with an in-progress InterPOI on this island is moved to that
                    // POI's "<POI>_Character" node. Only then is the placement saved, since
                    // livestreamLocation becomes the save flag.
                    if (livestreamPoi != null && nodeName != livestreamPoi.POI + "_Character")
                    {
                        nodeName = livestreamPoi.POI + "_Character";
                        livestreamLocation = true;
                    }
                    else
                    {
                        //fix for the transport. In case story was completed on the different location and player switched before it was finished - there is no way to complete a story anymore
                        //we can check that the story is completed by analizing it's narrative state, but it will require callbacks, and this part of the flow is not ready for such change
                        //setting up the character back to it's homeless location
                        var transportPoi = location.BuildingPois.FirstOrDefault(poi => poi.POIData.Type == PoiType.Transport);

                        // Skips the character when its transport POI's narrative is not unlocked
                        // or is already completed, so it is not put back on the transport node.
                        if(transportPoi!=null&& transportPoi.POIData.MainCharacter== characterName)
                        {
                            var narrative = transportPoi.POIData.Narrative;

                            if (!campaign.IsPoiNarrativeUnlocked(narrative) || progression.IsNarrativeCompleted(narrative))
                            {
                                continue;
                            }
                        }
                    }

                    var node = FindCharacterNodeByName(nodeName, location);
                    if (node != null)
                    {
                        AddCharacterToNode(character, node, livestreamLocation);
                    }
                }
            }

            // With ShowCharactersBeforeUnlock, building POIs show their main character before any
            // placement is saved. A POI is filled only when that character has no saved entry and
            // its node is empty. These placements are not saved, and every building POI needs a
            // character node here.
            if (World.GetGlobalComponent<ConfigDataTable>().Config.ShowCharactersBeforeUnlock)
            {
                foreach (var poi in location.BuildingPois)
                {
                    var isCharacterInitialized = SaveData.CharactersOnMap.Keys.Contains(poi.POIData.MainCharacter);
                    var isCharacterNodeOccupied = poi.CharacterNode.Children.Any();
                    if (!isCharacterInitialized && !isCharacterNodeOccupied)
                    {
                        var character = characterDataTable.Characters[poi.POIData.MainCharacter];
                        AddCharacterToNode(character, poi.CharacterNode, false);
                    }
                }
            }
        }

        private void TryToPlaceHomelessCharacters()
        {
            // No homeless placement is done on TLE locations.
            var isTleLocation = CurrentLocation.LocationData.Type == LocationType.TLE;
            if (isTleLocation) { return; }

            var inventory = World.GetGlobalComponent<Inventory>();
            // Picks unlocked characters whose saved node is missing, empty or on another location.
            // The query is lazy, so each character's entry is checked only after earlier
            // characters in the loop have been placed and saved.
            var unassignedCharacters = characterDataTable.Characters.Values

                .Where(ch => ch.IsUnlockedIn(inventory)
                             && (!SaveData.CharactersOnMap.TryGetValue(ch.Id, out string nodeName)
                                 || string.IsNullOrEmpty(nodeName)
                                 || CharacterIsOnOtherLocation(nodeName)));

            foreach (var character in unassignedCharacters)
            {
                TryToPlaceCharacter(character);
            }
        }

        /// <summary>
        /// Compares the first four characters of the location Id and of the node name. For "abcd_1"
        /// and "abce_2" the prefixes differ, so this is true. If either string has fewer than four
        /// characters, it returns false.
        /// </summary>
        bool CharacterIsOnOtherLocation(string nodeName)
        {
            string currentLocationId = CurrentLocation.LocationData.Id;

            if (!string.IsNullOrEmpty(nodeName) && currentLocationId.Length > 3 && nodeName.Length > 3)
            {
                string currentLocationPrefix = currentLocationId.Substring(0, 4);
                string nodeNamePrefix = nodeName.Substring(0, 4);

                if (currentLocationPrefix != nodeNamePrefix)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The sound plays even when region is null.
        /// </summary>
        public void UnlockRegion(Region region)
        {
            audioGlobalActor?.StartAction("sfx_place_revealed");
            region?.Unlock();
        }

        /// <summary>
        /// Only the current location is searched, matching PoiData with ==. Otherwise both parts
        /// are null.
        /// </summary>
        public (Location location, Poi poiX) FindLocationAndPOI(PoiData poiData)
        {
            var poi = CurrentLocation?.Pois.Find(x => x.POIData == poiData);
            if (poi != null)
            {
                return (CurrentLocation, poi);
            }

            return (null, null);
        }

        public void TryToPlaceCharacter(CharacterData characterData)
        {
            // When no free node is found, nothing is placed and nothing is saved.
            if (FindHomeForCharacter(characterData) is GameObject node)
            {
                AddCharacterToNode(characterData, node);
            }
        }
         
        private void OnNarrativeCompleted(string narrativeId)
        {
            // Only POIs on the current location are reset, and TLE POIs keep their node positions.
            var go = FindPoiByNarrative(narrativeId);
            if (go != null && go.POIData.Type != PoiType.TLEPOI)
            {
                //fallback to homeless location
                go.ResetNodePositions();                    
            }
        }

        /// <summary>
        /// The unlocked POI's main character is forced onto its character node, even if that
        /// character has an ongoing InterPOI.
        /// </summary>
        private void OnPOIUnlocked(Poi poi)
        {
            if (poi != null && poi.POIData.Type!= PoiType.TLEPOI)
            {
                var characterData = characterDataTable.Characters[poi.POIData.MainCharacter];

                ReplaceCharacterHome(characterData, poi, true);
            }
        }

        private void OnPOIsUnlocked(List<PoiData> newUnlockedPois)
        {
            foreach (var poiData in newUnlockedPois)
            {
                // POIs are found by narrative on the current location. Those on other locations
                // yield null and are ignored.
                OnPOIUnlocked(FindPoiByNarrative(poiData.Narrative));
            }
        }

        public void ReplaceCharacterHome(CharacterData newCharacter, Poi poi, bool forcePlace = false)
        {
            //check if character is on a livestream poi 
            var livestreamPois = OngoingInterPOIsByCharacterCurrentIsland(newCharacter);

            // Finds another character saved on this POI's character node. SingleOrDefault throws
            // if more than one entry names that node.
            var someoneOnPoiNode = SaveData.CharactersOnMap.SingleOrDefault(kv => kv.Value == poi?.CharacterNode?.Name && kv.Key != newCharacter.Id).Key;
            CharacterData replacedCharacter=null;
            if (someoneOnPoiNode != newCharacter.Id)
            {
                // Clears the occupant before placing the newcomer, so the node holds one
                // character. The displaced character is rehomed afterwards.
                if (!string.IsNullOrEmpty(someoneOnPoiNode))
                {
                    replacedCharacter = characterDataTable.Characters[someoneOnPoiNode];
                    RemoveCharacterFromNode(replacedCharacter);
                }
                // Without forcePlace, a character on an ongoing InterPOI stays where it is. If A
                // sits on node X and B is forced there, A is removed, B is placed and saved, and A
                // goes through TryToPlaceCharacter.
                if (!livestreamPois.Any() || forcePlace)
                {
                    RemoveCharacterFromNode(newCharacter);

                    if (poi.CharacterNode != null) // ExtraMan does not have character node
                    {
                        AddCharacterToNode(newCharacter, poi.CharacterNode, true);
                    }
                }

                if(replacedCharacter != null)
                {
                    TryToPlaceCharacter(replacedCharacter);
                }
            }            
        }

        public IEnumerable<Poi> GetActivePois()
        {
            // Needs a loaded location. Returns POIs whose narrative the campaign reports as in
            // progress.
            return CurrentLocation.Pois.Where(poi => campaign.IsNarrativeInProgress(poi.POIData.Narrative));
        }

        /// <summary>
        /// Priority order: an in-progress InterPOI of the character on this island, then a POI
        /// customized for the character whose character node is empty, ordered by the unlock level
        /// of that POI's main character. Next is the character's own Building POI on default
        /// customization. Last is the empty homeless node of the POI with the lowest main-character
        /// unlock level. The first three give the character node and the last gives a homeless
        /// node.
        /// </summary>
        private GameObject FindHomeForCharacter(CharacterData characterData)
        {
            GameObject result = null;
            var isCharacterCustomized = false;

            PoiData poiData = OngoingInterPOIsByCharacterCurrentIsland(characterData).FirstOrDefault();
            if (poiData == null)
            {
                poiData = CustomizedPOIsByCharacter(characterData).OrderBy(poi =>
                    {
                        var character = characterDataTable.Characters[poi.MainCharacter];
                        return character.UnlockLevel;
                    })
                    .FirstOrDefault(data =>
                    {
                        // Customized POIs not on the current location give null and are passed
                        // over.
                        var (_, poi) = FindLocationAndPOI(data);
                        return poi?.CharacterNode?.ChildrenCount == 0;
                    });
            }

            if (poiData != null)
            {
                isCharacterCustomized = true;
            }
            else
            {
                //main character poi should be priority
                var mainPoiOfCharacter = CurrentLocation.Pois.SingleOrDefault(poi =>
                {
                    return poi.POIData.MainCharacter == characterData.Id && poi.POIData.Type == PoiType.Building;
                });

                // Default customization means no entry for the POI in campaign.Customizations, or
                // an entry of 0.
                var isMainPoiOnDefaultCustomization = mainPoiOfCharacter != null && campaign.Customizations.All(kv =>
                {
                    return kv.Key != mainPoiOfCharacter.POIData.POI || kv.Value == 0;
                });

                if (isMainPoiOnDefaultCustomization)
                {
                    isCharacterCustomized = true;
                    poiData = mainPoiOfCharacter.POIData;
                }
                else // find a node from locations where character is main
                {
                    isCharacterCustomized = false;
                    poiData = CurrentLocation.Pois
                        .Where(poi => poi?.HomelessNode?.ChildrenCount == 0)
                        .Where(poi => !string.IsNullOrEmpty(poi.POIData.MainCharacter))

                        .OrderBy(poi =>
                        {
                            var character = characterDataTable.Characters[poi.POIData.MainCharacter];
                            return character.UnlockLevel;
                        })
                        .FirstOrDefault()?.POIData;
                }
            }

            if (poiData != null)
            {
                // Resolves the chosen data back to a POI by name on the current location. A POI
                // elsewhere gives a null result.
                var poi = CurrentLocation.Pois.SingleOrDefault(poi1 => poi1.POIData.POI == poiData.POI);
                result = !isCharacterCustomized ? poi?.HomelessNode : poi?.CharacterNode;
            }

            return result;
        }

        private void SetCharacterOnMap(string characterName, string nodeName)
        {
            // A null node is stored as an empty string, which the other methods treat as unplaced.
            // Each call also sends the single entry as a SET_CHARACTER_ON_MAP message.
            SaveData.CharactersOnMap[characterName] = nodeName ?? string.Empty;
            var jObject = new JObject();
            jObject.Add(characterName, SaveData.CharactersOnMap[characterName]);
            TypedNetworkMessage<JToken>.Send(ENetworkMessageType.SET_CHARACTER_ON_MAP, jObject, 0);
        }

        public void RemoveCharacterFromNode(CharacterData characterData)
        {
            // The old node name is read before it is cleared, so its children can still be
            // destroyed. With no saved entry, the name is null and only the save is updated.
            SaveData.CharactersOnMap.TryGetValue(characterData.Id, out string nodeName);
            SetCharacterOnMap(characterData.Id, null);

            var node = FindCharacterNodeByName(nodeName);
            if (node == null) return;
            node.Children.ForEach(x =>
            {
                x?.Destroy();
            });
        }

        /// <summary>
        /// The save happens at once, while the mesh appears when TemplateRequired calls back.
        /// Placeholder templates are shown but not made clickable.
        /// </summary>
        private void AddCharacterToNode(CharacterData characterData, GameObject node, bool save = true)
        {
            if (save)
            {
                SetCharacterOnMap(characterData.Id, node.Name);
            }

            DlcManager.Instance.TemplateRequired(characterData.Mesh, (template, isPlaceholder, cancellation) =>
            {
                ShowCharacter(node, template, !isPlaceholder);
            });
        }

        private void ShowCharacter(GameObject node, string meshName, bool clickable)
        {
            //Destroy all children of node first
            node.Children.ForEach(x =>
            {
                x?.Destroy();
            });

            var character = node.AddGameObjectFromFile(meshName);
            character.CanSave = false;
            // Raised before the object is made clickable, with the new character object and its
            // node.
            OnCharacterShown?.Invoke(character, node);

            if (clickable)
            {
                character.MakeItClickable();
            }
        }

        /// <summary>
        /// Customization values are 1-based indexes into CustomizationCharacters, and 0 means
        /// default and is skipped. A value of 2 reads CustomizationCharacters[1]. POIs missing from
        /// CampaignDataTable are ignored.
        /// </summary>
        List<PoiData> CustomizedPOIsByCharacter(CharacterData characterData)
        {
            var result = new List<PoiData>();
            var campaignDataTable = World.GetGlobalComponent<CampaignDataTable>();

            foreach (var kv in campaign.Customizations)
            {
                var poiName = kv.Key;
                var customization = kv.Value;

                if (customization > 0)
                {
                    if (campaignDataTable.POIs.TryGetValue(poiName, out var poiData))
                    {
                        var customizationCharacterId = poiData.CustomizationCharacters[customization - 1];
                        if (customizationCharacterId == characterData.Id)
                        {
                            result.Add(poiData);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the loaded location's POIs, or the POIs of the location Progression would load when
        /// none is loaded. Keeps InterPOIs whose main character is this character and whose
        /// narrative is in progress.
        /// </summary>
        List<PoiData> OngoingInterPOIsByCharacterCurrentIsland(CharacterData characterData)
        {
            List<PoiData> narrativePois = null;
            if (CurrentLocation != null)
            {
                narrativePois = CurrentLocation.Pois.Select(p => p.POIData).ToList();
            }
            else
            {
                narrativePois = progression.GetLocationToLoad().Pois.ToList();
            }
            return narrativePois.Where(poiData => poiData.MainCharacter == characterData.Id
                                                  && poiData.Type == PoiType.InterPOI
                                                  && campaign.IsNarrativeInProgress(poiData.Narrative))
                                              .ToList();
        }


    }
}
