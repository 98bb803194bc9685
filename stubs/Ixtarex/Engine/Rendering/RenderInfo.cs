// Stand-in for the Ixtarex engine's RenderInfo (per-view render data; native engine library absent).
namespace Ixtarex.Engine
{
    public class RenderInfo
    {
        public int ViewId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool MenuVisible { get; set; } = true;
        public bool IsMainView { get; set; } = true;
        public CameraComponent Camera { get; set; }
    }
}
