/*
 * ColorTransform holds one Vector2 per channel for red, green, blue and alpha. X acts as a
 * multiplier and Y as an offset, as the Identity value of (1, 0) on every channel shows. A
 * transform can be built from components or from a flat float array, combined with operator*, and
 * tested against the identity by exact comparison.
 */
using System.ComponentModel;

namespace Ixtarex.Engine.UI.Flash.Geom {
    [Ixtarex.Aspects.FastAccess]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public struct ColorTransform {
#region Attributes

        public Vector2 red, green, blue, alpha;

        public static readonly ColorTransform Identity = new ColorTransform(
                                                             r: new Vector2(1.0f, 0.0f),
                                                             g: new Vector2(1.0f, 0.0f),
                                                             b: new Vector2(1.0f, 0.0f),
                                                             a: new Vector2(1.0f, 0.0f));

#endregion

#region Constructors

        public ColorTransform(Vector2 r, Vector2 g, Vector2 b, Vector2 a)
        {
            red = r;
            green = g;
            blue = b;
            alpha = a;
        }

        /// <summary>
        /// Uses exact float equality, so a multiplier of 0.9999999 counts as not identity.
        /// </summary>
        public bool IsIdentity() {
            return ( red.X == 1.0f &&
                     red.Y == 0.0f &&
                     green.X == 1.0f &&
                     green.Y == 0.0f &&
                     blue.X == 1.0f &&
                     blue.Y == 0.0f &&
                     alpha.X == 1.0f &&
                     alpha.Y == 0.0f);
        }

        /// <summary>
        /// Reads and writes only the alpha multiplier and leaves the alpha offset unchanged.
        /// </summary>
        public float Alpha {
            get {
                return (alpha.X);
            }
            set {
                alpha.X = value;
            }
        }

        /// <summary>
        /// Reads eight floats: red, then green, blue and alpha, each as multiplier then offset. A
        /// shorter array throws IndexOutOfRangeException, and entries past the eighth are ignored.
        /// </summary>
        public ColorTransform(float[] data)
        {
            int i = 0;
            red.X = data[i++];
            red.Y = data[i++];
             
            green.X = data[i++];
            green.Y = data[i++];

            blue.X = data[i++];
            blue.Y = data[i++];

            alpha.X = data[i++];
            alpha.Y = data[i++];
        }

#endregion

#region Operators

        /// <summary>
        /// Multiplies the multipliers and adds the offsets, channel by channel. Red (0.5, 10) times
        /// red (2, 5) gives (1, 15).
        /// </summary>
        public static ColorTransform operator*(ColorTransform lhs, ColorTransform rhs)
        {
            ColorTransform ret = new ColorTransform();

            ret.red.X = lhs.red.X * rhs.red.X;
            ret.green.X = lhs.green.X * rhs.green.X;
            ret.blue.X = lhs.blue.X * rhs.blue.X;
            ret.alpha.X = lhs.alpha.X * rhs.alpha.X;

            ret.red.Y = lhs.red.Y + rhs.red.Y;
            ret.green.Y = lhs.green.Y + rhs.green.Y;
            ret.blue.Y = lhs.blue.Y + rhs.blue.Y;
            ret.alpha.Y = lhs.alpha.Y + rhs.alpha.Y;

            return ret;
        }
#endregion
    }
}
