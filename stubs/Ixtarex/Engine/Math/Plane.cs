// Stand-in for the Ixtarex engine's Plane (native engine library absent).
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    // Points p with Normal·p + D = 0.
    [StructLayout(LayoutKind.Sequential)]
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public static readonly Plane XY = FromPointNormal(Vector3.Zero, Vector3.Back);
        public static readonly Plane XZ = FromPointNormal(Vector3.Zero, Vector3.Up);
        public static readonly Plane YZ = FromPointNormal(Vector3.Zero, Vector3.Right);

        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }

        public static Plane FromPointNormal(Vector3 point, Vector3 normal)
        {
            normal = normal.GetNormalized();
            return new Plane(normal, -normal.Dot(point));
        }

        // Plane through the origin spanned by a and b.
        public static Plane FromVectors(Vector3 a, Vector3 b) => FromPointNormal(Vector3.Zero, a.Cross(b));
        public static Plane FromPoints(Vector3 a, Vector3 b, Vector3 c) => FromPointNormal(a, (b - a).Cross(c - a));

        public float DistanceToPoint(Vector3 p) => Normal.Dot(p) + D;
        public Vector3 ProjectPoint(Vector3 p) => p - Normal * DistanceToPoint(p);

        // Crossing point with the infinite line through line.Start and line.End; NaN when parallel.
        public Vector3 IntersectWithLine(Line3 line)
        {
            Vector3 r = line.End - line.Start;
            float d = Normal.Dot(r);
            if (Math.Abs(d) < 1e-9f)
                return Vector3.NaN;
            return line.Start + r * (-DistanceToPoint(line.Start) / d);
        }
    }
}
