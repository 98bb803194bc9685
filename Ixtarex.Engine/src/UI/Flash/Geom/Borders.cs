/*
 * Borders holds four float sides (top, right, bottom, left). It is used to grow or shrink a
 * Rectangle and supports side-by-side arithmetic. Equality tests each side through
 * GameMath.FPEqual, while ordering compares only the sum of the four sides, so the two can
 * disagree. The Borders-on-Borders operators change the struct copy they receive and return it, so
 * the caller's operands stay unchanged. A static constructor registers BordersTypeConverter with
 * TypeDescriptor at run time.
 */
using System;
using System.ComponentModel;

namespace Ixtarex.Engine.UI.Flash.Geom {
    [Ixtarex.Aspects.FastAccess]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public struct Borders : IComparable, IEquatable<Borders> {
        
#region Attributes
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public float Left { get; set; }
#endregion

#region Constructors

        /// <summary>
        /// With a single argument, overload resolution picks this over the optional-parameter
        /// constructor, so new Borders(5) sets all four sides to 5.
        /// </summary>
        public Borders(float size)
        {
            Top = size;
            Left = size;
            Bottom = size;
            Right = size;
        }

        /// <summary>
        /// new Borders(5, 3) lands here and gives Left and Right 5 and Top and Bottom 3. The
        /// horizontal value comes first, unlike the top-first order of the four-argument form.
        /// </summary>
        public Borders(float horizontalSize, float verticalSize)
        {
            Top = verticalSize;
            Left = horizontalSize;
            Bottom = verticalSize;
            Right = horizontalSize;
        }

        /// <summary>
        /// Reached with three or four arguments or with named ones. For example, new
        /// Borders(bottom: 2) gives top 0, right 0, bottom 2, left 0.
        /// </summary>
        public Borders(float top = 0, float right = 0, float bottom = 0, float left = 0)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }
#endregion

#region Operators

        /// <summary>
        /// Any argument that is not a Borders, null included, is unequal. A boxed Borders is
        /// unboxed and compared side by side.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is Borders)) {
                return false;
            }
            return Equals((Borders)obj);
        }

        public bool Equals(Borders other) {
            return GameMath.FPEqual(Left, other.Left) && GameMath.FPEqual(Top, other.Top)
                && GameMath.FPEqual(Right, other.Right) && GameMath.FPEqual(Bottom, other.Bottom);
        }

        /// <summary>
        /// Mixes the hashes of the exact float values into a 17/23 multiply-add chain, in Top,
        /// Right, Bottom, Left order.
        /// </summary>
        public override int GetHashCode() {
            int hash = 17;
            hash = hash * 23 + Top.GetHashCode();
            hash = hash * 23 + Right.GetHashCode();
            hash = hash * 23 + Bottom.GetHashCode();
            hash = hash * 23 + Left.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Orders by total border size. (1, 2, 3, 4) sums to 10 and new Borders(5) sums to 20, so
        /// the result is -1. (4, 0, 0, 0) against new Borders(1) gives 0, although Equals is false
        /// for that pair. A null or non-Borders argument yields 1.
        /// </summary>
        public int CompareTo(object obj) {
            if (!(obj is Borders)) {
                return 1;
            }
            var comparedBorders = (Borders)obj;
            var borderSize = Top + Right + Bottom + Left;
            var comparedBorderSize = comparedBorders.Top + comparedBorders.Right + comparedBorders.Bottom + comparedBorders.Left;
            if (borderSize < comparedBorderSize) {
                return -1;
            }
            // If either sum is NaN, both the < test and the == test are false, so the result is 1.
            return borderSize == comparedBorderSize ? 0 : 1;
        }

        public static bool operator ==(Borders borders, Borders comparedBorders) {
            return borders.Equals(comparedBorders);
        }

        public static bool operator !=(Borders borders, Borders comparedBorders) {
            return !borders.Equals(comparedBorders);
        }

        /// <summary>
        /// All four relational operators go through CompareTo, so they compare side sums, not
        /// individual sides.
        /// </summary>
        public static bool operator >(Borders borders, Borders comparedBorders) {
            return borders.CompareTo(comparedBorders) > 0;
        }

        public static bool operator >=(Borders borders, Borders comparedBorders) {
            return borders.CompareTo(comparedBorders) >= 0;
        }

        public static bool operator <(Borders borders, Borders comparedBorders) {
            return borders.CompareTo(comparedBorders) < 0;
        }

        public static bool operator <=(Borders borders, Borders comparedBorders) {
            return borders.CompareTo(comparedBorders) <= 0;
        }

        /// <summary>
        /// Grows the rectangle outward: Top and Left are reduced by their border and Right and
        /// Bottom are increased. With Top 10, Left 10, Right 50, Bottom 50 and a border of 5, the
        /// result spans 5 to 55 on both axes.
        /// </summary>
        public static Rectangle operator +(Rectangle rectangle, Borders borders) {
            rectangle.Top -= borders.Top;
            rectangle.Right += borders.Right;
            rectangle.Bottom += borders.Bottom;
            rectangle.Left -= borders.Left;
            return rectangle;
        }

        /// <summary>
        /// The inverse of the addition above, moving each edge inward. A rectangle spanning 5 to
        /// 55, with a border of 5, goes back to 10 to 50.
        /// </summary>
        public static Rectangle operator -(Rectangle rectangle, Borders borders) {
            rectangle.Top += borders.Top;
            rectangle.Right -= borders.Right;
            rectangle.Bottom -= borders.Bottom;
            rectangle.Left += borders.Left;
            return rectangle;
        }

        /// <summary>
        /// Adds side by side. firstBorders is a struct copy, so the changes here never reach the
        /// caller's variable.
        /// </summary>
        public static Borders operator +(Borders firstBorders, Borders secondBorders) {
            firstBorders.Top += secondBorders.Top;
            firstBorders.Right += secondBorders.Right;
            firstBorders.Bottom += secondBorders.Bottom;
            firstBorders.Left += secondBorders.Left;
            return firstBorders;
        }

        public static Borders operator -(Borders firstBorders, Borders secondBorders) {
            firstBorders.Top -= secondBorders.Top;
            firstBorders.Right -= secondBorders.Right;
            firstBorders.Bottom -= secondBorders.Bottom;
            firstBorders.Left -= secondBorders.Left;
            return firstBorders;
        }

        public static Borders operator *(Borders borders, float multiplier) {
            borders.Top *= multiplier;
            borders.Right *= multiplier;
            borders.Bottom *= multiplier;
            borders.Left *= multiplier;
            return borders;
        }

        /// <summary>
        /// This is float division, so a zero divider gives infinities or NaN instead of throwing.
        /// </summary>
        public static Borders operator /(Borders borders, float divider) {
            borders.Top /= divider;
            borders.Right /= divider;
            borders.Bottom /= divider;
            borders.Left /= divider;
            return borders;
        }

        /// <summary>
        /// Adds the same amount to every side, so new Borders(1, 2, 3, 4) + 1 is (2, 3, 4, 5).
        /// </summary>
        public static Borders operator +(Borders borders, float added) {
            borders.Top += added;
            borders.Right += added;
            borders.Bottom += added;
            borders.Left += added;
            return borders;
        }

        public static Borders operator -(Borders borders, float subtracted) {
            borders.Top -= subtracted;
            borders.Right -= subtracted;
            borders.Bottom -= subtracted;
            borders.Left -= subtracted;
            return borders;
        }

        /// <summary>
        /// Multiplies side by side. (1, 2, 3, 4) times new Borders(2) gives (2, 4, 6, 8).
        /// </summary>
        public static Borders operator *(Borders firstBorders, Borders secondBorders) {
            firstBorders.Top *= secondBorders.Top;
            firstBorders.Right *= secondBorders.Right;
            firstBorders.Bottom *= secondBorders.Bottom;
            firstBorders.Left *= secondBorders.Left;
            return firstBorders;
        }

        /// <summary>
        /// Divides side by side. A zero side in secondBorders makes that side infinite or NaN
        /// rather than throwing.
        /// </summary>
        public static Borders operator /(Borders firstBorders, Borders secondBorders) {
            firstBorders.Top /= secondBorders.Top;
            firstBorders.Right /= secondBorders.Right;
            firstBorders.Bottom /= secondBorders.Bottom;
            firstBorders.Left /= secondBorders.Left;
            return firstBorders;
        }
#endregion

        /// <summary>
        /// Adds a TypeConverterAttribute through TypeDescriptor when the type initializes.
        /// TypeDescriptor-based lookups then find BordersTypeConverter in place of the
        /// ExpandableObjectConverter declared on the struct.
        /// </summary>
        static Borders()
        {
            TypeDescriptor.AddAttributes(typeof(Borders), new Attribute[] { new TypeConverterAttribute(typeof(BordersTypeConverter)) });
        }
    }
}
