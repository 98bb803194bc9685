// Stand-in for the Ixtarex engine's SWF file renderer hooks (rendering is a no-op).
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine
{
	public static class SWFFile
	{
		public static float CameraDistance { get; set; } = 1000f;

		public static float GetCameraDistance() { return CameraDistance; }
		public static void BeginRender(AxisBox2 viewport) { }
		public static void PreRender(Stage stage) { }
		public static void EndRender() { }
	}
}
