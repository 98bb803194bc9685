/*
 * Wraps one point of interest on a campaign map: its data row, its scene nodes and the mesh
 * currently shown under its node. The constructor records the starting local positions of the
 * character and notification nodes so that ResetNodePositions can restore them. Template paths are
 * built from the location ID and the POI name. The async SetMesh loads a mesh template under
 * POINode, cancelling the load it started before, and then hands the new object to the synchronous
 * SetMesh. That method destroys the old mesh and looks up the photo node and cinematic component
 * again.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.DataTables;
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Components.CampaignMap.Locations
{
    public class Poi
    {
        private CampaignDataTable.PoiData poiData;
        private Vector3 characterNodePosition;
        private Vector3 notificationNodePosition;
        private GameObject notificationNodeObject;
        private CinematicComponent cinematicNode;
        private CancellationTokenSource setMeshCancellationTokenSource;


        public string LocationID { get; }
        public CampaignDataTable.PoiData POIData => poiData;

        public GameObject POINode { get; }
        public GameObject CharacterNode { get; }
        public GameObject HomelessNode { get; }
        public GameObject NotificationNodeObject => notificationNodeObject;

        public string CurrentPoiMesh { get; private set; }
        public GameObject CurrentPoiMeshObject { get; private set; }
        /// <summary>
        /// Example: location "L1" with POI "P" gives "Templates/Maps/L1/P/", and
        /// GetTemplateWithPath("m") then yields "Templates/Maps/L1/P//m.tx", because the folder
        /// already ends with a slash.
        /// </summary>
        private string TemplateFolder => "Templates/Maps/" + LocationID + "/" + POIData.POI + "/";
        public GameObject PhotoNode { get; private set; }

        public Poi(string locationID, CampaignDataTable.PoiData poiData, GameObject poiNode,
            GameObject characterNodeObject, GameObject homelessNodeObject, GameObject notificationNodeObject)
        {
            LocationID = locationID;
            this.poiData = poiData;
            POINode = poiNode;
            CharacterNode = characterNodeObject;
            HomelessNode = homelessNodeObject;
            this.notificationNodeObject = notificationNodeObject;

            // A missing node records Vector3.Zero as its starting position.
            characterNodePosition = CharacterNode?.LocalPosition ?? Vector3.Zero;
            notificationNodePosition = NotificationNodeObject?.LocalPosition ?? Vector3.Zero;
        }

        public float GetCinematicTime()
        {
            // Returns 0 until the synchronous SetMesh has found a cinematic component.
            return cinematicNode?.Time ?? 0;
        }

        public void ResetNodePositions()
        {
            CharacterNode.LocalPosition = characterNodePosition;
            NotificationNodeObject.LocalPosition = notificationNodePosition;
        }

        public bool IsNarrativeHere(string narrativeId)
        {
            return POIData.IsNarrativeHere(narrativeId);
        }

        public string GetTemplateWithPath(string meshFilename)
        {
            return TemplateFolder + "/" + meshFilename + ".tx";
        }

        public string GetTemplateWithPathForCinematic(string cinematicFileName)
        {
            // Removes every "_Short" occurrence, so "Intro_Short" and "Intro" resolve to the same
            // cinematic file.
            cinematicFileName = cinematicFileName.Replace("_Short", "");
            return TemplateFolder + "/" + cinematicFileName + "_cine.tx";
        }

        public string GetTemplateWithPathForUI(string meshFilename)
        {
            return TemplateFolder + "/" + meshFilename + "_UI.tx";
        }

        public async Task SetMesh(string meshTemplate, CreateOptions options = CreateOptions.None)
        {
            // Asking for the mesh already shown does nothing. CurrentPoiMesh changes only after a
            // load finishes, so repeating a request while its load is pending starts a new load.
            if (meshTemplate != CurrentPoiMesh)
            {
                string poiMeshPath = GetTemplateWithPath(meshTemplate);

                // Cancels the token of the previous request, so only the latest request holds a
                // live token.
                setMeshCancellationTokenSource?.Cancel();
                setMeshCancellationTokenSource = new CancellationTokenSource();
                CancellationToken cancellationToken = setMeshCancellationTokenSource.Token;

                var newMesh = await POINode.AddGameObjectFromFileAsync(poiMeshPath, null, null, null, options,
                    cancellationToken);
                newMesh.CanSave = false;
                // The object is excluded from saving and made clickable before it replaces the old
                // mesh.
                newMesh.MakeItClickable();

                SetMesh(meshTemplate, newMesh);
            }
        }

        /// <summary>
        /// Takes over newMesh as the shown mesh and destroys the object shown before.
        /// </summary>
        public void SetMesh(string meshTemplate, GameObject newMesh)
        {
            CurrentPoiMesh = meshTemplate;

            CurrentPoiMeshObject?.Destroy();
            CurrentPoiMeshObject = newMesh;

            PhotoNode = POINode?.GetChildByName("PhotoShoot", true);

            // SingleOrDefault throws when more than one CinematicComponent is found, and gives
            // null when there is none or when POINode is null.
            cinematicNode = POINode?.AllComponents.OfType<CinematicComponent>().SingleOrDefault();
        }
    }
}
