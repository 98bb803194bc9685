// Stand-in for the Ixtarex engine's group layout helpers on display objects.
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public static class DisplayObjectExtensions
	{
		public static Rectangle GetAlignmentBounds(this IEnumerable<DisplayObject> objects, DisplayObject scope = null)
		{
			var r = Rectangle.Invalid;
			foreach (var o in objects) r = r.Union(o.GetAlignmentBounds(scope));
			return r;
		}

		/// <summary>Moves the group as one block, as DisplayObject.PositionRelativeTo moves one object.</summary>
		public static void PositionRelativeTo(this IEnumerable<DisplayObject> objects, Rectangle target, VerticalAnchor vAnchor = VerticalAnchor.None, float vOffset = 0, bool keepInsideInnerSpace = false, HorizontalAnchor hAnchor = HorizontalAnchor.None, float hOffset = 0, bool useAlignmentBounds = false)
		{
			var list = objects.Where(o => o != null).ToArray();
			if (list.Length == 0) return;
			var b = list.GetAlignmentBounds();
			if (!b.IsValid) b = new Rectangle(list[0].X, list[0].Y, 0, 0);
			float dx = LayoutMath.Place(b.Left, b.Width, target.Left, target.Width, (int)hAnchor, hOffset, keepInsideInnerSpace) - b.Left;
			float dy = LayoutMath.Place(b.Top, b.Height, target.Top, target.Height, (int)vAnchor, vOffset, keepInsideInnerSpace) - b.Top;
			foreach (var o in list) { o.X += dx; o.Y += dy; }
		}

		/// <summary>Lines the objects up along each axis that has an anchor, spaced by that axis' spacing.</summary>
		public static void Distribute(this IEnumerable<DisplayObject> objects, Rectangle bounds, VerticalAnchor vAnchor = VerticalAnchor.None, float vSpacing = 0, bool alwaysUseSpacing = true, HorizontalAnchor hAnchor = HorizontalAnchor.None, float hSpacing = 0, bool useAlignmentBounds = false)
		{
			var list = objects.Where(o => o != null).ToArray();
			if (list.Length == 0) return;
			if (hAnchor != HorizontalAnchor.None) Line(list, bounds.Left, bounds.Width, (int)hAnchor, hSpacing, alwaysUseSpacing, true);
			if (vAnchor != VerticalAnchor.None) Line(list, bounds.Top, bounds.Height, (int)vAnchor, vSpacing, alwaysUseSpacing, false);
		}

		private static void Line(DisplayObject[] list, float start, float size, int anchor, float spacing, bool alwaysUseSpacing, bool horizontal)
		{
			var sizes = list.Select(o => { var b = o.GetAlignmentBounds(); return b.IsValid ? (horizontal ? b.Width : b.Height) : 0f; }).ToArray();
			float total = sizes.Sum() + spacing * (list.Length - 1);
			if (!alwaysUseSpacing && anchor == 4 && list.Length > 1) spacing = (size - sizes.Sum()) / (list.Length - 1);
			float pos = LayoutMath.Place(start, total, start, size, anchor, 0, true);
			for (int i = 0; i < list.Length; i++)
			{
				var b = list[i].GetAlignmentBounds();
				float current = b.IsValid ? (horizontal ? b.Left : b.Top) : (horizontal ? list[i].X : list[i].Y);
				if (horizontal) list[i].X += pos - current; else list[i].Y += pos - current;
				pos += sizes[i] + spacing;
			}
		}
	}
}
