// Stand-in for the Ixtarex engine's RenderLayerSubpassComponent (a custom pass inside a render layer; headless no-op; native engine library absent).
namespace Ixtarex.Engine
{
	public class RenderLayerSubpassComponent : Component
	{
		public int RenderLayer { get; set; }

		protected virtual void BeginPass(GraphicsSystem.RenderPassState state) { }
	}
}
