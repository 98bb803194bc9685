// Stand-in for the Ixtarex engine's Angle (native engine library absent).
using System;
using System.Globalization;

namespace Ixtarex.Engine
{
    public enum AngleNormalizeMode
    {
        Signed,
        Unsigned,
        Positive = Unsigned,
    }

    public struct Angle : IEquatable<Angle>, IComparable<Angle>
    {
        const float TwoPi = (float)(Math.PI * 2.0);

        public float radians;

        public static readonly Angle Zero = new Angle();
        public static readonly Angle HalfPi = FromRadians((float)(Math.PI * 0.5));
        public static readonly Angle Pi = FromRadians((float)Math.PI);
        public static readonly Angle Tau = FromRadians(TwoPi);

        public float Radians { get { return radians; } set { radians = value; } }
        public float Degrees { get { return radians * (float)(180.0 / Math.PI); } set { radians = value * (float)(Math.PI / 180.0); } }

        public static Angle FromRadians(float r) => new Angle { radians = r };
        public static Angle FromDegrees(float d) => new Angle { radians = d * (float)(Math.PI / 180.0) };

        // Signed: [-pi, pi); Unsigned: [0, 2pi).
        public Angle Normalize(AngleNormalizeMode mode = AngleNormalizeMode.Unsigned)
        {
            float r = radians % TwoPi;
            if (r < 0f)
                r += TwoPi;
            if (mode == AngleNormalizeMode.Signed && r >= Math.PI)
                r -= TwoPi;
            return FromRadians(r);
        }

        public Angle Clamp(Angle min, Angle max) => FromRadians(Math.Max(min.radians, Math.Min(max.radians, radians)));

        public static Angle SmallestSignedDifference(Angle from, Angle to) => (to - from).Normalize(AngleNormalizeMode.Signed);
        public static Angle Lerp(Angle a, Angle b, float f) => FromRadians(a.radians + (b.radians - a.radians) * f);
        public static Angle Min(Angle a, Angle b) => a.radians <= b.radians ? a : b;
        public static Angle Max(Angle a, Angle b) => a.radians >= b.radians ? a : b;
        public static Angle Abs(Angle a) => FromRadians(Math.Abs(a.radians));

        public static Angle operator +(Angle a, Angle b) => FromRadians(a.radians + b.radians);
        public static Angle operator -(Angle a, Angle b) => FromRadians(a.radians - b.radians);
        public static Angle operator -(Angle a) => FromRadians(-a.radians);
        public static Angle operator *(Angle a, float f) => FromRadians(a.radians * f);
        public static Angle operator *(float f, Angle a) => FromRadians(a.radians * f);
        public static Angle operator /(Angle a, float f) => FromRadians(a.radians / f);
        public static float operator /(Angle a, Angle b) => a.radians / b.radians;
        public static bool operator <(Angle a, Angle b) => a.radians < b.radians;
        public static bool operator >(Angle a, Angle b) => a.radians > b.radians;
        public static bool operator <=(Angle a, Angle b) => a.radians <= b.radians;
        public static bool operator >=(Angle a, Angle b) => a.radians >= b.radians;
        public static bool operator ==(Angle a, Angle b) => a.radians == b.radians;
        public static bool operator !=(Angle a, Angle b) => a.radians != b.radians;

        public int CompareTo(Angle other) => radians.CompareTo(other.radians);
        public bool Equals(Angle a) => this == a;
        public override bool Equals(object obj) => obj is Angle a && this == a;
        public override int GetHashCode() => radians.GetHashCode();
        public override string ToString() => Degrees.ToString(CultureInfo.InvariantCulture) + "°";
    }
}
