// Stand-in for the Ixtarex engine's native 3D-object-in-UI object (rendering is a no-op; settings are kept).
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash.Media
{
	public class NativeWorldObject
	{
		public float Scale { get; set; } = 1f;
		public IntPtr Object { get; private set; }

		public void SetObject(IntPtr nativeObject) { Object = nativeObject; }
		public void Render(IntPtr renderHandler, RenderNativeData data) { }
	}
}
