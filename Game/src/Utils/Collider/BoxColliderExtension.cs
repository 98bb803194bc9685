/*
 * World-space tests for box colliders. A box becomes an axis-aligned AxisBox2 centred at the
 * GameObject's world position plus Offset, and Intersects picks a helper by the other collider's
 * runtime type. Polygons are handed to PolygonColliderExtension with the roles swapped, and
 * unknown types throw ArgumentException.
 */
using Ixtarex.Engine;

namespace Game.Utils.Collider
{
    public static class BoxColliderExtension
    {
        public static bool Contains(this BoxCollider2D collider, Vector2 worldSpacePoint)
        {
            return collider.ToAxisBox().Contains(worldSpacePoint);
        }

        public static AxisBox2 ToAxisBox(this BoxCollider2D collider)
        {
            return AxisBox2.FromPointSize(GetCenter(collider), collider.Size);
        }

        public static Vector2 GetCenter(this BoxCollider2D collider)
        {
            return new Vector2(collider.GameObject.WorldPosition) + collider.Offset;
        }

        public static bool Intersects(this BoxCollider2D collider, Collider2D collideWith, float collideWithScale = 1.0f)
        {
            switch (collideWith)
            {
                case CircleCollider2D circleCollider:
                    return IntersectWithCircle(collider, circleCollider, collideWithScale);

                case BoxCollider2D boxCollider:
                    return IntersectWithBox(collider, boxCollider, collideWithScale);

                case PolygonCollider2D polygonCollider:
                    // The roles swap here, so collideWithScale scales the polygon's points, not
                    // this box.
                    return polygonCollider.Intersects(collider, collideWithScale);
            }

            throw collideWith.CreateUnsupportedColliderException();
        }

        public static bool Intersects(this BoxCollider2D boxCollider, Vector2 lineStart, Vector2 lineEnd)
        {
            var boxAxis = boxCollider.ToAxisBox();
            // The segment becomes the rectangle spanned by its endpoints, so a 2x2 box at the
            // origin and a segment from (0.5,3) to (3,0.5) give true because the two rectangles
            // overlap.
            var segmentLine = AxisBox2.FromPoints(lineStart, lineEnd);
            bool intersects = boxAxis.Intersects(segmentLine);
            return intersects;
        }

        private static bool IntersectWithCircle(this BoxCollider2D collider, CircleCollider2D collideWith, float collideWithScale = 1.0f)
        {
            var center = collider.GetCenter();
            var circleCenter = collideWith.GetCenter();
            // The circle is compared as its bounding square, axis by axis: with a 2x2 box at the
            // origin and a radius 1 circle at (1.9,1.9), both gaps of 1.9 are within 1 + 1, so
            // this is true.
            var intersects = GameMath.Abs(center.X - circleCenter.X) <= collider.Size.X / 2.0f + collideWith.Radius * collideWithScale &&
                             GameMath.Abs(center.Y - circleCenter.Y) <= collider.Size.Y / 2.0f + collideWith.Radius * collideWithScale;
            return intersects;
        }

        private static bool IntersectWithBox(this BoxCollider2D collider, BoxCollider2D collideWith, float collideWithScale = 1.0f)
        {
            var axisBox = collideWith.ToAxisBox();
            // Only the other box is resized, about its own centre; this box keeps its size.
            var scaledAxisBox = AxisBox2.FromPointSize(axisBox.Center, collideWith.Size * collideWithScale);
            var ourAxisBox = collider.ToAxisBox();
            var intersects = ourAxisBox.Intersects(scaledAxisBox);
            return intersects;
        }
    }
}
