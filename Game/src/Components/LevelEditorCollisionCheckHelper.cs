/*
 * Tests whether an object's outline crosses the level outline by turning colliders into
 * world-space line segments and checking every pair of segments. OnCreate builds one circle
 * outline at the default tile radius, and joker tiles reuse it shifted to their own position. Tile
 * and level outlines are read from collider shapes, and Intersects reports true on the first pair
 * of segments that actually cross.
 */
namespace Game.Components
{
    using Game.Scripts;
    using Game.Utils;
    using Ixtarex.Engine;
    using System.Collections.Generic;
    using System.Linq;

    public class LevelEditorCollisionCheckHelper : Component
    {
        /// <summary>
        /// Circle outline cached by OnCreate. It already includes this object's world position at
        /// creation, because EnumerateEdges adds the position of the collider's owner.
        /// </summary>
        Line2[] defaultCircleEdges;

        protected override void OnCreate()
        {
            // The collider is attached only so its shape vertices can be sampled, and it is
            // removed again right after.
            var circleCollider = this.GameObject.AddComponent<CircleCollider2D>();
            circleCollider.Radius = Constants.defaultTileRadius;

            // ToArray is required here: EnumerateEdges is a lazy iterator, so without it the edges
            // would be read later, after the collider has been removed.
            this.defaultCircleEdges = this.EnumerateEdges(circleCollider).ToArray();

            this.GameObject.RemoveComponent(circleCollider);
        }

        /// <summary>
        /// A tile without a collider counts as neither dynamic nor static.
        /// </summary>
        public bool IsDynamicTile(Tile tile) => (tile.RigidBody.BodyType == RigidBodyType2D.Dynamic) && (tile.Collider != null);

        public bool IsStaticTile(Tile tile) => (tile.RigidBody.BodyType == RigidBodyType2D.Static) && (tile.Collider != null);

        public IEnumerable<Line2> EnumerateEdges(Tile tile) => this.EnumerateEdges(tile.Collider);

        public IEnumerable<Line2> EnumerateEdges(JokerTile jokerTile)
        {
            var offset = new Vector2(jokerTile.GameObject.WorldPosition);

            // Each cached edge is shifted by the joker's world position, so no collider is needed
            // on the joker itself.
            return this.defaultCircleEdges.Select(edge => new Line2(edge.Start + offset, edge.End + offset));
        }

        /// <summary>
        /// Each shape's vertices are walked as an open polyline, with no closing edge from the last
        /// vertex back to the first. For example, 4 vertices give the edges 0-1, 1-2 and 2-3, and a
        /// shape with 0 or 1 vertex gives none. Because this is an iterator, vertices and positions
        /// are read only when the result is enumerated.
        /// </summary>
        IEnumerable<Line2> EnumerateEdges(Collider2D collider)
        {
            var shapeCount = collider.GetShapeCount();

            for (int shapeIndex = 0; shapeIndex < shapeCount; shapeIndex++)
            {
                var vertexCount = collider.GetShapeVertexCount(shapeIndex);
                var edgeCount = vertexCount - 1;

                for (int edgeIndex = 0; edgeIndex < edgeCount; edgeIndex++)
                {
                    var startVertexIndex = edgeIndex;
                    var endVertexIndex = edgeIndex + 1;

                    var offset = new Vector2(collider.GameObject.WorldPosition);

                    var start = collider.GetShapeVertex(shapeIndex, startVertexIndex) + offset;
                    var end = collider.GetShapeVertex(shapeIndex, endVertexIndex) + offset;

                    yield return Line2.FromPoints(start, end);
                }
            }
        }

        public IEnumerable<Line2> EnumerateLevelEdges()
        {
            // Only the first EdgeCollider2D on the generator's object is used. With none present
            // the result is empty, so Intersects returns false.
            var edgeMeshGenerator = this.World.GetGlobalComponent<LevelEdgeMeshGenerator>();

            var edgeCollider = edgeMeshGenerator.GameObject.AllComponents.OfType<EdgeCollider2D>().FirstOrDefault();

            if (edgeCollider != null)
            {
                return this.EnumerateEdges(edgeCollider);
            }

            return Enumerable.Empty<Line2>();
        }

        public bool Intersects(IEnumerable<Line2> objectEdges, IEnumerable<Line2> levelEdges)
        {
            // Every object edge is paired with every level edge, so the cost grows as n times m.
            var edgePairs = objectEdges.CartesianProduct(levelEdges);

            foreach (var edgePair in edgePairs)
            {
                var intersectionPoint = edgePair.Item1.Intersect(edgePair.Item2);

                // A NaN point is treated as no crossing. Otherwise the point is checked against
                // both segments, and a pair counts only when the point lies within both.
                if (!intersectionPoint.IsNaN)
                {
                    var isInsideObjectEdge = IsIntersectionPointInsideSegment(intersectionPoint, edgePair.Item1);
                    var isInsideLevelEdge = IsIntersectionPointInsideSegment(intersectionPoint, edgePair.Item2);

                    if (isInsideObjectEdge && isInsideLevelEdge)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Projects the point onto the segment without taking a square root. With t = dot(point -
        /// start, end - start), the point is inside when 0 &lt;= t &lt;= |end - start|². For start
        /// (0,0) and end (2,0): the point (1,0) gives t = 2 &lt;= 4 and is inside, while (3,0)
        /// gives t = 6 &gt; 4 and is outside. Only the position along the line is checked, not the
        /// distance from it.
        /// </summary>
        static bool IsIntersectionPointInsideSegment(Vector2 point, Line2 line)
        {
            var edge = point - line.Start;
            var edgeDirection = line.End - line.Start;

            var t = edge.Dot(edgeDirection);

            var isInside = (0.0f <= t) && (t <= edgeDirection.LengthSq);

            return isInside;
        }
    }
}
