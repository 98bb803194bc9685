// Stand-in for the Ixtarex engine's AxisBox3 (axis-aligned 3D box; native engine library absent).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct AxisBox3 : IEquatable<AxisBox3>
    {
        public Vector3 MinEdge;
        public Vector3 MaxEdge;

        public static readonly AxisBox3 Empty = new AxisBox3(new Vector3(float.PositiveInfinity), new Vector3(float.NegativeInfinity));

        public AxisBox3(Vector3 minEdge, Vector3 maxEdge) { MinEdge = minEdge; MaxEdge = maxEdge; }

        public Vector3 Extent => MaxEdge - MinEdge;
        public Vector3 Size => MaxEdge - MinEdge;
        public Vector3 Center => (MinEdge + MaxEdge) * 0.5f;
        public float Width => MaxEdge.X - MinEdge.X;
        public float Height => MaxEdge.Y - MinEdge.Y;
        public float Depth => MaxEdge.Z - MinEdge.Z;
        public bool IsEmpty => MinEdge.X > MaxEdge.X || MinEdge.Y > MaxEdge.Y || MinEdge.Z > MaxEdge.Z;
        public bool IsValid => !IsEmpty && MinEdge.IsValid && MaxEdge.IsValid;

        public bool Contains(Vector3 p) => p.X >= MinEdge.X && p.X <= MaxEdge.X && p.Y >= MinEdge.Y && p.Y <= MaxEdge.Y && p.Z >= MinEdge.Z && p.Z <= MaxEdge.Z;
        public bool Contains(AxisBox3 b) => Contains(b.MinEdge) && Contains(b.MaxEdge);
        public bool Intersects(AxisBox3 b) => MinEdge.X <= b.MaxEdge.X && MaxEdge.X >= b.MinEdge.X && MinEdge.Y <= b.MaxEdge.Y && MaxEdge.Y >= b.MinEdge.Y && MinEdge.Z <= b.MaxEdge.Z && MaxEdge.Z >= b.MinEdge.Z;
        public Vector3[] Points
        {
            get
            {
                var p = new Vector3[8];
                for (int i = 0; i < 8; i++)
                    p[i] = new Vector3((i & 1) == 0 ? MinEdge.X : MaxEdge.X, (i & 2) == 0 ? MinEdge.Y : MaxEdge.Y, (i & 4) == 0 ? MinEdge.Z : MaxEdge.Z);
                return p;
            }
        }

        public AxisBox3 Translate(Vector3 offset) => new AxisBox3(MinEdge + offset, MaxEdge + offset);
        public AxisBox3 Expand(Vector3 p) => new AxisBox3(Vector3.Min(MinEdge, p), Vector3.Max(MaxEdge, p));

        public static AxisBox3 FromOrderedPoints(Vector3 min, Vector3 max) => new AxisBox3(min, max);
        public static AxisBox3 FromPoints(Vector3 a, Vector3 b) => new AxisBox3(Vector3.Min(a, b), Vector3.Max(a, b));
        public static AxisBox3 FromPoints(params Vector3[] points) => FromPoints((IEnumerable<Vector3>)points);

        public static AxisBox3 FromPoints(IEnumerable<Vector3> points)
        {
            var box = Empty;
            foreach (var p in points)
                box = box.Expand(p);
            return box;
        }

        // point is the centre of the box.
        public static AxisBox3 FromPointSize(Vector3 point, Vector3 size) => FromPoints(point - size * 0.5f, point + size * 0.5f);
        public static AxisBox3 Union(AxisBox3 a, AxisBox3 b) => new AxisBox3(Vector3.Min(a.MinEdge, b.MinEdge), Vector3.Max(a.MaxEdge, b.MaxEdge));

        public static AxisBox3 Intersection(AxisBox3 a, AxisBox3 b) => new AxisBox3(Vector3.Max(a.MinEdge, b.MinEdge), Vector3.Min(a.MaxEdge, b.MaxEdge));

        public static bool operator ==(AxisBox3 a, AxisBox3 b) => a.MinEdge == b.MinEdge && a.MaxEdge == b.MaxEdge;
        public static bool operator !=(AxisBox3 a, AxisBox3 b) => !(a == b);
        public bool Equals(AxisBox3 b) => this == b;
        public override bool Equals(object obj) => obj is AxisBox3 b && this == b;
        public override int GetHashCode() => HashCode.Combine(MinEdge, MaxEdge);
        public override string ToString() => $"[{MinEdge} - {MaxEdge}]";
    }
}
