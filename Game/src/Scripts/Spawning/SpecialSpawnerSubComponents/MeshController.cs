/*
 * Keeps a spawner's visuals in step with its spawning point: one mesh takes the rotation of the
 * spawn direction while the icon mesh gets the inverse rotation, and the label shows the tag name
 * of a sample tile.
 */
using Game.Components;
using Game.Labels;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts.Spawning.SpecialSpawnerSubComponents
{
    public class MeshController
    {
        public GameObject NameProvider { get; set; }
        public SpawningPoint SpawningPoint { get; set; }
        public GameObject RotateMesh { get; set; }
        public GameObject IconMesh { get; set; }
        public LabelTile LabelTile { get; set; }
        public void UpdateMeshDirection()
        {
            Vector3 defaultForward = Vector3.Front;
            Quaternion rotation = this.SpawningPoint.Direction.ToQuaternion(defaultForward);
            Quaternion inverseRotation = rotation.Inverse();
            RotateMesh.LocalRotation = rotation;
            IconMesh.LocalRotation = inverseRotation;
        }

        public void UpdateMeshLabelTile()
        {
            // Generates a throwaway tile only to read its tag name, then destroys it; if nothing
            // was generated or no tag was found, the label keeps its previous type.
            GameObject tileGameObject = this.SpawningPoint.Generate();
            Tag tag = tileGameObject?.GetComponentInChildren<Tag>();
            string tagName = tag?.TagName;
            tileGameObject?.Destroy();
            if (tagName == null)
            {
                string message = NameProvider.Name + " SpecialSpawner has no spawn target or tag name on UpdateMeshLabelTile";
            }
            else
            {
                this.LabelTile.TileType = tagName;
            }
        }
    }
}
