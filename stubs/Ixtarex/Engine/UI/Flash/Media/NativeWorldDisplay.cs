// Stand-in for the Ixtarex engine's native 3D-view-in-UI object (rendering is a no-op; settings are kept).
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash.Media
{
	public class NativeWorldDisplay
	{
		[Flags]
		public enum ClearOptions { None = 0, Color = 1, Depth = 2, Stencil = 4, DepthStencil = 6, All = 7 }

		public ClearOptions ClearOption { get; set; } = ClearOptions.All;
		public bool Ortho { get; set; }
		public float NearPlane { get; set; } = 0.1f;
		public float FarPlane { get; set; } = 20000f;
		public float CameraPosY { get; set; }
		public IntPtr Root { get; private set; }

		public void SetRoot(IntPtr root) { Root = root; }
		public void Advance(uint milliseconds) { }
		public void Render(IntPtr renderHandler, RenderNativeData data) { }
		public bool TryGetWorldToScreen(Vector3 worldPosition, Vector2 screenSize, IntPtr result) { return false; }
	}
}
