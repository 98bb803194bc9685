/*
 * World-space tests for circle colliders, whose centre is the GameObject's world position plus
 * Offset. Containment is a Euclidean distance check, and Intersects dispatches on the other
 * collider's runtime type. Circle against circle uses the distance between centres, circle against
 * box compares bounding rectangles, and polygons are passed to PolygonColliderExtension with the
 * roles swapped. Segment tests go through CircleLineIntersection, which finds the point of the
 * segment nearest the centre.
 */
using Ixtarex.Engine;

namespace Game.Utils.Collider
{
    public static class CircleColliderExtension
    {
        public static AxisBox2 ToAxisBox(this CircleCollider2D collider)
        {
            // The diameter is passed as the size, so the box is as wide as the whole circle.
            return AxisBox2.FromPointSize(GetCenter(collider), collider.Radius * 2.0f);
        }

        public static Vector2 GetCenter(this CircleCollider2D collider)
        {
            return new Vector2(collider.GameObject.WorldPosition) + collider.Offset;
        }

        public static bool Contains(this CircleCollider2D collider, Vector2 worldSpacePoint)
        {
            var center = GetCenter(collider);

            var norm = (center - worldSpacePoint).Length;
            // Points exactly on the rim count as inside because the test uses <=.
            var isInside = norm <= collider.Radius;

            return isInside;
        }

        public static bool Intersects(this CircleCollider2D collider, Collider2D collideWith, float collideWithScale = 1.0f)
        {
            switch (collideWith)
            {
                case CircleCollider2D circleCollider:
                    return IntersectWithCircle(collider, circleCollider, collideWithScale);

                case BoxCollider2D boxCollider:
                    return IntersectWithBox(collider, boxCollider, collideWithScale);

                case PolygonCollider2D polygonCollider:
                    // collideWithScale then scales the polygon's points rather than this circle.
                    return polygonCollider.Intersects(collider, collideWithScale);
            }

            throw collideWith.CreateUnsupportedColliderException();
        }

        public static bool Intersects(this CircleCollider2D collider, Vector2 lineStart, Vector2 lineEnd)
        {
            var tester = new CircleLineIntersection
            {
                LineStart = lineStart,
                LineEnd = lineEnd,
                Center = collider.GetCenter(),
                Radius = collider.Radius
            };

            var intersects = tester.IsIntersection();
            return intersects;
        }

        private static bool IntersectWithCircle(this CircleCollider2D collider, CircleCollider2D collideWith, float collideWithScale = 1.0f)
        {
            var center = collider.GetCenter();
            var circleCenter = collideWith.GetCenter();
            var d = circleCenter - center;
            // Only the other circle's radius is scaled: with radii 1 and 2 and scale 1.5, the
            // circles touch at centre distances up to 1 + 3 = 4.
            var radiusDistance = collider.Radius + collideWith.Radius * collideWithScale;
            var intesects = d.Length <= radiusDistance;
            return intesects;
        }

        private static bool IntersectWithBox(this CircleCollider2D collider, BoxCollider2D collideWith, float collideWithScale = 1.0f)
        {
            var center = collider.GetCenter();
            var boxCenter = collideWith.GetCenter();
            // Both shapes are compared as axis-aligned rectangles, the circle as a square of side
            // 2 * Radius, and only the box's size is scaled.
            var intersects = boxCenter.Y + (collideWith.Size.Y * collideWithScale) / 2.0f >= center.Y - collider.Radius
                             && boxCenter.Y - (collideWith.Size.Y * collideWithScale) / 2.0f <= center.Y + collider.Radius
                             && boxCenter.X + (collideWith.Size.X * collideWithScale) / 2.0f >= center.X - collider.Radius
                             && boxCenter.X - (collideWith.Size.X * collideWithScale) / 2.0f <= center.X + collider.Radius;
            return intersects;
        }
    }

    /// <summary>
    /// Tests whether the segment from LineStart to LineEnd comes within Radius of Center; set all
    /// four properties before calling IsIntersection.
    /// </summary>
    public class CircleLineIntersection
    {
        public Vector2 LineStart { get; set; }
        public Vector2 LineEnd { get; set; }
        public Vector2 Center { get; set; }
        public float Radius { get; set; }

        public bool IsIntersection()
        {
            float lx = 0;
            float ly = 0;
            float cx = 0;
            float dis = 0;
            float ldx = 0;
            float ldy = 0;

            //x = m_x + m_t * dirx
            //y = m_y + m_t * diry
            ldx = LineEnd.X - LineStart.X;
            // cx below is the projection parameter t = dot(Center - LineStart, dir) / |dir|^2. For
            // a zero-length segment it is 0/0, which is NaN, so it fails the range test and only
            // the endpoint checks remain.
            ldy = LineEnd.Y - LineStart.Y;

            //((y_c - m_y)*diry + (x_C - m_x) * dirx) / (dirx^2 + diry^2)
            cx = ((Center.Y - LineStart.Y) * ldy + (Center.X - LineStart.X) * ldx) / (ldy * ldy + ldx * ldx);
            //t is between 0 and 1
            if (cx >= 0 && cx <= 1)
            {
                // Example: a segment from (0,0) to (4,0) with centre (1,2) and radius 2 gives t =
                // 4/16 = 0.25 and nearest point (1,0); the distance is 2, so this returns true.
                lx = LineStart.X + cx * ldx;
                ly = LineStart.Y + cx * ldy;

                //we calculate the distance between the center of the circle and the closest point on the segment
                dis = GameMath.Sqrt((lx - Center.X) * (lx - Center.X) +
                                     (ly - Center.Y) * (ly - Center.Y));

                return dis <= Radius;
            }

            //start
            dis = GameMath.Sqrt((Center.X - LineStart.X) * (Center.X - LineStart.X) +
                                 (Center.Y - LineStart.Y) * (Center.Y - LineStart.Y));

            // When t falls outside 0..1 the nearest point of the segment is an endpoint, so the
            // start is tested and then the end.
            if (dis <= Radius)
            {
                return true;
            }

            //end

            dis = GameMath.Sqrt((Center.X - LineEnd.X) * (Center.X - LineEnd.X) +
                                 (Center.Y - LineEnd.Y) * (Center.Y - LineEnd.Y));

            return dis <= Radius;
        }
    }
}
