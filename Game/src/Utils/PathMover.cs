/*
 * Moves along a polyline. The constructor sums the lengths of consecutive segments into Length,
 * and GetPositionByDistance walks the same segments to find the point a given distance from the
 * start.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Utils
{
    class PathMover
    {
        public float Length { get; private set; }

        private readonly List<Vector3> pathPoints;

        public PathMover(List<Vector3> points)
        {
            // A null list becomes empty, giving Length 0. Starting p at the first point makes the
            // first step a zero-length segment.
            pathPoints = points ?? new List<Vector3>();

            var p = pathPoints.FirstOrDefault();

            foreach (var pp in pathPoints)
            {
                Length += Vector3.Distance(p, pp);
                p = pp;
            }
        }

        public Vector3 GetPositionByDistance(float dist)
        {
            dist = GameMath.Clamp(dist, 0, Length);

            var p = pathPoints.FirstOrDefault();

            // Example: with points (0,0,0), (3,0,0), (3,4,0) and dist 5, the zero first step and
            // the 3-long segment are passed, leaving 2, and halfway along the 4-long segment gives
            // (3,2,0). A zero-length segment never causes a division, because dist < 0 is false.
            foreach (var pp in pathPoints)
            {
                var d = Vector3.Distance(p, pp);

                if (dist < d)
                    return Vector3.Lerp(p, pp, GameMath.Clamp01(dist / d));

                dist -= d;

                p = pp;
            }

            // Reached when dist equals Length, which returns the last point; an empty path returns
            // the default Vector3.
            return p;
        }
    }
}
