/*
 * Polygon collider tests based on its Points list. Containment maps the world point into the
 * object's scaled local space. Intersection walks the polygon's edges in world space and tests
 * each one against the other collider as a segment.
 */
using Ixtarex.Engine;

namespace Game.Utils.Collider
{
    public static class PolygonColliderExtension
    {
        public static bool Contains(this PolygonCollider2D collider, Vector2 worldSpacePoint)
        {
            var inObjectSpace = collider.GameObject.WorldToObject(new Vector3(worldSpacePoint, 0));
            var inAppliedScale = inObjectSpace * collider.GameObject.AppliedScale;
            var persp2d = LevelEditorHelper.ToVector2(inAppliedScale);
            bool inside = GameMathExtension.IsPointInsidePolygon(persp2d, collider.Points);
            return inside;
        }

        public static Vector2 PointToWorld(this PolygonCollider2D collider, Vector2 point, float collideWithScale = 1.0f)
        {
            var ourPoint = new Vector3(point * collideWithScale, 0);
            var worldSpacePoint = collider.GameObject.ObjectToWorld(ourPoint);
            var worldPoint = LevelEditorHelper.ToVector2(worldSpacePoint);
            return worldPoint;
        }

        public static AxisBox2 ToAxisBox(this PolygonCollider2D collider)
        {
            // Uses Points as stored, with no ObjectToWorld transform.
            return AxisBox2.FromPoints(collider.Points);
        }

        public static bool Intersects(this PolygonCollider2D collider, Collider2D collideWith, float collideWithScale = 1.0f)
        {
            var points = collider.Points;
            var pLen = points.Count;
            for (int i = 0; i < pLen; i++)
            {
                int p1 = i % pLen;
                // p2 wraps to 0 on the last step, closing the polygon: four points give edges 0-1,
                // 1-2, 2-3 and 3-0. Only edges are tested, so a shape lying wholly inside the
                // polygon, or an empty Points list, gives false.
                int p2 = (i + 1) % pLen;

                var point1 = collider.PointToWorld(points[p1], collideWithScale);
                var point2 = collider.PointToWorld(points[p2], collideWithScale);

                if (collideWith.Intersects(point1, point2))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
