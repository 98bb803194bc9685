// Stand-in for the Ixtarex engine's colour helpers on display objects (not rendered; the colour transform is kept).
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Filters
{
	public static class Colorize
	{
		public static void Tint(this DisplayObject target, Color32 color, float amount = 1f)
		{
			float k = 1f - amount;
			target.ColorTransform = new ColorTransform(new Vector2(k, color.R / 255f * amount), new Vector2(k, color.G / 255f * amount),
				new Vector2(k, color.B / 255f * amount), new Vector2(1f, 0f));
		}

		public static void Tint(this DisplayObject target, uint rgb, float amount = 1f)
		{
			Tint(target, new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255), amount);
		}

		public static void SetSaturation(this DisplayObject target, float saturation) { target.Saturation = saturation; }

		public static void Desaturate(this DisplayObject target, float amount = 1f, float brightness = 0f, float contrast = 0f)
		{
			target.Saturation = 1f - amount;
		}

		public static void ClearColorTransform(this DisplayObject target)
		{
			target.ColorTransform = ColorTransform.Identity;
			target.Saturation = 1f;
		}
	}
}
