/*
 * Segment between two vertices, with a ray test that turns the ray into a long segment and
 * intersects the two with the parametric line-intersection formula.
 */
using Ixtarex.Engine;

namespace Game.Utils.Triangulator
{
    internal struct LineSegment
    {
        public Vertex A;
        public Vertex B;

        public LineSegment(Vertex a, Vertex b)
        {
            A = a;
            B = b;
        }

        public float? IntersectsWithRay(Vector2 origin, Vector2 direction)
        {
            // far is twice the larger x offset from the origin to either endpoint, and the ray
            // segment ends at origin + direction * far. For example, an origin at x 0 with
            // endpoints at x 3 and 5 gives a far of 10.
            float far = GameMath.Max(A.Position.X - origin.X, B.Position.X - origin.X) * 2;
            LineSegment ray = new LineSegment(new Vertex(origin, 0), new Vertex(origin + direction * far, 0));

            Vector2? intersection = FindIntersection(this, ray);

            // Returns the distance from the origin to the hit point, or null when there is no hit.
            return intersection.HasValue
                ? (float?) Vector2.Distance(origin, intersection.Value)
                : null;
        }

        public static Vector2? FindIntersection(LineSegment a, LineSegment b)
        {
            float x1 = a.A.Position.X;
            float y1 = a.A.Position.Y;
            float x2 = a.B.Position.X;
            float y2 = a.B.Position.Y;

            float x3 = b.A.Position.X;
            float y3 = b.A.Position.Y;
            float x4 = b.B.Position.X;
            float y4 = b.B.Position.Y;

            // ua and ub are positions along a and b, with 0 at each segment's first vertex and 1
            // at its second. The hit lies on both segments only when both are within [0, 1].
            float denominator = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            float uaNumerator = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            float ubNumerator = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);

            float ua = uaNumerator / denominator;
            float ub = ubNumerator / denominator;

            // Clamping acts as the range test: a value that clamping changes lies outside [0, 1].
            if (GameMath.Clamp(ua, 0, 1) != ua || GameMath.Clamp(ub, 0, 1) != ub)
                return null;

            // Example: a from (0,0) to (2,0) and b from (1,-1) to (1,1) give a denominator of 4
            // and ua = ub = 0.5, so the result is (1,0).
            return a.A.Position + (a.B.Position - a.A.Position) * ua;
        }
    }
}
