// Stand-in for the Ixtarex engine's UI display traversal parameters (native engine library absent).
using System.Collections.Generic;
using Ixtarex.Engine.UI.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public struct DisplayParams
	{
		public Matrix matrix;
		public ColorTransform colorTransform;
		public BlendMode blendMode;
		public bool masked;
		public List<DisplayCallback> displayCallbackList;
		public DisplayMode displayMode;

		public DisplayParams(Matrix matrix, ColorTransform colorTransform, BlendMode blendMode, bool masked, List<DisplayCallback> displayCallbackList, DisplayMode displayMode)
		{
			this.matrix = matrix;
			this.colorTransform = colorTransform;
			this.blendMode = blendMode;
			this.masked = masked;
			this.displayCallbackList = displayCallbackList;
			this.displayMode = displayMode;
		}
	}

	public struct DisplayCallback
	{
		public DisplayObject displayObject;
		public DisplayParams displayParams;

		public DisplayCallback(DisplayObject displayObject, DisplayParams displayParams)
		{
			this.displayObject = displayObject;
			this.displayParams = displayParams;
		}
	}

	public struct RenderNativeData
	{
		public Matrix matrix;
	}
}
