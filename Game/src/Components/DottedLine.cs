/*
 * Stretches a child mesh along X to draw a row of dots and gives the world-space ends of that row.
 */
using Game.Utils;
using Ixtarex.Engine;
using GameObjectExtension = Game.Utils.GameObjectExtension;

namespace Game.Components
{
    public class DottedLine : Component
    {
        private readonly float positionOffsetX = 0.16500f;
        private readonly float worldPositionZ = 2f;

        /// <summary>
        /// Setting DotCount rescales and moves the mesh; the default of 32 is not applied until the
        /// property is set.
        /// </summary>
        private uint dotCount = 32;
        public uint DotCount { get => dotCount; set { dotCount = value; UpdateTransform(); } }
        public Vector3 StartBound => Mesh.WorldPosition;
        public Vector3 EndBound => GameObjectExtension.LocalToWorld(Mesh, Mesh.LocalPosition * Vector3.Left);

        /// <summary>
        /// Searched among the children on every access; null when no child has a MeshComponent.
        /// </summary>
        private GameObject Mesh => GameObject.GetComponentInChildren<MeshComponent>()?.GameObject;

        public override void OnActivate() => GameObject.WorldPosition = GameObject.WorldPosition.WithZ(worldPositionZ);

        private void UpdateTransform()
        {
            if (Mesh is null)
            {
                LogMissingMeshWarning();
                return;
            }

            Mesh.LocalScale = GameObject.LocalScale.WithX(dotCount);
            // Moves the mesh two units left per dot plus a fixed offset; for example, 32 dots give
            // an X of -63.835.
            Mesh.LocalPosition = new Vector3(-dotCount * 2 + positionOffsetX, 0, 0);
        }

        private void LogMissingMeshWarning()
        {
        }
    }
}
