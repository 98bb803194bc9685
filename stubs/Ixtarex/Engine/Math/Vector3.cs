// Stand-in for the Ixtarex engine's Vector3 (native engine library absent).
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 One = new Vector3(1f, 1f, 1f);
        public static readonly Vector3 Right = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 Left = new Vector3(-1f, 0f, 0f);
        public static readonly Vector3 Up = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 Down = new Vector3(0f, -1f, 0f);
        public static readonly Vector3 Front = new Vector3(0f, 0f, -1f);
        public static readonly Vector3 Back = new Vector3(0f, 0f, 1f);
        public static readonly Vector3 UnitX = Right;
        public static readonly Vector3 UnitY = Up;
        public static readonly Vector3 UnitZ = Back;
        public static readonly Vector3 NaN = new Vector3(float.NaN, float.NaN, float.NaN);

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector3(float x, float y) : this(x, y, 0f) { }
        public Vector3(float v) : this(v, v, v) { }
        public Vector3(Vector2 v, float z = 0f) : this(v.X, v.Y, z) { }

        public float this[int i]
        {
            get { switch (i) { case 0: return X; case 1: return Y; case 2: return Z; default: throw new IndexOutOfRangeException(); } }
            set { switch (i) { case 0: X = value; break; case 1: Y = value; break; case 2: Z = value; break; default: throw new IndexOutOfRangeException(); } }
        }

        public float Length => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        public float Magnitude => Length;
        public float LengthSq => X * X + Y * Y + Z * Z;
        public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z);
        public bool IsValid => float.IsFinite(X) && float.IsFinite(Y) && float.IsFinite(Z);
        public bool IsZero => X == 0f && Y == 0f && Z == 0f;

        public float Normalize()
        {
            float l = Length;
            if (l > 0f) { X /= l; Y /= l; Z /= l; }
            return l;
        }

        public Vector3 GetNormalized() { var v = this; v.Normalize(); return v; }
        public float Dot(Vector3 v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3 Cross(Vector3 v) => new Vector3(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public float Distance(Vector3 v) => (this - v).Length;
        public float DistanceSq(Vector3 v) => (this - v).LengthSq;
        public Angle AngleBetween(Vector3 v) => AngleBetween(this, v);
        public Vector3 WithX(float x) => new Vector3(x, Y, Z);
        public Vector3 WithY(float y) => new Vector3(X, y, Z);
        public Vector3 WithZ(float z) => new Vector3(X, Y, z);
        public Vector3 WithRight(float v) => WithX(v);
        public Vector3 WithLeft(float v) => WithX(-v);
        public Vector3 WithUp(float v) => WithY(v);
        public Vector3 WithDown(float v) => WithY(-v);
        public Vector3 WithBack(float v) => WithZ(v);
        public Vector3 WithFront(float v) => WithZ(-v);
        public Vector2 ToVector2() => new Vector2(X, Y);
        public Swizzle Sizzle => new Swizzle(this);
        public Quaternion FromEulerDegrees() => Quaternion.FromYawPitchRoll(Angle.FromDegrees(Y), Angle.FromDegrees(X), Angle.FromDegrees(Z));

        public static float Dot(Vector3 a, Vector3 b) => a.Dot(b);
        public static Vector3 Cross(Vector3 a, Vector3 b) => a.Cross(b);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length;
        public static float DistanceSq(Vector3 a, Vector3 b) => (a - b).LengthSq;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float f) => a + (b - a) * f;
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));

        public static Vector3 Project(Vector3 v, Vector3 onto)
        {
            float d = onto.LengthSq;
            return d == 0f ? Zero : onto * (v.Dot(onto) / d);
        }

        public static Vector3 ClampLength(Vector3 v, float maxLength)
        {
            float l = v.Length;
            return l > maxLength && l > 0f ? v * (maxLength / l) : v;
        }

        public static Angle AngleBetween(Vector3 a, Vector3 b)
        {
            float d = a.Length * b.Length;
            return d == 0f ? Angle.Zero : Angle.FromRadians((float)Math.Acos(Math.Clamp(a.Dot(b) / d, -1f, 1f)));
        }

        // Signed, right-hand rule about axis.
        public static Angle AngleAroundAxis(Vector3 from, Vector3 to, Vector3 axis)
        {
            axis = axis.GetNormalized();
            Vector3 a = from - axis * from.Dot(axis), b = to - axis * to.Dot(axis);
            return Angle.FromRadians((float)Math.Atan2(axis.Dot(a.Cross(b)), a.Dot(b)));
        }

        public static bool TryParse(string s, out Vector3 result)
        {
            result = Zero;
            if (s == null)
                return false;
            var parts = s.Trim().Trim('(', ')', '{', '}', '[', ']').Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                return false;
            for (int i = 0; i < 3; i++)
            {
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                    return false;
                result[i] = f;
            }
            return true;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.X * f, a.Y * f, a.Z * f);
        public static Vector3 operator *(float f, Vector3 a) => new Vector3(a.X * f, a.Y * f, a.Z * f);
        public static Vector3 operator /(Vector3 a, Vector3 b) => new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.X / f, a.Y / f, a.Z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public readonly struct Swizzle
        {
            readonly Vector3 v;
            public Swizzle(Vector3 v) { this.v = v; }
            public Vector2 XY => new Vector2(v.X, v.Y);
            public Vector2 XZ => new Vector2(v.X, v.Z);
            public Vector2 YX => new Vector2(v.Y, v.X);
            public Vector2 YZ => new Vector2(v.Y, v.Z);
            public Vector2 ZX => new Vector2(v.Z, v.X);
            public Vector2 ZY => new Vector2(v.Z, v.Y);
        }

        public bool Equals(Vector3 v) => this == v;
        public override bool Equals(object obj) => obj is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }
}
