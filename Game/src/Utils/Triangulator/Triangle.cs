/*
 * Immutable triangle of vertices with an even-odd point-in-triangle test. A point equal to a
 * corner counts as inside. Otherwise, each edge crossed by a horizontal ray running left from the
 * point toggles the result. Equality and hashing compare the corners in order, so the same corners
 * in another order compare unequal.
 */
using System;

namespace Game.Utils.Triangulator
{
    internal struct Triangle
    {
        public readonly Vertex A;
        public readonly Vertex B;
        public readonly Vertex C;

        public Triangle(Vertex a, Vertex b, Vertex c)
        {
            A = a;
            B = b;
            C = c;
        }

        public bool ContainsPoint(Vertex point)
        {
            if (point.Equals(A) || point.Equals(B) || point.Equals(C))
                return true;

            bool inner = false;
            if (checkPointToSegment(C, A, point)) inner = !inner;
            if (checkPointToSegment(A, B, point)) inner = !inner;
            if (checkPointToSegment(B, C, point)) inner = !inner;

            return inner;
        }

        public static bool ContainsPoint(Vertex a, Vertex b, Vertex c, Vertex point) =>
            new Triangle(a, b, c).ContainsPoint(point);

        /// <summary>
        /// An edge counts when one end is strictly below the point's y and the other at or above
        /// it, so a vertex shared by two edges is counted once. Its x at that height must also be
        /// left of the point. For example, the edge (0,0) to (0,2) with the point (1,1) gives x 0
        /// &lt; 1, so the edge counts.
        /// </summary>
        private static bool checkPointToSegment(Vertex sA, Vertex sB, Vertex point)
        {
            if ((sA.Position.Y < point.Position.Y && sB.Position.Y >= point.Position.Y) ||
                (sB.Position.Y < point.Position.Y && sA.Position.Y >= point.Position.Y))
            {
                // The straddle test guarantees the two endpoint y values differ, so this division
                // never divides by zero.
                float xValue = sA.Position.X +
                               (point.Position.Y - sA.Position.Y)
                               / (sB.Position.Y - sA.Position.Y)
                               * (sB.Position.X - sA.Position.X);

                if (xValue < point.Position.X)
                    return true;
            }

            return false;
        }


        public override bool Equals(Object obj)
        {
            if (obj.GetType() != typeof(Triangle))
                return false;

            return Equals((Triangle) obj);
        }

        public bool Equals(Triangle obj) => obj.A.Equals(A) && obj.B.Equals(B) && obj.C.Equals(C);

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before each XOR makes corner order affect the hash, and
                // unchecked lets overflow wrap.
                int hashCode = A.GetHashCode();
                hashCode = (hashCode * 397) ^ B.GetHashCode();
                hashCode = (hashCode * 397) ^ C.GetHashCode();
                return hashCode;
            }
        }
    }
}
