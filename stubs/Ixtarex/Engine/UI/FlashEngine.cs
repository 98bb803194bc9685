// Stand-in for the Ixtarex engine's Flash renderer entry points (rendering is a no-op; handles are fake).
using System;
using System.Collections.Generic;
using System.Threading;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine
{
	public class FlashEngine
	{
		private static long nextHandle;
		private readonly Dictionary<object, DisplayObject> nativeObjects = new Dictionary<object, DisplayObject>();
		private float fontMaxScale = 1f;
		private Vector2 glyphTextureCacheSize = new Vector2(2048, 2048);
		private Vector2 bitmapTextureCacheSize = new Vector2(2048, 2048);

		public static FlashEngine Instance { get; } = new FlashEngine();

		private static IntPtr NewHandle() { return new IntPtr(Interlocked.Increment(ref nextHandle)); }

		public IntPtr CreateDisplayContext() { return NewHandle(); }
		public void ReleaseDisplayContext(IntPtr context) { }
		public void SetDisplayContext(IntPtr context) { }
		public void ExecuteDisplayLists(IntPtr context) { }
		public void ExecuteTargetDisplayLists(IntPtr context) { }
		public void ProcessDirtyBitmapData() { }

		public void SetFontScale(float scale) { SWFComponent.GlobalFontScale = scale; }
		public float GetFontMaxScale() { return fontMaxScale; }
		public void SetFontMaxScale(float scale) { fontMaxScale = scale; }
		public Vector2 GetGlyphTextureCacheSize() { return glyphTextureCacheSize; }
		public void SetGlyphTextureCacheSize(Vector2 size) { glyphTextureCacheSize = size; }
		public Vector2 GetBitmapTextureCacheSize() { return bitmapTextureCacheSize; }
		public void SetBitmapTextureCacheSize(Vector2 size) { bitmapTextureCacheSize = size; }

		public void RegisterNativeObject(object nativeObject, DisplayObject owner)
		{
			lock (nativeObjects) nativeObjects[nativeObject] = owner;
		}

		public void DisposeNativeObjectDeferred(object nativeObject)
		{
			lock (nativeObjects) nativeObjects.Remove(nativeObject);
		}

		public static IntPtr CreateCommandList(string name) { return NewHandle(); }
		public static void DestroyCommandList(IntPtr commandList) { }
		public static void RecycleCommandList(IntPtr commandList) { }
		public static void SetCommandList(IntPtr commandList) { }
		public static void ExecuteCommandList(IntPtr commandList) { }
		public static IntPtr GetMainRenderHandler() { return IntPtr.Zero; }
	}
}
