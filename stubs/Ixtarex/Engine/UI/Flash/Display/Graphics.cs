// Stand-in for the Ixtarex engine's UI vector drawing API (drawing is a no-op; the drawn bounds are kept).
using System;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public enum GradientType { Linear, Radial }

	public class Graphics
	{
		private Vector2 pen;

		public bool EnableAntiAliasing { get; set; }

		public Rectangle Bounds { get; private set; } = Rectangle.Invalid;

		private void Extend(float x, float y, float w, float h) { Bounds = Bounds.Union(new Rectangle(x, y, w, h)); }

		public void Clear() { Bounds = Rectangle.Invalid; }
		public void BeginFill(Color32 color, float alpha = 1f) { }
		public void BeginFill(uint color, float alpha = 1f) { }
		public void BeginGradientFill(GradientType type, Color32[] colors, float[] ratios, Rectangle box, Matrix? matrix = null) { }
		public void EndFill() { }
		public void LineStyle(float thickness = 1f) { }
		public void LineStyle(Color32 color, float thickness = 1f) { }
		public void LineStyle(float thickness, Color32 color, float alpha = 1f) { }
		public void MoveTo(float x, float y) { pen = new Vector2(x, y); }
		public void LineTo(float x, float y)
		{
			Extend(System.Math.Min(pen.X, x), System.Math.Min(pen.Y, y), System.Math.Abs(x - pen.X), System.Math.Abs(y - pen.Y));
			pen = new Vector2(x, y);
		}
		public void DrawRect(Rectangle r) { if (r.IsValid) Extend(r.X, r.Y, r.Width, r.Height); }
		public void DrawRect(float x, float y, float width, float height) { Extend(x, y, width, height); }
		public void DrawRoundRect(float x, float y, float width, float height, float ellipseWidth, float ellipseHeight = float.NaN) { Extend(x, y, width, height); }
		public void DrawRoundRect(Rectangle r, float ellipseWidth, float ellipseHeight = float.NaN) { DrawRect(r); }
		public void DrawCircle(float x, float y, float radius) { Extend(x - radius, y - radius, 2 * radius, 2 * radius); }
		public void DrawEllipse(float x, float y, float width, float height) { Extend(x, y, width, height); }
	}
}
