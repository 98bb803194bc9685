/*
 * Fits the water visuals to the size of a box collider and keeps a particle object at the screen's
 * visible bottom. On activation the mesh is fitted once and refitted whenever the collider's shape
 * changes. Deactivation removes that handler.
 */
using Game.Components;
using Game.Utils;
using Ixtarex.Engine;
using System.Linq;

namespace Game.Scripts
{
    [Component("Scripts/Water", false)]
    public class Water : Component
    {
        public GameObject MeshObj { get; set; }
        public GameObject BGTopObj { get; set; }
        public GameObject BGBottomObj { get; set; }
        public GameObject ParticleObj { get; set; }

        public override void OnActivate()
        {
            if (GetComponent<Collider2D>() is BoxCollider2D collider2D)
            {
                UpdateWaterMesh();
                collider2D.OnShapeChanged += UpdateWaterMesh;
            }
        }

        public override void OnDeactivate()
        {
            if (GetComponent<Collider2D>() is {} collider2D)
            {
                collider2D.OnShapeChanged -= UpdateWaterMesh;
            }
        }

        public override void OnUpdate()
        {
            if (ParticleObj == null)
            {
                return;
            }

            // Turns the bottom value from ScissorManager into a screen ratio, casts it into the
            // world, and takes Y where it meets the z = 0 plane.
            float actualtBottom = 1 - World.GetGlobalComponent<ScissorManager>().CalculateActualBottom();
            Plane plane = Plane.FromPointNormal( Vector3.Zero, Vector3.Back);
            float groundYPosition = plane.IntersectWithLine( World.MainCamera.ScreenRatioToWorld( new Vector2( 0, actualtBottom ) ) ).Y;
            ParticleObj.WorldPosition = ParticleObj.WorldPosition.WithY(groundYPosition);
        }

        public void UpdateWaterMesh()
        {

            if (MeshObj == null || BGTopObj == null || BGBottomObj == null)
            {
                return;
            }

            // First throws if the object carries no MeshComponent.
            MeshComponent bgTopMesh = BGTopObj.AllComponents.OfType<MeshComponent>().First();
            float bgTopMeshYExtent = bgTopMesh.WorldBoundingBox.Extent.Y;

            MeshComponent bgBottomMesh = BGBottomObj.AllComponents.OfType<MeshComponent>().First();
            float bgBottomMeshXWorldExtent = bgBottomMesh.WorldBoundingBox.Extent.X;
            float bgBottomLocalHeigh = bgBottomMesh.WorldBoundingBox.Extent.Y - 4.1942f;

            var size = GetComponent<BoxCollider2D>().Size;
            // Half the collider height in the object's local units: a size Y of 10 with a scale Y
            // of 2 gives 2.5.
            MeshObj.LocalPosition = MeshObj.LocalPosition.WithY(size.Y / 2 / GameObject.LocalScale.Y);
            MeshObj.LocalScale = MeshObj.LocalScale.WithX(size.X / bgBottomMeshXWorldExtent);
            // Stretches the bottom background to fill the height left under the top piece. A size
            // Y of 10, a top extent of 2 and a bottom extent of 6.1942 give (10 - 2) / 2 = 4.
            BGBottomObj.LocalScale = BGBottomObj.LocalScale.WithY((size.Y - bgTopMeshYExtent) / bgBottomLocalHeigh);

            if (ParticleObj != null)
            {
                // Divides component by component, so a mesh X scale of 2 gives a particle X scale
                // of 0.5.
                ParticleObj.LocalScale = Vector3.One / MeshObj.LocalScale;
            }
        }
    }
}
