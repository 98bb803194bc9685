// Stand-in for missing mesh art (absent .bdae/.tx files): a blank mesh with a unit bounding box; nothing is drawn.
namespace Ixtarex.Engine
{
    public class PlaceholderMeshComponent : MeshComponent
    {
        public PlaceholderMeshComponent()
        {
            LocalBoundingBox = new AxisBox3(new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f));
        }
    }
}
