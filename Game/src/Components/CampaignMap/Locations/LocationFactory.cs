using Game.Components.PostProcess;
using static Game.DataTables.CampaignDataTable;
using Game.Scripts.Events;
using Ixtarex.Engine;
using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Tutorials;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Components.CampaignMap.Locations
{
    public class LocationFactory
    {
        public World World { get; }
        public GameObject MapParent { get; }
        public Campaign Campaign => World.GetGlobalComponent<Campaign>();
        
        public LocationFactory(World world, GameObject mapParent)
        {
            World = world;
            MapParent = mapParent;
        }
        
        public async Task<Location> CreateLocation(LocationData location, System.Threading.CancellationToken ct)
        {
            // Cancellation checks run before and after the async load; once the island exists, a
            // cancellation destroys it before rethrowing.
            ct.ThrowIfCancellationRequested();
            
            var islandObject = await World.CreateObjectFromFileAsync(
                location.MapMesh,
                name: location.Id,
                cancellationToken: ct);
            
            islandObject.CanSave = false;

            Location result;
            
            try
            {
                ct.ThrowIfCancellationRequested();
                result = new Location(location, islandObject);
                
                // Saved progress is applied only once the world has started; otherwise the
                // location keeps its default state.
                if (World.Started)
                {
                    await SetCharacterNodePositions(result, ct);
                    ct.ThrowIfCancellationRequested();
                    // Character positions are set before the meshes are swapped, and regions are
                    // unlocked last.
                    await SetMeshStatesOnLocation(result);
                    SetRegionsOnLocation(result);
                }
            }
            catch (OperationCanceledException)
            {
                islandObject.Destroy();
                throw;
            }

            // The island is attached to the map and renamed only after setup succeeds.
            islandObject.Parent = MapParent;
            islandObject.MakeNameUnique();

            return result;
        }

        private void SetRegionsOnLocation(Location location)
        {
            // Setup regions based on already unlocked poi / narratives.
            
            foreach (var kv in location.Regions)
            {
                var poi = kv.Key;
                var region = kv.Value;

                if (IsUnlocked(poi))
                {
                    region.UnlockInstantly();
                }
            }
        }

        private bool IsUnlocked(Poi poi)
        {
            // Checks the narrative id first, then falls back to the id mapped from the POI for the
            // tutorial.
            if (Campaign.IsPoiRegionUnlocked(poi.POIData.Narrative))
            {
                return true;
            }
            
            // Make sure to check it using the PoI id for the tutorial.
            var poiRegion = World.GetGlobalComponent<TutorialManager>().PoiToNarrative(poi.POIData.POI);
            if (Campaign.IsPoiRegionUnlocked(poiRegion))
            {
                return true;
            }

            return false;
        }
        
        private async Task SetCharacterNodePositions(Location location, System.Threading.CancellationToken ct)
        {
            foreach (var poi in location.BuildingPois)
            {
                if (!Campaign.IsNarrativeInProgress(poi.POIData.Narrative))
                {
                    continue;
                }

                var narrative = World
                    .GetGlobalComponent<DataTables.NarrativeDataTable>()
                    .GetNarrativeTable(poi.POIData.Narrative);

                // Skips the POI if any step's template is not installed, so no missing template is
                // loaded.
                var isInstalled = narrative.Steps.All(step =>
                    DlcManager.Instance.IsTemplateInstalled(step.Mesh, out _));

                if (!isInstalled)
                {
                    continue;
                }

                // Instantiate the cinematic template to extract character nodes, if the player left off mid narrative.
                // Required to setup the nodes correctly since cinematics branch off the triggered steps and we don't replay them.
                GameObject cinematicGameObject = null;
                var cinematicTemplate = poi.GetTemplateWithPathForCinematic(poi.POIData.Narrative);
                // Steps are tried in the order returned, and the first step that gives a position
                // wins because of the break below.
                var reversedCinematicSteps = Campaign.GetCinematicStepsForOverride(poi.POIData.Narrative);

                if (reversedCinematicSteps.Any())
                {
                    // The cinematic is loaded only when there is at least one step to search.
                    cinematicGameObject = await World.Root.AddGameObjectFromFileAsync(cinematicTemplate,
                    options: CreateOptions.CanNotSave, cancellationToken: ct);
                }

                foreach (var cinematicStep in reversedCinematicSteps)
                {
                    if (cinematicGameObject?.FindObject(cinematicStep) is GameObject currentCinematic)
                    {
                        // search recursively to the cinematic sequencer of that template, generated in CpCinematicCreator.
                        var cinematic = currentCinematic.AllComponents.OfType<CinematicComponent>().SingleOrDefault();
                        if (cinematic != null)
                        {
                            // Get character node APos from cinematic, to have it in the proper spot for the narrative step we are loading on.
                            // To achieve that, search the cinematic for character node APos Control track & GameObject bindings.
                            var localPosition = OverrideLocalPositionFromCinematic(cinematic, poi.CharacterNode);
                            var notificationPosition =
                                OverrideLocalPositionFromCinematic(cinematic, poi.NotificationNodeObject);

                            // Note: finding the right cinematic step might be hard
                            // because finding an APos Control track for a specific GameObject might be ambigous;
                            // in that case, it doesn't hurt to just instantiate each individual cinematic step before the current narrative step 
                            // And keep checking until we find the correct APos Control track.

                            if (localPosition.HasValue)
                            {
                                poi.CharacterNode.LocalPosition = localPosition.Value;
                            }

                            if (notificationPosition.HasValue)
                            {
                                poi.NotificationNodeObject.LocalPosition = notificationPosition.Value;
                            }

                            if (localPosition.HasValue || notificationPosition.HasValue)
                            {
                                break;
                            }
                        }
                    }
                }

                if (cinematicGameObject != null)
                {
                    // The cinematic is detached before being disposed on the render thread, so it
                    // is out of the scene tree right away.
                    cinematicGameObject.Parent = null;
                    cinematicGameObject.DisposeOnRenderThread();
                    cinematicGameObject = null;
                }

                cinematicGameObject = null;
            }
        }
        
        private Vector3? OverrideLocalPositionFromCinematic(CinematicComponent cinematic, GameObject obj)
        {
            var actorGroupOfCharacterNode =
                cinematic.Cinematic.ActorGroups.SingleOrDefault(a => a.GameObject == obj);

            if (actorGroupOfCharacterNode != null)
            {
                // Get APos control track for that game object, and the key-frame in it.
                // For this to work, the cinematic needs to have 1-2 control tracks (normally 2) for APos.
                // (always for 0,0,0 which affects the rest of the template)
                var aPosControlTrack = actorGroupOfCharacterNode.FindProperty("LocalPosition");

                // First component is X, second is Y, and third is Z
                var positionCombined = new Vector3();
                // Tracks fill X, Y and Z in order from their first keyframe; with two tracks Z
                // stays 0, and a fourth track would go past Z.
                int k = 0;

                foreach (var track in aPosControlTrack)
                {
                    positionCombined[k++] = (float) track.Keyframes.First().Value;
                }

                // Returns a value whenever the object has an actor group, even if no position
                // track was found (zero vector).
                return positionCombined;
            }

            return null;
        }

        private Task SetMeshStatesOnLocation(Location location)
        {
            var list = new System.Collections.Generic.List<Task>();
            foreach (var poi in location.Pois)
            {
                list.Add(SetMeshStatesOnPoi(poi));
            }

            // Meshes for all POIs are set at the same time, and the task completes when every one
            // has finished.
            return Task.WhenAll(list);
        }

        private async System.Threading.Tasks.Task SetMeshStatesOnPoi(Poi poi)
        {
            var poiMesh = Campaign.GetActiveMeshOnPoi(poi.POIData);

            // The template must be available before SetMesh uses it.
            await DlcManager.Instance.TemplateRequired(poiMesh);
            await poi.SetMesh(poiMesh);
                
            // Listeners are told only after the new mesh is in place.
            World
                .GetGlobalComponent<EventManager>()
                .OnPoiChanged
                ?.Invoke(poi);
        }
    }
}
