using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Stored as float milliseconds, so precision falls with magnitude. At one day (86,400,000 ms)
    /// adjacent values are 8 ms apart.
    /// </summary>
    public struct Time : IComparable<Time>, IEquatable<Time>
    {
        private float milliseconds;

        public static Time FromMilliseconds(float milliseconds)
        {
            return new Time(milliseconds);
        }

        public static Time FromSeconds(float seconds)
        {
            return new Time(seconds * 1000.0f);
        }

        public static Time FromMinutes(float minutes)
        {
            return new Time(minutes * 60.0f * 1000.0f);
        }
        
        public static Time FromHours(float hours)
        {
            return new Time(hours * 60.0f * 60.0f * 1000.0f);
        }

        public static Time FromDays(float days)
        {
            return new Time(days * 24.0f * 60.0f * 60.0f * 1000.0f);
        }

        private Time(float milliseconds)
        {
            this.milliseconds = milliseconds;
        }

        public static Time operator +(Time a, Time b)
        {
            return new Time(a.milliseconds + b.milliseconds);
        }

        public static Time operator -(Time a, Time b)
        {
            return new Time(a.milliseconds - b.milliseconds);
        }

        public static Time operator *(Time a, float b)
        {
            return new Time(b * a.milliseconds);
        }

        public static Time operator *(float a, Time b)
        {
            return new Time(a * b.milliseconds);
        }

        public static Time operator /(Time a, float b)
        {
            return new Time(a.milliseconds / b);
        }

        /// <summary>
        /// The ratio of two spans has no unit. A zero divisor follows IEEE rules and gives infinity
        /// or NaN rather than throwing.
        /// </summary>
        public static float operator /(Time a, Time b)
        {
            return a.milliseconds / b.milliseconds;
        }

        /// <summary>
        /// The remainder is in milliseconds as a plain float, not a Time.
        /// </summary>
        public static float operator %(Time a, Time b)
        {
            return a.milliseconds % b.milliseconds;
        }

        public static Time operator -(Time a)
        {
            return new Time(-a.milliseconds);
        }

        public static bool operator >(Time a, Time b)
        {
            return a.milliseconds > b.milliseconds;
        }

        public static bool operator <(Time a, Time b)
        {
            return a.milliseconds < b.milliseconds;
        }

        public static bool operator >=(Time a, Time b)
        {
            return a.milliseconds >= b.milliseconds;
        }

        public static bool operator <=(Time a, Time b)
        {
            return a.milliseconds <= b.milliseconds;
        }

        public static bool operator ==(Time a, Time b)
        {
            // Exact float comparison. Spans built by different arithmetic paths may differ in the
            // last bit and compare unequal.
            return a.milliseconds == b.milliseconds;
        }

        public static bool operator !=(Time a, Time b)
        {
            return a.milliseconds != b.milliseconds;
        }

        public static Time Clamp(Time value, Time min, Time max)
        {
            // Returns min when value is below it before testing max, so min wins if min > max.
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
        
        /// <summary>
        /// An "absolute" 0 value.
        /// </summary>
        /// <remarks>
        /// It has the value that represents no elapsed time. Useful for comparisons and initializations.
        /// </remarks>
        public static Time Zero = FromMilliseconds(0);

        #region Interfaces implementations
        /// <summary>
        /// Implementation of <see cref="IComparable{Time}"/>. Compares this <see cref="Time"/> with another <see cref="Time"/>.
        /// </summary>
        /// <param name="other">Another <see cref="Time"/> to compare with.</param>
        /// <returns>A negative value if this instance is less than, or 0 if this instance is equal to, or a positive value if this instance is greater than the <paramref name="other"/> value.</returns>
        public int CompareTo(Time other)
        {
            return milliseconds.CompareTo(other.milliseconds);
        }

        /// <summary>
        /// Implementation of <see cref="IEquatable{Time}"/>. Checks if this instance is equal to another <see cref="Time"/>.
        /// </summary>
        /// <param name="other">Another <see cref="Time"/> to compare with.</param>
        /// <returns>True if this instance is equal to the <paramref name="other"/> instance, false otherwise.</returns>
        public bool Equals(Time other)
        {
            return this == other;
        }

        /// <summary>
        /// Overridden. Checks if this instance is equal to another <see cref="Time"/>.
        /// </summary>
        /// <param name="other">Another <see cref="object"/> to compare with.</param>
        /// <returns>True if this instance is equal to the <paramref name="other"/> instance, false otherwise.</returns>
        public override bool Equals(object other)
        {
            return other is Time && this == (Time)other;
        }
        
        /// <summary>
        /// Overridden. Returns a hash code of this value.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            return milliseconds.GetHashCode();
        }

        /// <summary>
        /// Overridden. Provides a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            return milliseconds.ToString() + " ms";
        }
        #endregion

        #region Properties
        /// <summary>
        /// The factors are 1/86,400,000, 1/3,600,000 and 1/60,000, rounded to float.
        /// </summary>
        public float Days { get { return milliseconds * 0.000000011574074074f; } }
        public float Hours { get { return milliseconds * 0.0000002777777778f; } }
        public float Minutes { get { return milliseconds * 0.000016666666666666666f; } }
        public float Seconds { get { return milliseconds * 0.001f; } }
        public float Milliseconds { get { return milliseconds; } }
        #endregion
    }
}
