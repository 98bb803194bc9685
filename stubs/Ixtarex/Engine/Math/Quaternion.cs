// Stand-in for the Ixtarex engine's Quaternion (native engine library absent).
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Quaternion(Vector3 v, float w) : this(v.X, v.Y, v.Z, w) { }

        public float Length => (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        public float LengthSq => X * X + Y * Y + Z * Z + W * W;
        public Vector3 XYZ => new Vector3(X, Y, Z);
        public bool IsIdentity => X == 0f && Y == 0f && Z == 0f && W == 1f;

        // Degrees: X = pitch, Y = yaw, Z = roll.
        public Vector3 YawPitchRoll
        {
            get
            {
                ToYawPitchRoll(out Angle yaw, out Angle pitch, out Angle roll);
                return new Vector3(pitch.Degrees, yaw.Degrees, roll.Degrees);
            }
        }

        public float Normalize()
        {
            float l = Length;
            if (l > 0f) { X /= l; Y /= l; Z /= l; W /= l; }
            return l;
        }

        public Quaternion GetNormalized() { var q = this; q.Normalize(); return q; }
        public Quaternion Conjugate() => new Quaternion(-X, -Y, -Z, W);
        public float Dot(Quaternion q) => X * q.X + Y * q.Y + Z * q.Z + W * q.W;

        public Quaternion Inverse()
        {
            float l = LengthSq;
            return l == 0f ? this : new Quaternion(-X / l, -Y / l, -Z / l, W / l);
        }

        public void ToAngleAxis(out Angle angle, out Vector3 axis)
        {
            var q = W < 0f ? new Quaternion(-X, -Y, -Z, -W) : this;
            q.Normalize();
            float s = (float)Math.Sqrt(Math.Max(0f, 1f - q.W * q.W));
            angle = Angle.FromRadians(2f * (float)Math.Acos(Math.Clamp(q.W, -1f, 1f)));
            axis = s < 1e-6f ? Vector3.Right : new Vector3(q.X / s, q.Y / s, q.Z / s);
        }

        // Inverse of FromYawPitchRoll (yaw about Y, pitch about X, roll about Z, applied roll first).
        public void ToYawPitchRoll(out Angle yaw, out Angle pitch, out Angle roll)
        {
            var q = GetNormalized();
            float m12 = 2f * (q.Y * q.Z - q.W * q.X);
            if (Math.Abs(m12) > 0.99999f)
            {
                pitch = Angle.FromRadians(-Math.Sign(m12) * (float)Math.PI * 0.5f);
                yaw = Angle.FromRadians((float)Math.Atan2(-2f * (q.X * q.Z - q.W * q.Y), 1f - 2f * (q.Y * q.Y + q.Z * q.Z)));
                roll = Angle.Zero;
                return;
            }
            pitch = Angle.FromRadians((float)Math.Asin(-m12));
            yaw = Angle.FromRadians((float)Math.Atan2(2f * (q.X * q.Z + q.W * q.Y), 1f - 2f * (q.X * q.X + q.Y * q.Y)));
            roll = Angle.FromRadians((float)Math.Atan2(2f * (q.X * q.Y + q.W * q.Z), 1f - 2f * (q.X * q.X + q.Z * q.Z)));
        }

        public void ToYawPitch(out Angle yaw, out Angle pitch) => ToYawPitchRoll(out yaw, out pitch, out Angle _);

        public static Quaternion FromBaseValues(float x, float y, float z, float w) => new Quaternion(x, y, z, w).GetNormalized();

        public static Quaternion FromAngleAxis(Angle angle, Vector3 axis)
        {
            axis = axis.GetNormalized();
            float h = angle.Radians * 0.5f, s = (float)Math.Sin(h);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(h));
        }

        public static Quaternion FromYawPitchRoll(Angle yaw, Angle pitch, Angle roll)
        {
            return FromAngleAxis(yaw, Vector3.Up) * FromAngleAxis(pitch, Vector3.Right) * FromAngleAxis(roll, Vector3.Back);
        }

        public static Quaternion FromYawPitch(Angle yaw, Angle pitch) => FromYawPitchRoll(yaw, pitch, Angle.Zero);

        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            from = from.GetNormalized();
            to = to.GetNormalized();
            float d = from.Dot(to);
            if (d < -0.999999f)
            {
                Vector3 axis = Vector3.Right.Cross(from);
                if (axis.LengthSq < 1e-6f)
                    axis = Vector3.Up.Cross(from);
                return FromAngleAxis(Angle.Pi, axis);
            }
            Vector3 c = from.Cross(to);
            return new Quaternion(c.X, c.Y, c.Z, 1f + d).GetNormalized();
        }

        // Turns Vector3.Front onto forward and Vector3.Up toward up.
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 z = (-forward).GetNormalized();
            Vector3 x = up.Cross(z);
            if (x.LengthSq < 1e-12f)
                x = (Math.Abs(z.Y) < 0.9f ? Vector3.Up : Vector3.Right).Cross(z);
            x = x.GetNormalized();
            Vector3 y = z.Cross(x);
            return FromAxes(x, y, z);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.Up);

        // Rotation whose columns are the given orthonormal axes.
        public static Quaternion FromAxes(Vector3 x, Vector3 y, Vector3 z)
        {
            float tr = x.X + y.Y + z.Z;
            Quaternion q;
            if (tr > 0f)
            {
                float s = (float)Math.Sqrt(tr + 1f) * 2f;
                q = new Quaternion((y.Z - z.Y) / s, (z.X - x.Z) / s, (x.Y - y.X) / s, 0.25f * s);
            }
            else if (x.X > y.Y && x.X > z.Z)
            {
                float s = (float)Math.Sqrt(1f + x.X - y.Y - z.Z) * 2f;
                q = new Quaternion(0.25f * s, (y.X + x.Y) / s, (z.X + x.Z) / s, (y.Z - z.Y) / s);
            }
            else if (y.Y > z.Z)
            {
                float s = (float)Math.Sqrt(1f + y.Y - x.X - z.Z) * 2f;
                q = new Quaternion((y.X + x.Y) / s, 0.25f * s, (z.Y + y.Z) / s, (z.X - x.Z) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + z.Z - x.X - y.Y) * 2f;
                q = new Quaternion((z.X + x.Z) / s, (z.Y + y.Z) / s, 0.25f * s, (x.Y - y.X) / s);
            }
            return q.GetNormalized();
        }

        public static Angle AngleBetween(Quaternion a, Quaternion b)
        {
            float d = Math.Abs(a.GetNormalized().Dot(b.GetNormalized()));
            return Angle.FromRadians(2f * (float)Math.Acos(Math.Min(1f, d)));
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            if (a.Dot(b) < 0f)
                b = new Quaternion(-b.X, -b.Y, -b.Z, -b.W);
            return new Quaternion(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t, a.W + (b.W - a.W) * t).GetNormalized();
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float d = a.Dot(b);
            if (d < 0f)
            {
                d = -d;
                b = new Quaternion(-b.X, -b.Y, -b.Z, -b.W);
            }
            if (d > 0.9995f)
                return Lerp(a, b, t);
            float theta = (float)Math.Acos(d), sin = (float)Math.Sin(theta);
            float wa = (float)Math.Sin((1f - t) * theta) / sin, wb = (float)Math.Sin(t * theta) / sin;
            return new Quaternion(a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb, a.W * wa + b.W * wb);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
                a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.X, q.Y, q.Z);
            Vector3 t = u.Cross(v) * 2f;
            return v + t * q.W + u.Cross(t);
        }

        public static Quaternion operator -(Quaternion q) => new Quaternion(-q.X, -q.Y, -q.Z, -q.W);
        public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion q) => this == q;
        public override bool Equals(object obj) => obj is Quaternion q && this == q;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", X, Y, Z, W);
    }
}
