// Stand-in for the Ixtarex engine's scroll-clamping helpers on UI rectangles.
using System;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
	public static class ScrollingAreaExtensions
	{
		/// <summary>Limits a move so the content keeps covering the view, overshooting it by at most the stretch borders.</summary>
		public static Vector2 KeepInScrollingArea(this Rectangle content, Rectangle view, Vector2 move, Borders stretch, HorizontalAnchor hAnchor = HorizontalAnchor.None, VerticalAnchor vAnchor = VerticalAnchor.None)
		{
			if (!content.IsValid || !view.IsValid) return move;
			return new Vector2(
				Clamp(content.Left, content.Width, view.Left, view.Width, move.X, stretch.Left, stretch.Right),
				Clamp(content.Top, content.Height, view.Top, view.Height, move.Y, stretch.Top, stretch.Bottom));
		}

		/// <summary>How far the moved content would go past the view's edges (no stretch allowed).</summary>
		public static Vector2 GoingOutOfBounds(this Rectangle content, Rectangle view, Vector2 move)
		{
			if (!content.IsValid || !view.IsValid) return Vector2.Zero;
			return new Vector2(
				move.X - Clamp(content.Left, content.Width, view.Left, view.Width, move.X, 0, 0),
				move.Y - Clamp(content.Top, content.Height, view.Top, view.Height, move.Y, 0, 0));
		}

		private static float Clamp(float start, float size, float viewStart, float viewSize, float delta, float stretchBefore, float stretchAfter)
		{
			float max = viewStart + stretchBefore;
			float min = System.Math.Min(viewStart, viewStart + viewSize - size) - stretchAfter;
			float next = start + delta;
			if (delta > 0 && next > max) return System.Math.Max(0, max - start);
			if (delta < 0 && next < min) return System.Math.Min(0, min - start);
			return delta;
		}
	}
}
