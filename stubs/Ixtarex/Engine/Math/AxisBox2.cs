// Stand-in for the Ixtarex engine's AxisBox2 (axis-aligned 2D box; native engine library absent).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct AxisBox2 : IEquatable<AxisBox2>
    {
        public Vector2 MinEdge;
        public Vector2 MaxEdge;

        public static readonly AxisBox2 Empty = new AxisBox2(new Vector2(float.PositiveInfinity), new Vector2(float.NegativeInfinity));

        public AxisBox2(Vector2 minEdge, Vector2 maxEdge) { MinEdge = minEdge; MaxEdge = maxEdge; }

        public Vector2 Extent => MaxEdge - MinEdge;
        public Vector2 Size => MaxEdge - MinEdge;
        public Vector2 Center => (MinEdge + MaxEdge) * 0.5f;
        public float Width => MaxEdge.X - MinEdge.X;
        public float Height => MaxEdge.Y - MinEdge.Y;
        public bool IsEmpty => MinEdge.X > MaxEdge.X || MinEdge.Y > MaxEdge.Y;
        public bool IsValid => !IsEmpty && MinEdge.IsValid && MaxEdge.IsValid;

        public bool Contains(Vector2 p) => p.X >= MinEdge.X && p.X <= MaxEdge.X && p.Y >= MinEdge.Y && p.Y <= MaxEdge.Y;
        public bool Contains(Vector3 p) => Contains(p.ToVector2());
        public bool Contains(AxisBox2 b) => Contains(b.MinEdge) && Contains(b.MaxEdge);
        public bool Intersects(AxisBox2 b) => MinEdge.X <= b.MaxEdge.X && MaxEdge.X >= b.MinEdge.X && MinEdge.Y <= b.MaxEdge.Y && MaxEdge.Y >= b.MinEdge.Y;
        public AxisBox2 Translate(Vector2 offset) => new AxisBox2(MinEdge + offset, MaxEdge + offset);
        public AxisBox2 Expand(Vector2 p) => new AxisBox2(Vector2.Min(MinEdge, p), Vector2.Max(MaxEdge, p));

        public static AxisBox2 FromOrderedPoints(Vector2 min, Vector2 max) => new AxisBox2(min, max);
        public static AxisBox2 FromPoints(Vector2 a, Vector2 b) => new AxisBox2(Vector2.Min(a, b), Vector2.Max(a, b));
        public static AxisBox2 FromPoints(params Vector2[] points) => FromPoints((IEnumerable<Vector2>)points);

        public static AxisBox2 FromPoints(IEnumerable<Vector2> points)
        {
            var box = Empty;
            foreach (var p in points)
                box = box.Expand(p);
            return box;
        }

        // point is the centre of the box.
        public static AxisBox2 FromPointSize(Vector2 point, Vector2 size) => FromPoints(point - size * 0.5f, point + size * 0.5f);
        public static AxisBox2 FromPointSize(Vector2 point, float size) => FromPointSize(point, new Vector2(size));
        public static AxisBox2 Union(AxisBox2 a, AxisBox2 b) => new AxisBox2(Vector2.Min(a.MinEdge, b.MinEdge), Vector2.Max(a.MaxEdge, b.MaxEdge));

        public static AxisBox2 Intersection(AxisBox2 a, AxisBox2 b) => new AxisBox2(Vector2.Max(a.MinEdge, b.MinEdge), Vector2.Min(a.MaxEdge, b.MaxEdge));

        public static bool operator ==(AxisBox2 a, AxisBox2 b) => a.MinEdge == b.MinEdge && a.MaxEdge == b.MaxEdge;
        public static bool operator !=(AxisBox2 a, AxisBox2 b) => !(a == b);
        public bool Equals(AxisBox2 b) => this == b;
        public override bool Equals(object obj) => obj is AxisBox2 b && this == b;
        public override int GetHashCode() => HashCode.Combine(MinEdge, MaxEdge);
        public override string ToString() => $"[{MinEdge} - {MaxEdge}]";
    }
}
