// Stand-in for the Ixtarex engine's Line3 (3D line segment; native engine library absent).
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Line3
    {
        public Vector3 Start;
        public Vector3 End;

        public Line3(Vector3 start, Vector3 end) { Start = start; End = end; }

        public Vector3 Vector => End - Start;
        public Vector3 Direction => (End - Start).GetNormalized();
        public float Length => (End - Start).Length;
        public Vector3 Middle => (Start + End) * 0.5f;

        public static Line3 FromPoints(Vector3 start, Vector3 end) => new Line3(start, end);
        public static Line3 FromPointDirection(Vector3 point, Vector3 direction) => new Line3(point, point + direction);

        public Vector3 NearestPointToPosition(Vector3 p)
        {
            Vector3 r = End - Start;
            float l = r.LengthSq;
            return l == 0f ? Start : Start + r * Math.Clamp((p - Start).Dot(r) / l, 0f, 1f);
        }

        public float DistanceSqToPoint(Vector3 p) => (NearestPointToPosition(p) - p).LengthSq;
        public float DistanceToPoint(Vector3 p) => (NearestPointToPosition(p) - p).Length;

        public override string ToString() => $"[{Start} - {End}]";
    }
}
