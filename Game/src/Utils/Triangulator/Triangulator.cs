/*
 * Triangulates a simple polygon by ear clipping and returns input-array indices, three per
 * triangle. Triangulate loads the points into static working lists, then calls ClipNext on a
 * moving index. A corner is cut off when its triangle with its neighbours has the required winding
 * and contains no other input vertex. The ear-list helpers keep convex, reflex and ear lists over
 * the same ring. All working state is static, so calls must not run concurrently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Utils.Triangulator
{
    public static class Triangulator
    {
        private enum WindingOrder
        {
            Clockwise,
            CounterClockwise
        }

        /// <summary>
        /// Shrinking ring of the polygon still to be triangulated. Indices wrap, so a corner's
        /// neighbours sit at index -1 and +1.
        /// </summary>
        private static readonly IndexableCyclicalLinkedList<Vertex> polygonVertices =
            new IndexableCyclicalLinkedList<Vertex>();

        private static readonly IndexableCyclicalLinkedList<Vertex> earVertices =
            new IndexableCyclicalLinkedList<Vertex>();

        private static readonly CyclicalList<Vertex> convexVertices = new CyclicalList<Vertex>();
        private static readonly CyclicalList<Vertex> reflexVertices = new CyclicalList<Vertex>();

        /// <summary>
        /// Keeps every input vertex, clipped ones included, so each candidate triangle is tested
        /// against all original points.
        /// </summary>
        private static readonly CyclicalList<Vertex> allVertices = new CyclicalList<Vertex>();

        public static int[] Triangulate(Vector2[] inputVertices, bool isInnerShape)
        {
            var triangles = new List<Triangle>();
            // A candidate triangle must get this value from DetermineWindingOrder.
            WindingOrder desiredOrder = isInnerShape ? WindingOrder.Clockwise : WindingOrder.CounterClockwise;

            polygonVertices.Clear();
            allVertices.Clear();

            for (int i = 0; i < inputVertices.Length; i++)
            {
                // Each vertex carries its input index, which becomes the output value and keeps
                // points at equal positions distinct.
                var vertex = new Vertex(inputVertices[i], i);
                polygonVertices.AddLast(vertex);
                allVertices.Add(vertex);
            }

            int idx = 0;
            int failCount = 0;
            // With fewer than three points, the loop and the final check are both skipped, and an
            // empty array is returned. A failure moves to the next index. A success keeps idx,
            // because the removal shifts the following corner into that slot.
            while (polygonVertices.Count > 3)
            {
                if (!ClipNext(triangles, idx, allVertices, desiredOrder))
                {
                    failCount++;
                    // Stops once consecutive failures exceed the remaining vertex count. If more
                    // than three vertices remain, the check below adds no final triangle for them.
                    if (failCount > polygonVertices.Count)
                    {
                        break;
                    }

                    idx++;
                }
                else
                {
                    failCount = 0;
                }
            }

            if (polygonVertices.Count == 3)
            {
                // For a square, one clip leaves three vertices and this adds the second triangle,
                // giving six indices.
                triangles.Add(new Triangle(polygonVertices[0].Value, polygonVertices[1].Value, polygonVertices[2].Value));
            }

            int[] triangulatedIndices = new int[triangles.Count * 3];
            for (int i = 0; i < triangles.Count; i++)
            {
                triangulatedIndices[i * 3] = triangles[i].A.Index;
                triangulatedIndices[i * 3 + 1] = triangles[i].B.Index;
                triangulatedIndices[i * 3 + 2] = triangles[i].C.Index;
            }

            return triangulatedIndices;
        }

        private static bool ClipNext(List<Triangle> triangles, int currIdx, IEnumerable<Vertex> vertices,
            WindingOrder windingOrder)
        {
            // Indices wrap, so for idx 0 the previous corner is the ring's last vertex.
            Vertex curr = polygonVertices[currIdx].Value;
            Vertex prev = polygonVertices[currIdx - 1].Value;
            Vertex next = polygonVertices[currIdx + 1].Value;

            // The order curr, next, prev is the ring's own cyclic order starting at curr, so the
            // triangle's winding matches the polygon's turn at that corner.
            var t = new Triangle(curr, next, prev);

            // Rejected when the winding differs, or when ContainsPoint accepts any other input
            // vertex. The corners themselves are excluded by Vertex equality, which compares both
            // position and index.
            if (DetermineWindingOrder(curr.Position, next.Position, prev.Position) != windingOrder ||
                !vertices.Where(v => !v.Equals(curr) && !v.Equals(prev) && !v.Equals(next)).None(v => t.ContainsPoint(v)))
            {
                return false;
            }

            triangles.Add(t);
            polygonVertices.RemoveAt(currIdx);

            return true;
        }

        /// <summary>
        /// Keeps the first point and reverses the rest, so [a, b, c, d] becomes [a, d, c, b].
        /// </summary>
        private static Vector2[] ReverseWindingOrder(Vector2[] vertices)
        {
            var result = new Vector2[vertices.Length];

            result[0] = vertices[0];
            for (int i = 1; i < result.Length; i++)
                result[i] = vertices[vertices.Length - i];

            return result;
        }

        /// <summary>
        /// Votes with the cross product at every vertex except the first. Non-negative values,
        /// collinear ones included, count as ccw, and a ccw majority returns Clockwise. For (0,0),
        /// (1,0), (0,1) both votes are -1, so the result is CounterClockwise, which a one-to-one
        /// tie also gives.
        /// </summary>
        private static WindingOrder DetermineWindingOrder(params Vector2[] vertices)
        {
            int ccw = 0, cw = 0;

            Vector2 lastVertex = vertices[0];
            for (int i = 1; i < vertices.Length; i++)
            {
                Vector2 vertex = vertices[i];
                Vector2 next = vertices[(i + 1) % vertices.Length];

                var diff1 = lastVertex - vertex;
                var diff2 = next - vertex;

                if (((diff1.X * diff2.Y) - (diff1.Y * diff2.X)) >= 0)
                    ccw++;
                else
                    cw++;

                lastVertex = vertex;
            }

            return ccw > cw ? WindingOrder.Clockwise : WindingOrder.CounterClockwise;
        }


        /// <summary>
        /// Cuts off the first ear as ear, next, previous, then re-checks both neighbours, since
        /// losing the ear changes their angles. The neighbours must be read before the removal,
        /// while IndexOf can still find the ear.
        /// </summary>
        private static void ClipNextEar(ICollection<Triangle> triangles)
        {
            Vertex vertex = earVertices[0].Value;
            Vertex prev = polygonVertices[polygonVertices.IndexOf(vertex) - 1].Value;
            Vertex next = polygonVertices[polygonVertices.IndexOf(vertex) + 1].Value;

            triangles.Add(new Triangle(vertex, next, prev));

            earVertices.RemoveAt(0);
            polygonVertices.RemoveAt(polygonVertices.IndexOf(vertex));

            ValidateAdjacentVertex(prev);
            ValidateAdjacentVertex(next);
        }

        /// <summary>
        /// A reflex neighbour can turn convex once its neighbour is gone, so it is moved to the
        /// convex list first and then its ear status is re-tested. New ears go to the front, so
        /// ClipNextEar takes them next.
        /// </summary>
        private static void ValidateAdjacentVertex(Vertex vertex)
        {
            if (reflexVertices.Contains(vertex))
            {
                if (IsConvex(vertex))
                {
                    reflexVertices.Remove(vertex);
                    convexVertices.Add(vertex);
                }
            }

            if (convexVertices.Contains(vertex))
            {
                bool wasEar = earVertices.Contains(vertex);
                bool isEar = IsEar(vertex);

                if (wasEar && !isEar)
                {
                    earVertices.Remove(vertex);
                }
                else if (!wasEar && isEar)
                {
                    earVertices.AddFirst(vertex);
                }
            }
        }

        /// <summary>
        /// Appends each ring vertex to the convex or reflex list according to IsConvex.
        /// </summary>
        private static void FindConvexAndReflexVertices()
        {
            for (int i = 0; i < polygonVertices.Count; i++)
            {
                Vertex vertex = polygonVertices[i].Value;

                if (IsConvex(vertex))
                {
                    convexVertices.Add(vertex);
                }
                else
                {
                    reflexVertices.Add(vertex);
                }
            }
        }

        /// <summary>
        /// Ears are sought only among convex vertices.
        /// </summary>
        private static void FindEarVertices()
        {
            for (int i = 0; i < convexVertices.Count; i++)
            {
                Vertex vertex = convexVertices[i];

                if (IsEar(vertex))
                {
                    earVertices.AddLast(vertex);
                }
            }
        }

        /// <summary>
        /// Tests only reflex vertices against the triangle a, c, b, which is enough for a simple
        /// polygon under ear clipping.
        /// </summary>
        private static bool IsEar(Vertex c)
        {
            Vertex a = polygonVertices[polygonVertices.IndexOf(c) - 1].Value;
            Vertex b = polygonVertices[polygonVertices.IndexOf(c) + 1].Value;

            foreach (Vertex v in reflexVertices)
            {
                if (v.Equals(a) || v.Equals(c) || v.Equals(b))
                    continue;

                if (Triangle.ContainsPoint(a, c, b, v))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// ab is the incoming edge direction and bc the outgoing one; normal is bc rotated 90
        /// degrees counter-clockwise. A non-positive dot product counts as convex, collinear
        /// corners included. For example, a (0,0), c (1,0), b (1,1) give ab (1,0), normal (-1,0)
        /// and a dot of -1, so c is convex.
        /// </summary>
        private static bool IsConvex(Vertex c)
        {
            Vertex a = polygonVertices[polygonVertices.IndexOf(c) - 1].Value;
            Vertex b = polygonVertices[polygonVertices.IndexOf(c) + 1].Value;

            Vector2 ab = (c.Position - a.Position).GetNormalized();
            Vector2 bc = (b.Position - c.Position).GetNormalized();
            var normal = new Vector2(-bc.Y, bc.X);

            return ab.Dot(normal) <= 0;
        }
    }
}
