// Stand-in for the Ixtarex engine's Vector2 (native engine library absent).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public static readonly Vector2 Zero = new Vector2(0f, 0f);
        public static readonly Vector2 One = new Vector2(1f, 1f);
        public static readonly Vector2 UnitX = new Vector2(1f, 0f);
        public static readonly Vector2 UnitY = new Vector2(0f, 1f);
        public static readonly Vector2 NaN = new Vector2(float.NaN, float.NaN);

        public Vector2(float x, float y) { X = x; Y = y; }
        public Vector2(float v) { X = v; Y = v; }
        public Vector2(Vector3 v) { X = v.X; Y = v.Y; }

        public float this[int i]
        {
            get { return i == 0 ? X : i == 1 ? Y : throw new IndexOutOfRangeException(); }
            set { if (i == 0) X = value; else if (i == 1) Y = value; else throw new IndexOutOfRangeException(); }
        }

        public float Length => (float)Math.Sqrt(X * X + Y * Y);
        public float LengthSq => X * X + Y * Y;
        public Vector2 Perpendicular => new Vector2(-Y, X);
        public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y);
        public bool IsValid => float.IsFinite(X) && float.IsFinite(Y);
        public bool IsZero => X == 0f && Y == 0f;

        public float Normalize()
        {
            float l = Length;
            if (l > 0f) { X /= l; Y /= l; }
            return l;
        }

        public Vector2 GetNormalized() { var v = this; v.Normalize(); return v; }
        public float Dot(Vector2 v) => X * v.X + Y * v.Y;
        public float Cross(Vector2 v) => X * v.Y - Y * v.X;
        public float Distance(Vector2 v) => (this - v).Length;
        public float DistanceSq(Vector2 v) => (this - v).LengthSq;
        public Vector2 WithX(float x) => new Vector2(x, Y);
        public Vector2 WithY(float y) => new Vector2(X, y);
        public Vector3 ToVector3(float z = 0f) => new Vector3(X, Y, z);
        public Angle AngleBetween(Vector2 v) => AngleBetween(this, v);

        public bool IsPointInsidePolygon(IList<Vector2> polygon)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                Vector2 a = polygon[i], b = polygon[j];
                if ((a.Y > Y) != (b.Y > Y) && X < (b.X - a.X) * (Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        public static float Dot(Vector2 a, Vector2 b) => a.Dot(b);
        public static float Distance(Vector2 a, Vector2 b) => (a - b).Length;
        public static float DistanceSq(Vector2 a, Vector2 b) => (a - b).LengthSq;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float f) => a + (b - a) * f;
        public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        public static Vector2 Abs(Vector2 v) => new Vector2(Math.Abs(v.X), Math.Abs(v.Y));

        public static Angle AngleBetween(Vector2 a, Vector2 b)
        {
            float d = a.Length * b.Length;
            return d == 0f ? Angle.Zero : Angle.FromRadians((float)Math.Acos(Math.Clamp(a.Dot(b) / d, -1f, 1f)));
        }

        public static Vector2 ClampLength(Vector2 v, float maxLength)
        {
            float l = v.Length;
            return l > maxLength && l > 0f ? v * (maxLength / l) : v;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.X * f, a.Y * f);
        public static Vector2 operator *(float f, Vector2 a) => new Vector2(a.X * f, a.Y * f);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
        public static Vector2 operator /(Vector2 a, float f) => new Vector2(a.X / f, a.Y / f);
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 v) => this == v;
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
    }
}
