// Stand-in for the Ixtarex engine's UI Point (native engine library absent).
namespace Ixtarex.Engine.UI.Flash.Geom
{
	public struct Point
	{
		public float X, Y;

		public Point(float x, float y) { X = x; Y = y; }

		public static implicit operator Vector2(Point p) { return new Vector2(p.X, p.Y); }
		public static implicit operator Point(Vector2 v) { return new Point(v.X, v.Y); }
	}
}
