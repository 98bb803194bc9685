// Stand-in for the Ixtarex engine's UI Rectangle (native engine library absent).
using System;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	public struct Rectangle : IEquatable<Rectangle>
	{
		public float Left, Top, Right, Bottom;

		public static readonly Rectangle Invalid = new Rectangle { Left = float.PositiveInfinity, Top = float.PositiveInfinity, Right = float.NegativeInfinity, Bottom = float.NegativeInfinity };

		public Rectangle(float x, float y, float width, float height)
		{
			Left = x; Top = y; Right = x + width; Bottom = y + height;
		}

		public float X { get { return Left; } set { Right += value - Left; Left = value; } }
		public float Y { get { return Top; } set { Bottom += value - Top; Top = value; } }
		public float Width { get { return Right - Left; } set { Right = Left + value; } }
		public float Height { get { return Bottom - Top; } set { Bottom = Top + value; } }
		public Vector2 Center { get { return new Vector2((Left + Right) * 0.5f, (Top + Bottom) * 0.5f); } }
		public Vector2 Min { get { return new Vector2(Left, Top); } }
		public Vector2 Max { get { return new Vector2(Right, Bottom); } }
		public Vector2 Size { get { return new Vector2(Width, Height); } }
		public bool IsValid { get { return Left <= Right && Top <= Bottom; } }

		public bool ContainsPoint(Vector2 p) { return ContainsPoint(p.X, p.Y); }
		public bool ContainsPoint(float x, float y) { return x >= Left && x <= Right && y >= Top && y <= Bottom; }

		public float GetMinEdge(Orientation orientation) { return orientation == Orientation.Vertical ? Top : Left; }
		public float GetMaxEdge(Orientation orientation) { return orientation == Orientation.Vertical ? Bottom : Right; }

		public Rectangle Union(Rectangle other)
		{
			if (!other.IsValid) return this;
			if (!IsValid) return other;
			return new Rectangle { Left = System.Math.Min(Left, other.Left), Top = System.Math.Min(Top, other.Top), Right = System.Math.Max(Right, other.Right), Bottom = System.Math.Max(Bottom, other.Bottom) };
		}

		public Rectangle Transform(Matrix m)
		{
			if (!IsValid) return this;
			var r = Invalid;
			foreach (var p in new[] { new Vector2(Left, Top), new Vector2(Right, Top), new Vector2(Left, Bottom), new Vector2(Right, Bottom) })
			{
				var q = m * p;
				r.Left = System.Math.Min(r.Left, q.X); r.Top = System.Math.Min(r.Top, q.Y);
				r.Right = System.Math.Max(r.Right, q.X); r.Bottom = System.Math.Max(r.Bottom, q.Y);
			}
			return r;
		}

		public bool Equals(Rectangle o) { return Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom; }
		public override bool Equals(object obj) { return obj is Rectangle r && Equals(r); }
		public override int GetHashCode() { return HashCode.Combine(Left, Top, Right, Bottom); }
		public static bool operator ==(Rectangle a, Rectangle b) { return a.Equals(b); }
		public static bool operator !=(Rectangle a, Rectangle b) { return !a.Equals(b); }
		public override string ToString() { return $"({Left}, {Top}, {Width}, {Height})"; }
	}
}
