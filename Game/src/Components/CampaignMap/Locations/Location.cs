/*
 * Wraps one loaded campaign-map location. It keeps the location's data and root object, finds one
 * Poi per data entry by node name, computes a flat X/Z bounding box from the meshes, and sets up
 * the "mesh_height" child as a pickable collider. Regions are built per Poi when enabled and
 * dropped when disabled, so the Regions map is either empty or holds every non-InterPOI Poi. A Poi
 * whose mask file exists gets a locked region with greyout planes, and any other Poi gets an
 * unlocked one. Disposing destroys the root object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using static Game.DataTables.CampaignDataTable;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Utils;

namespace Game.Components.CampaignMap.Locations
{
    public class Location : IDisposable
    {
        /// <summary>
        /// Gets the location data.
        /// </summary>
        public LocationData LocationData { get; }
        
        /// <summary>
        /// Gets the game object corresponding to the location.
        /// </summary>
        public GameObject GameObject { get; }
        
        /// <summary>
        /// A list of all event points on this location.
        /// </summary>
        public List<Poi> Pois { get; }
        
        /// <summary>
        /// Only the buildings
        /// </summary>
        public IEnumerable<Poi> BuildingPois => Pois.Where(pol => pol.POIData.Type == PoiType.Building);
        
        /// <summary>
        /// Gets the bounding box of this location.
        /// </summary>
        public AxisBox2 LocationBounds { get; }

        /// <summary>
        /// Gets the location's heightmap object. It can be used for raycasting. 
        /// </summary>
        public LegacyMeshColliderComponent HeightMap { get; private set; }

        /// <summary>
        /// Mapping between PoIs (values from <see cref="Pois"/>) and their regions.
        /// </summary>
        public Dictionary<Poi, Region> Regions { get; private set; }

        /// <summary>
        /// The order matters here. SetupHeightMap reads the GameObject property, and
        /// SetRegionsEnabled needs both Pois and a non-null Regions, so the empty dictionary must
        /// be assigned before regions are first built.
        /// </summary>
        public Location(LocationData locationData, GameObject locationObject)
        {
            LocationData = locationData;
            GameObject = locationObject;
            LocationBounds = CalculateLocationBounds(locationObject);
            SetupHeightMap();

            Pois = CreatePois(locationData, locationObject);
            Regions = new Dictionary<Poi, Region>();

            SetRegionsEnabled(true);
        }
        
        /// <summary>
        /// First throws InvalidOperationException when no child is named "mesh_height". An existing
        /// collider is reused by GetOrAddComponent rather than duplicated.
        /// </summary>
        private void SetupHeightMap()
        {
            var heightMapObject = GameObject
                .Children
                .First(c => c.Name == "mesh_height");

            var heightMap = heightMapObject.GetOrAddComponent<LegacyMeshColliderComponent>();
            heightMap.AllowDisabledMeshCollision = true; // Necessary for object picking.
            heightMap.Pickable = true;
            heightMap.CollisionLayerName = "Static";
            HeightMap = heightMap;
        }

        public void Dispose()
        {
            GameObject.Destroy();
        }

        /// <summary>
        /// Both directions are idempotent: enabling keeps an already filled map, and disabling an
        /// empty map does nothing.
        /// </summary>
        public void SetRegionsEnabled(bool value)
        {
            if (value)
            {
                CreateRegions();
            }
            else
            {
                ClearRegions();
            }
        }

        private void CreateRegions()
        {
            if (!Regions.Any())
            {
                // Assigns a new dictionary instead of filling the current one, so a reference to
                // Regions taken earlier keeps pointing at the old instance.
                Regions = CreateRegions(GameObject, Pois);
            }
        }

        private void ClearRegions()
        {
            if (Regions.Any())
            {
                foreach (var region in Regions.Values)
                {
                    region.UnlockInstantly();
                }
                Regions.Clear();
            }
        }

        private Dictionary<Poi, Region> CreateRegions(GameObject locationObject, IEnumerable<Poi> pois)
        {
            var poiToRegion = new Dictionary<Poi, Region>();

            // InterPOI entries never get a region. If a Poi appears twice, the indexer keeps the
            // last region instead of throwing.
            foreach (Poi poi in pois.Where(p => p.POIData.Type != PoiType.InterPOI))
            {
                poiToRegion[poi] = CreateRegion(locationObject, poi);
            }
            return poiToRegion;
        }

        /// <summary>
        /// The mask path is derived from the Poi's node name, and whether that file exists decides
        /// between locked and unlocked settings.
        /// </summary>
        private Region CreateRegion(GameObject locationObject, Poi poi)
        {
            Region region = null;
            string mask = Region.GetPathOf(poi.POIData.POI);

            if (GlfStream.Exists(mask))
            {
                // The same mask file is loaded twice and both copies are excluded from saving: one
                // copy uses the Increment technique and render layer, the other uses Decrement.
                var greyoutIncrementPlane = GameObject.AddGameObjectFromFile(mask);
                var greyoutDecrementPlane = GameObject.AddGameObjectFromFile(mask);

                greyoutIncrementPlane.CanSave = false;
                greyoutDecrementPlane.CanSave = false;
                SetTechnique(greyoutIncrementPlane, "Increment");
                SetTechnique(greyoutDecrementPlane, "Decrement");

                greyoutIncrementPlane.RenderLayers = $"{World.RenderLayer.GreyoutIncrement}";
                greyoutDecrementPlane.RenderLayers = $"{World.RenderLayer.GreyoutDecrement}";
                
                region = new Region(new Region.LockedSettings
                {
                    Poi = poi,
                    Parent = GameObject,
                    GrayoutIncrementObject = greyoutIncrementPlane,
                    GrayoutDecrementObject = greyoutDecrementPlane,
                    CutoutObjectLoader = () =>
                    {
                        // The cutout is not built here. This code runs only when the Region calls
                        // the loader, and each call creates a new "Cutout" child of the location,
                        // centred on the Poi's character node at 0.05 scale.
                        var cutoutParent = GameObject.AddGameObject(null, "Cutout");
                        cutoutParent.CanSave = false;
                        
                        cutoutParent.WorldPosition = poi.CharacterNode.WorldPosition;
                        cutoutParent.LocalScale = Vector3.One * 0.05f;
                        
                        // Both spheres use one mesh. The increment copy culls front faces, so its
                        // inside is drawn, while the decrement copy culls back faces, so its
                        // outside is drawn.
                        var cutoutIncrementObj = cutoutParent.AddGameObjectFromFile("3d/Maps/Gray_meshes/gray_sphere.bdae");
                        var cutoutDecrementObj = cutoutParent.AddGameObjectFromFile("3d/Maps/Gray_meshes/gray_sphere.bdae");
                        
                        SetTechnique(cutoutIncrementObj, "Increment");
                        SetTechnique(cutoutDecrementObj, "Decrement");

                        cutoutIncrementObj.EnumerateMaterialComponents()
                            .ForEach(m => m.CullMode = CullMode.Front);
                        
                        cutoutDecrementObj.EnumerateMaterialComponents()
                            .ForEach(m => m.CullMode = CullMode.Back);

                        cutoutIncrementObj.RenderLayers = $"{World.RenderLayer.GreyoutCutoutIncrement}";
                        cutoutDecrementObj.RenderLayers = $"{World.RenderLayer.GreyoutCutoutDecrement}";

                        return cutoutParent;
                    },
                });
            }
            else
            {
                // Without a mask file, the region carries only its Poi and no greyout objects.
                region = new Region(new Region.UnlockedSettings
                {
                    Poi = poi
                });
            }
            return region;
        }
        public float GetAnimationTimeMs()
        {
            // Returns -1 when the root object has no EmbeddedAnimatorComponent, so callers can
            // tell a missing animator apart from a time of zero.
            return GetAnimator()?.TimeMS ?? -1f;
        }

        public EmbeddedAnimatorComponent GetAnimator()
        {
            return GameObject.GetComponent<EmbeddedAnimatorComponent>();
        }

        /// <summary>
        /// Pois come out in the order of locationData.Pois. For a POI named Farm, the nodes looked
        /// up are Farm, Farm_Notification and Farm_Character, plus Farm_Homeless when the type is
        /// Building or Transport; for other types the homeless node is null.
        /// </summary>
        private List<Poi> CreatePois(LocationData locationData, GameObject mapsParent)
        {
            GameObject GetMandatoryNode(string nodeName)
            {
                return mapsParent.GetChildByName(nodeName, true);
            }

            var pois = new List<Poi>();
            foreach (var poiData in locationData.Pois)
            {
                var poiNodeName = poiData.POI;
                var mapPoi = GetMandatoryNode(poiNodeName);
                var notificationNode = GetMandatoryNode(poiData.POI + "_Notification");
                var characterNode = GetMandatoryNode(poiData.POI + "_Character");

                // homeLess nodes are present only for buildings and transports
                var homelessNode = UsesHomelessNode(poiData.Type)
                    ? GetMandatoryNode(poiData.POI + "_Homeless")
                    : null;
                    
                var poi = new Poi(LocationData.Id, poiData,
                    mapPoi,
                    characterNode, homelessNode, notificationNode);
                pois.Add(poi);
            }
            return pois;
        }

        private bool UsesHomelessNode(PoiType poiType)
        {
            return poiType == PoiType.Building || poiType == PoiType.Transport;
        }

        /// <summary>
        /// Only X and Z are kept, and editor-only meshes and invalid corner points are ignored. For
        /// example, corners (1, 5, -2) and (4, 0, 3) give a box from (1, -2) to (4, 3). If no valid
        /// points remain, the Min calls throw InvalidOperationException.
        /// </summary>
        private AxisBox2 CalculateLocationBounds(GameObject loationRoot)
        {
            var meshBoundingBoxes = loationRoot.AllComponents
                .OfType<MeshComponent>()
                .Where(mesh => !mesh.IsEditorOnly())
                .Select(mesh => mesh.WorldBoundingBox);

            var pointList = meshBoundingBoxes
                .SelectMany(boundingBox => boundingBox.Points)
                .Where(point => point.IsValid)
                .ToList();

            var xMin = pointList.Min(point => point.X);
            var zMin = pointList.Min(point => point.Z);
            var xMax = pointList.Max(point => point.X);
            var zMax = pointList.Max(point => point.Z);

            return AxisBox2.FromPoints(new Vector2(xMin, zMin), new Vector2(xMax, zMax));
        }

        /// <summary>
        /// Sets the technique on every material component the object enumerates. Because it is
        /// internal static, other types in the assembly can call it.
        /// </summary>
        internal static void SetTechnique(GameObject gameObject, string technique)
        {
            foreach (var material in gameObject.EnumerateMaterialComponents())
            {
                material.Technique = technique;
            }
        }
    }
}
