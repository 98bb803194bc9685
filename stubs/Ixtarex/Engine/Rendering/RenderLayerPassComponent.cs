// Stand-in for the Ixtarex engine's RenderLayerPassComponent (renders one layer into a target; headless no-op; native engine library absent).
namespace Ixtarex.Engine
{
    public class RenderLayerPassComponent : Component
    {
        public int RenderLayer { get; set; }
        public RenderTarget RenderTarget { get; set; }

        protected virtual void BeginPass() { }
        protected virtual void EndPass() { }
    }
}
