// Stand-in for the Ixtarex engine's XyzColor (CIE XYZ colour; native engine library absent).
using System;

namespace Ixtarex.Engine
{
    public struct XyzColor : IEquatable<XyzColor>
    {
        public float X;
        public float Y;
        public float Z;

        public XyzColor(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static XyzColor Mix(XyzColor a, XyzColor b, float ratio) =>
            new XyzColor(a.X + (b.X - a.X) * ratio, a.Y + (b.Y - a.Y) * ratio, a.Z + (b.Z - a.Z) * ratio);

        public static bool operator ==(XyzColor a, XyzColor b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(XyzColor a, XyzColor b) => !(a == b);
        public bool Equals(XyzColor c) => this == c;
        public override bool Equals(object obj) => obj is XyzColor c && this == c;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
