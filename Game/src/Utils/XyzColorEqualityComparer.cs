using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Utils
{
    public class XyzColorEqualityComparer : EqualityComparer<XyzColor>
    {
        /// <summary>
        /// Treats colours as equal when every channel differs by less than 1e-6.
        /// </summary>
        public override bool Equals(XyzColor left, XyzColor right) =>
            GameMath.Abs(left.X - right.X) < 0.000001f
            && GameMath.Abs(left.Y - right.Y) < 0.000001f
            && GameMath.Abs(left.Z - right.Z) < 0.000001f;

        /// <summary>
        /// The hash is constant, since any hash of exact values could differ for colours that
        /// compare equal here.
        /// </summary>
        public override int GetHashCode(XyzColor obj) => 0;
    }
}
