// Stand-in for the Ixtarex engine's Line2 (2D line segment; native engine library absent).
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Line2
    {
        public Vector2 Start;
        public Vector2 End;

        public Line2(Vector2 start, Vector2 end) { Start = start; End = end; }

        public Vector2 Vector => End - Start;
        public Vector2 Direction => (End - Start).GetNormalized();
        public float Length => (End - Start).Length;
        public Vector2 Middle => (Start + End) * 0.5f;

        public static Line2 FromPoints(Vector2 start, Vector2 end) => new Line2(start, end);
        public static Line2 FromPointDirection(Vector2 point, Vector2 direction) => new Line2(point, point + direction);

        // Crossing point of the two infinite lines; NaN when they are parallel.
        public Vector2 Intersect(Line2 other)
        {
            Vector2 r = End - Start, s = other.End - other.Start;
            float d = r.Cross(s);
            if (Math.Abs(d) < 1e-9f)
                return Vector2.NaN;
            return Start + r * ((other.Start - Start).Cross(s) / d);
        }

        public Vector2 NearestPointToPosition(Vector2 p)
        {
            Vector2 r = End - Start;
            float l = r.LengthSq;
            return l == 0f ? Start : Start + r * Math.Clamp((p - Start).Dot(r) / l, 0f, 1f);
        }

        public float DistanceSqToPoint(Vector2 p) => (NearestPointToPosition(p) - p).LengthSq;
        public float DistanceToPoint(Vector2 p) => (NearestPointToPosition(p) - p).Length;

        public override string ToString() => $"[{Start} - {End}]";
    }
}
