// Stand-in for the Ixtarex engine's GraphicsSystem (native engine library absent; rendering is a no-op).
using System;

namespace Ixtarex.Engine
{
	public class GraphicsSystem : ISystem
	{
		public enum ThreadMode
		{
			Serial,
			Parallel,
		}

		public enum VideoDriverFeature
		{
			SHADER_FRAMEBUFFER_FETCH,
		}

		public class RenderPassState
		{
			public IntPtr Handle { get; set; }
			public bool ScissorTestEnable { get; set; }
			public AxisBox2 Scissor { get; set; }
		}

		private RenderTarget renderTarget;

		public string SplashScreen { get; private set; }

		public static bool QueryFeature(VideoDriverFeature feature) => false;

		public void ShowSplashScreen(string fileName) => SplashScreen = fileName;

		public void CommitRenderWarmup() { }

		public void SetRenderTarget(RenderTarget target, ThreadMode mode, Color clearColor) => renderTarget = target;

		public void UnsetRenderTarget() => renderTarget = null;

		public bool HasRenderTarget() => renderTarget != null;

		void ISystem.OnCreate() { }
		void ISystem.OnUpdate(double dt) { }
		void ISystem.OnDestroy() { }
	}
}
