/*
 * Static float helpers for the engine, most of them thin wrappers that call System.Math in double
 * precision and cast the result back to float, plus integer power-of-two helpers, Angle-based
 * trigonometry, interpolation curves and frame-by-frame smoothing. The SmoothDamp overloads read
 * seconds from the Time struct and keep a velocity that the caller passes by ref, so the caller
 * must keep that variable between frames and pass it back on the next call. The Quaternion
 * overload works by reducing the rotation to three angle offsets and running the Vector3 overload
 * on them.
 */
using System;
using System.Linq;

namespace Ixtarex.Engine
{
    public class GameMath
    {
        /// <summary>
        /// Tau refers to Pi before Pi is declared. Constants are evaluated at compile time, so the
        /// order is harmless, and Tau is twice the float-rounded Pi.
        /// </summary>
        public const float Tau = 2 * Pi;
        public const float Pi = (float)Math.PI;
        public const float E = (float)Math.E;

        /// <summary>
        /// Epsilon is used in two ways: as the relative tolerance in FPEqual, and in SmoothDamp as
        /// the limit below which smoothTime or deltaTime count as zero.
        /// </summary>
        public const float Epsilon = 1e-6f;
        
        public const float Deg2Rad = Pi / 180;
        public const float Rad2Deg = 180 / Pi;

        #region Basic

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, because its positive value does not
        /// fit in an int.
        /// </summary>
        public static int Abs(int a)
        {
            return Math.Abs(a);
        }

        /// <summary>
        /// Math.Sign throws ArithmeticException when f is NaN.
        /// </summary>
        public static int Sign(float f)
        {
            return Math.Sign(f);
        }

        public static int Sign(int a)
        {
            return Math.Sign(a);
        }

        /// <summary>
        /// Zero and negative zero both give 1, since -0.0 &gt;= 0 is true. NaN fails the comparison
        /// and gives -1.
        /// </summary>
        public static int SignNonZero(float f)
        {
            return f >= 0 ? 1 : -1;
        }

        public static int SignNonZero(int a)
        {
            return a < 0 ? -1 : 1;
        }

        public static float Ceil(float f)
        {
            return (float)Math.Ceiling(f);
        }

        public static int CeilInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static float Floor(float f)
        {
            return (float)Math.Floor(f);
        }

        public static int FloorInt(float f)
        {
            return (int)Math.Floor(f);
        }

        /// <summary>
        /// Midpoints round away from zero, so 2.5 gives 3 and -2.5 gives -3. Math.Round's default
        /// would give 2 for 2.5.
        /// </summary>
        public static float Round(float f)
        {
            return (float)Math.Round(f, MidpointRounding.AwayFromZero);
        }
        
        public static Vector2 Round(Vector2 v)
        {
            return new Vector2((float)Math.Round(v.X, MidpointRounding.AwayFromZero), (float)Math.Round(v.Y, MidpointRounding.AwayFromZero));
        }

        public static Vector3 Round(Vector3 v)
        {
            return new Vector3((float)Math.Round(v.X, MidpointRounding.AwayFromZero), (float)Math.Round(v.Y, MidpointRounding.AwayFromZero), (float)Math.Round(v.Z, MidpointRounding.AwayFromZero));
        }

        public static int RoundInt(float f)
        {
            return (int)Math.Round(f, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Example with number 1234.5 and n 2: the base-10 log is about 3.09, which rounds up to 4.
        /// Power is then -2, magnitude 0.01, and 12.345 rounds to 12, so the result is 12 / 0.01 =
        /// 1200. Zero returns early because its logarithm is negative infinity.
        /// </summary>
        public static float RoundToSignificant(float number, int n, int b = 10)
        {
            if (number == 0.0)
                return 0.0f;

            double d = Math.Ceiling(Math.Log(number < 0.0f ? -number : number, b));
            int power = n - (int)d;
            double magnitude = Math.Pow(b, power);
            long shifted = (long)Math.Round(number * magnitude, MidpointRounding.AwayFromZero);
            return (float)(shifted / magnitude);
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        /// <summary>
        /// Enumerable.Min throws InvalidOperationException when the list is empty; the same holds
        /// for Max below.
        /// </summary>
        public static float Min(params float[] list)
        {
            return list.Min();
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static float Max(params float[] list)
        {
            return list.Max();
        }
        
        public static float Clamp01(float f)
        {
            return Math.Min(1, Math.Max(0, f));
        }

        /// <summary>
        /// Max is applied before Min, so when min exceeds max the result is max. For example,
        /// Clamp(5, 10, 0) returns 0.
        /// </summary>
        public static float Clamp(float f, float min, float max)
        {
            return Math.Min(max, Math.Max(min, f));
        }

        public static int Clamp(int f, int min, int max)
        {
            return Math.Min(max, Math.Max(min, f));
        }

        /// <summary>
        /// The int cast truncates toward zero, so the fraction keeps the sign of f. For -2.75,
        /// integral becomes -2 and the method returns -0.75.
        /// </summary>
        public static float Modf(float f, out float integral)
        {
            return f - (integral = (int)f);
        }

        public static float Modf(float f, out int integral)
        {
            return f - (integral = (int)f);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        /// <summary>
        /// The tolerance scales with the larger magnitude once that magnitude is above 1, and is
        /// absolute below it. For example, 1000 and 1000.0005 differ by 0.0005, which is under 1e-6
        /// × 1000 = 0.001, so they compare equal.
        /// </summary>
        public static bool FPEqual(float a, float b)
        {
            return Math.Abs(a - b) < Epsilon * Math.Max(1.0f, Math.Max(Math.Abs(a), Math.Abs(b)));
        }
        
        public static bool FPEqual(float a, float b, float epsilon)
        {
            return Math.Abs(a - b) < epsilon * Math.Max(1.0f, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        public static float Pow(float f, float power)
        {
            return (float)Math.Pow(f, power);
        }

        public static float PowE(float power)
        {
            return (float)Math.Exp(power);
        }

        public static float Pow2(float value)
        {
            return value * value;
        }

        public static float Log(float f, float logBase)
        {
            return (float)Math.Log(f, logBase);
        }

        public static float LogE(float f)
        {
            return (float)Math.Log(f);
        }

        /// <summary>
        /// x &amp; (x - 1) clears the lowest set bit, so only a single-bit value yields 0; for
        /// example, 8 &amp; 7 is 0. Zero is excluded explicitly because 0 &amp; -1 is also 0.
        /// </summary>
        public static bool IsPowerOfTwo(int x)
        {
            return x != 0 && (x & (x - 1)) == 0;
        }

        /// <summary>
        /// Doubles n until it reaches v, giving the smallest power of two not below v. Example: 5
        /// gives 8, 8 gives 8, and any v of 1 or less gives 1.
        /// </summary>
        public static int Roundup2powerOfTwo(int v)
        {
            int n = 1;
            for (; n < v; n <<= 1) { }
            return n;
        }

        /// <summary>
        /// n2 trails n by one doubling, so it ends as the largest power of two not above v.
        /// Example: 5 gives 4, 8 gives 8, and v below 1 gives 1.
        /// </summary>
        public static int Rounddown2powerOfTwo(int v)
        {
            int n = 1;
            int n2 = n;
            for (; n <= v; n <<= 1)
            {
                n2 = n;
            }
            return n2;
        }
        #endregion

        #region Trigonometry

        public static float Sin(Angle a)
        {
            return (float)Math.Sin(a.radians);
        }

        public static float Cos(Angle a)
        {
            return (float)Math.Cos(a.radians);
        }

        public static float Tan(Angle a)
        {
            return (float)Math.Tan(a.radians);
        }

        /// <summary>
        /// Math.Asin and Math.Acos return NaN for inputs outside [-1, 1].
        /// </summary>
        public static Angle Asin(float f)
        {
            return Angle.FromRadians((float)Math.Asin(f));
        }

        public static Angle Acos(float f)
        {
            return Angle.FromRadians((float)Math.Acos(f));
        }

        /// <returns>Angle in range [-π/2, π/2].</returns>
        public static Angle Atan(float f)
        {
            return Angle.FromRadians((float)Math.Atan(f));
        }

        /// <returns>Angle in range [-π, π].</returns>
        public static Angle Atan2(float y, float x)
        {
            return Angle.FromRadians((float)Math.Atan2(y, x));
        }

        public static float Sinh(Angle a)
        {
            return (float)Math.Sinh(a.radians);
        }

        public static float Cosh(Angle a)
        {
            return (float)Math.Cosh(a.radians);
        }

        public static Angle Abs(Angle a)
        {
            return Angle.FromRadians(Math.Abs(a.radians));
        }


        public static float Tanh(Angle a)
        {
            return (float)Math.Tanh(a.radians);
        }

        /// <summary>
        /// Both vectors point toward the apex. The first test keeps the projection of apexToX on
        /// the axis shorter than the axis, so the target is not beyond the base plane. The second
        /// keeps the angle between them under halfAperture. Both comparisons are strict, so a
        /// target exactly at the apex gives 0 &gt; 0 and is outside.
        /// </summary>
        public static bool IsInsideCone(Vector3 target, Vector3 coneApex, Vector3 centerOfBase, Angle halfAperture)
        {
            // Vectors from target to the cone's apex and base
            float apexToXLengthSqr, axisLengthSqr;
            var apexToX = coneApex - target;
            apexToXLengthSqr = apexToX.LengthSq;
            var axis = coneApex - centerOfBase;
            axisLengthSqr = axis.LengthSq;

            // Vectors dot product
            float dotVal = apexToX.Dot(axis);
            bool b = dotVal < axisLengthSqr;
            float v = GameMath.Cos(halfAperture) * GameMath.Sqrt(apexToXLengthSqr * axisLengthSqr);
            bool result = b && dotVal > v;

            return result;
        }

        #endregion

        #region Interpolation

        /// <summary>
        /// f is not clamped, so values outside [0, 1] extrapolate. For example, Lerp(2, 4, 1.5) is
        /// 5.
        /// </summary>
        public static float Lerp(float a, float b, float f)
        {
            return a + (b - a) * f;
        }

        /// <summary>
        /// Clamps to the span between a and b in whichever order they come. LerpClamped(4, 2, 1.5)
        /// computes 1, which is clamped to 2.
        /// </summary>
        public static float LerpClamped(float a, float b, float f)
        {
            if (a <= b)
                return Clamp(Lerp(a, b, f), a, b);
            else
                return Clamp(Lerp(a, b, f), b, a);
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float f)
        {
            return a + (b - a) * f;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float f)
        {
            return a + (b - a) * f;
        }

        /// <summary>
        /// 3f² - 2f³ maps 0 to 0 and 1 to 1 with zero slope at both ends; for example, 0.25 gives
        /// 0.15625.
        /// </summary>
        public static float SmoothStep(float f)
        {
            f = Clamp01(f);
            var ff = f * f;
            var fff = ff * f;
            return 3 * ff - 2 * fff;
        }

        /// <summary>
        /// 6f⁵ - 15f⁴ + 10f³ also has zero second derivative at both ends.
        /// </summary>
        public static float SmootherStep(float f)
        {
            f = Clamp01(f);
            var fff = f * f * f;
            var ffff = fff * f;
            var fffff = ffff * f;
            return 6 * fffff - 15 * ffff + 10 * fff;
        }
        #endregion

        #region Damp

        // based on Game Programming Gems 4 Chapter 1.10 from Thomas Jordan
        public static float SmoothDamp(float current, float target, ref float currentVelocity, Time smoothTime, Time deltaTime, float maxSpeed)
        {
            // With no smoothing time, the value moves straight toward target by at most maxSpeed ×
            // deltaTime. Example: current 0, target 10, maxSpeed 4 and a 0.5 s frame give 2, and
            // the velocity becomes 4. A zero-length frame sets velocity to 0 instead of dividing
            // by zero.
            if (smoothTime.Seconds < Epsilon)
            {
                float max = maxSpeed * deltaTime.Seconds;
                var to = current + Clamp(target - current, -max, max);
                currentVelocity = deltaTime.Seconds > Epsilon ? (to - current) / deltaTime.Seconds : 0.0f;
                return to;
            }

            // Based on Game Programming Gems 4 Chapter 1.10 from Thomas Jordan
            float omega = 2.0f / smoothTime.Seconds;
            float x2 = omega * deltaTime.Seconds;

            // Rational approximation of e^-x2. With smoothTime 0.5 s and deltaTime 0.1 s, omega is
            // 4, x2 is 0.4 and exp is about 0.670, matching e^-0.4.
            float exp = 1.0f / (1.0f + x2 + 0.48f * x2 * x2 + 0.235f * x2 * x2 * x2); 


            float change = current - target;
            float maxChange = maxSpeed * smoothTime.Seconds;

            // Caps the distance to target at maxSpeed × smoothTime, then moves target so that the
            // later steps use the capped offset.
            change = Clamp(change, -maxChange, maxChange);
            target = current - change;


            float temp = (currentVelocity + omega * change) * deltaTime.Seconds;
            

            // temp is the velocity-driven displacement for this frame. Both the new velocity and
            // the result decay by exp, and the velocity is written back through ref for the next
            // call.
            currentVelocity = (currentVelocity - omega * temp) * exp;


            float result = target + (change + temp) * exp;

            return result;
        }

        // based on Game Programming Gems 4 Chapter 1.10 from Thomas Jordan
        public static Vector2 SmoothDamp(Vector2 current, Vector2 target, ref Vector2 currentVelocity, Time smoothTime, Time deltaTime, float maxSpeed)
        {
            if(smoothTime.Seconds < Epsilon)
            {
                // Same steps as the float overload, with Vector2.ClampLength used in place of the
                // per-component clamp.
                var to = current + Vector2.ClampLength(target - current, maxSpeed * deltaTime.Seconds);
                currentVelocity = deltaTime.Seconds > Epsilon ? (to - current) / deltaTime.Seconds : Vector2.Zero;
                return to;
            }

            // Based on Game Programming Gems 4 Chapter 1.10 from Thomas Jordan
            float omega = 2.0f / smoothTime.Seconds;
            float x2 = omega * deltaTime.Seconds;

            float exp = 1.0f / (1.0f + x2 + 0.48f * x2 * x2 + 0.235f * x2 * x2 * x2); 


            var change = current - target;
            float maxChange = maxSpeed * smoothTime.Seconds;

            change = Vector2.ClampLength(change, maxChange);
            target = current - change;


            var temp = (currentVelocity + omega * change) * deltaTime.Seconds;
            

            currentVelocity = (currentVelocity - omega * temp) * exp;


            var result = target + (change + temp) * exp;

            return result;
        }

        // based on Game Programming Gems 4 Chapter 1.10 from Thomas Jordan
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, Time smoothTime, Time deltaTime, float maxSpeed)
        {
            if (smoothTime.Seconds < Epsilon)
            {
                var to = current + Vector3.ClampLength(target - current, maxSpeed * deltaTime.Seconds);
                currentVelocity = deltaTime.Seconds > Epsilon ? (to - current) / deltaTime.Seconds : Vector3.Zero;
                return to;
            }

            // Based on Game Programming Gems 4 Chapter 1.10 from Thomas Jordan
            float omega = 2.0f / smoothTime.Seconds;
            float x2 = omega * deltaTime.Seconds;

            float exp = 1.0f / (1.0f + x2 + 0.48f * x2 * x2 + 0.235f * x2 * x2 * x2); 


            var change = current - target;
            float maxChange = maxSpeed * smoothTime.Seconds;

            change = Vector3.ClampLength(change, maxChange);
            target = current - change;


            var temp = (currentVelocity + omega * change) * deltaTime.Seconds;
            

            currentVelocity = (currentVelocity - omega * temp) * exp;


            var result = target + (change + temp) * exp;

            return result;
        }

        // based on Game Programming Gems 4 Chapter 1.10 from Thomas Jordan
        public static Quaternion SmoothDamp(Quaternion current, Quaternion target, ref Vector3 currentVelocity, Time smoothTime, Time deltaTime, float maxSpeed)
        {
            // Reduces both rotations to yaw, pitch and roll, and packs the per-angle signed
            // differences, in radians, into a Vector3. That vector is damped toward zero, so
            // currentVelocity holds radians per second per angle.
            Angle currentYaw, currentPitch, currentRoll;
            current.ToYawPitchRoll(out currentYaw, out currentPitch, out currentRoll);

            Angle targetYaw, targetPitch, targetRoll;
            target.ToYawPitchRoll(out targetYaw, out targetPitch, out targetRoll);

            var ypr = SmoothDamp(new Vector3(
                Angle.SmallestSignedDifference(currentYaw, targetYaw).Radians,
                Angle.SmallestSignedDifference(currentPitch, targetPitch).Radians,
                Angle.SmallestSignedDifference(currentRoll, targetRoll).Radians),
                Vector3.Zero,
                ref currentVelocity,
                smoothTime,
                deltaTime,
                maxSpeed
            );

            // The remaining offset is subtracted from the target angles, so once the offset
            // reaches zero the result is the target orientation.
            return Quaternion.FromYawPitchRoll(targetYaw - Angle.FromRadians(ypr.X), targetPitch - Angle.FromRadians(ypr.Y), targetRoll - Angle.FromRadians(ypr.Z));
        }
        #endregion
    }
}
