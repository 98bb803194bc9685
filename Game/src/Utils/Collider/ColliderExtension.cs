/*
 * Type-dispatching front end for 2D collider tests. Each public method switches on the collider's
 * runtime type and forwards to the circle, box or polygon extension, which for collider pairs
 * switches again on the second collider. Any other type ends in the ArgumentException built by
 * CreateUnsupportedColliderException. It also gathers the rigid bodies of the level's safe-area
 * tiles that overlap a given collider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Ixtarex.Engine;

namespace Game.Utils.Collider
{
    public static class ColliderExtension
    {
        public static AxisBox2 ToAxisBox(this Collider2D collider)
        {
            switch (collider)
            {
                case CircleCollider2D circleCollider2D:
                    return circleCollider2D.ToAxisBox();
                case BoxCollider2D boxCollider:
                    return boxCollider.ToAxisBox();
                case PolygonCollider2D polygonCollider2D:
                    return polygonCollider2D.ToAxisBox();
            }

            throw CreateUnsupportedColliderException(collider);
        }

        public static bool Contains(this Collider2D collider, Vector2 worldSpacePoint)
        {
            if (collider == null || worldSpacePoint.IsNaN)
            {
                return false;
            }

            // Circles, boxes and polygons are handled here, as in the point overload of Intersects.
            switch (collider)
            {
                case CircleCollider2D circleCollider2D:
                    return circleCollider2D.Contains(worldSpacePoint);

                case BoxCollider2D boxCollider:
                    return boxCollider.Contains(worldSpacePoint);

                case PolygonCollider2D polygonCollider2D:
                    return polygonCollider2D.Contains(worldSpacePoint);
            }

            throw CreateUnsupportedColliderException(collider);
        }

        /// <summary>
        /// Checks if the colliders are intersecting
        /// </summary>
        /// <param name="collideWithScale">say we check tile on tile, but tile on tile needs to collide with health or jewel. To be able to do that we check tile on something with bigger collider. It only checks whether a point is inside the collider </param>
        /// <returns></returns>
        public static bool Intersects(this Collider2D collider, Collider2D collideWith, float collideWithScale = 1.0f)
        {
            // The scale is read from a CollideWithScaleOverride on collideWith, when that is a
            // Component carrying one, and fully replaces the argument. The null-conditional chain
            // turns a null collideWith into null here, so the guard below is still reached.
            var scaleOverride = (collideWith as Component)?.GetComponent<CollideWithScaleOverride>()?.CollideWithScale;
            collideWithScale  = scaleOverride ?? collideWithScale;
            
            if (collider == null || collideWith == null)
            {
                return false;
            }

            // The first collider's type picks the helper, and that helper then dispatches on
            // collideWith.
            switch (collider)
            {
                case CircleCollider2D circleCollider:
                    return circleCollider.Intersects(collideWith, collideWithScale);

                case BoxCollider2D boxCollider:
                    return boxCollider.Intersects(collideWith, collideWithScale);

                case PolygonCollider2D polygonCollider:
                    return polygonCollider.Intersects(collideWith, collideWithScale);
            }

            throw CreateUnsupportedColliderException(collider);
        }

        public static bool Intersects(this Collider2D collider, Vector2 worldSpacePoint)
        {
            // Works like Contains, but with no null or NaN check first.
            switch (collider)
            {
                case CircleCollider2D circleCollider:
                    return circleCollider.Contains(worldSpacePoint);

                case BoxCollider2D boxCollider:
                    return boxCollider.Contains(worldSpacePoint);

                case PolygonCollider2D polygonCollider2D:
                    return polygonCollider2D.Contains(worldSpacePoint);
            }

            throw CreateUnsupportedColliderException(collider);
        }

        public static bool Intersects(this Collider2D collider, Vector2 lineStart, Vector2 lineEnd)
        {
            // Only circles and boxes take segments; a polygon collider throws here, which is also
            // where PolygonColliderExtension.Intersects ends up when collideWith is a polygon.
            switch (collider)
            {
                case CircleCollider2D circleCollider:
                    return circleCollider.Intersects(lineStart, lineEnd);
                
                case BoxCollider2D boxCollider:
                    return boxCollider.Intersects(lineStart, lineEnd);
            }

            throw CreateUnsupportedColliderException(collider);
        }

        /// <summary>
        /// Builds the exception but does not throw it; callers write throw
        /// x.CreateUnsupportedColliderException().
        /// </summary>
        public static ArgumentException CreateUnsupportedColliderException(this Collider2D collider) => 
            new ArgumentException($"{collider.GetType()} collider not supported");

        public static IEnumerable<RigidBody2D> GetTriggerRigidbodies(this Collider2D collider)
        {
            var level = GameApplication.Instance.World.GetGlobalComponent<Level>();
            var tilesOnStage = level.TilesOnStageInSafeArea;
            // Each tile's collider is the first argument, so the scale override comes from the
            // collider passed in. The query is lazy and runs again against the current tile list
            // on every enumeration.
            var intersectedTiles = tilesOnStage.Where(tile => tile.Collider.Intersects(collider));
            var triggerRigidbodies = intersectedTiles.Select(triggerTile => triggerTile.RigidBody);
            return triggerRigidbodies;
        }
    }
}
