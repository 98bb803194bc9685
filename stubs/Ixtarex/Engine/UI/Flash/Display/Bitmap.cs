// Stand-in for the Ixtarex engine's Bitmap display object (not rendered; its bounds follow the bitmap data's size).
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class Bitmap : DisplayObject
	{
		public Bitmap(BitmapData bitmapData, bool pixelSnapping = false)
		{
			BitmapData = bitmapData;
			PixelSnapping = pixelSnapping;
		}

		public BitmapData BitmapData { get; set; }
		public bool PixelSnapping { get; set; }

		public override Rectangle UpdateLocalBounds()
		{
			return BitmapData != null ? new Rectangle(0, 0, BitmapData.Width, BitmapData.Height) : base.UpdateLocalBounds();
		}
	}
}
