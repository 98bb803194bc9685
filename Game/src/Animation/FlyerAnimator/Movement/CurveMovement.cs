/*
 * Flies a GameObject along an arc from StartWorldPosition to EndWorldPosition, run as a coroutine
 * component that calls OnFinishMovement when it ends. Each frame, Move samples three per-axis
 * curves at the elapsed flight time, and CalculateCurves rebuilds them whenever the end position
 * has moved. When the flight time is used up, the object is placed on the end and the coroutine
 * waits out OutroTime before finishing.
 */
using System.Collections;
using Game.Scripts;
using Ixtarex.Engine;

namespace Game.Animation.FlyerAnimator.Movement
{
    public class CurveMovement : Movement
    {
        /// <summary>
        /// Cached per-axis curves, valid only for the endPosition they were built with.
        /// </summary>
        private Curve curveX;
        private Curve curveY;
        private Curve curveZ;
        private Vector3 endPosition;

        public Vector3 StartWorldPosition { get; set; }
        public Vector3 ApexPositionOffset { get; set; }
        public Time OutroTime { get; set; }

        public override void SetupGameObjectForMovement()
        {
            var moveCoroutine = Move(EndWorldPosition, Duration);
            GameObject.AddComponent<Coroutine>(moveCoroutine, OnFinishMovement);
        }

        private IEnumerator Move(Vector3 targetPosition, Time duration, Time elapsedTime = default(Time))
        {
            var startTimestamp = GameObject.World.TotalTime;

            // Flight time counts from the coroutine's first run, plus any elapsedTime head start;
            // outro time is how far the flight has run past duration.
            System.Func<Time> getCurrentFlyTime = () => GameObject.World.TotalTime + elapsedTime - startTimestamp;
            System.Func<Time> getCurrentOutroTime = () => getCurrentFlyTime() - duration;

            var flyTime = getCurrentFlyTime();

            while (flyTime < duration)
            {
                // Called every frame so that a changed EndWorldPosition reshapes the arc
                // mid-flight.
                CalculateCurves(duration);
                GameObject.WorldPosition = new Vector3(curveX.Evaluate(flyTime.Seconds), curveY.Evaluate(flyTime.Seconds), curveZ.Evaluate(flyTime.Seconds));
                yield return null;
                flyTime = getCurrentFlyTime();
            }

            // After the loop the object is snapped to EndWorldPosition, so an overshoot of the last
            // frame never leaves it off the target.
            flyTime = default(Time);
            GameObject.WorldPosition = EndWorldPosition;

            while (getCurrentOutroTime() < OutroTime)
            {
                yield return null;
            }
        }

        private void CalculateCurves(Time duration)
        {
            // Curves are reused while they exist and the end is unchanged; the first call always
            // builds them because curveX starts null.
            if (curveX != null && endPosition == EndWorldPosition)
            {
                return;
            }

            var startPosition = StartWorldPosition;
            endPosition = EndWorldPosition;
            var half = duration.Seconds * 0.5f;
            // For example, start (0,0,0), end (4,2,0) and offset (0,1,0) give apex (2,3,0),
            // reached at half the duration.
            var apexPosition = new Vector3
            {
                X = (startPosition.X + endPosition.X) * 0.5f + ApexPositionOffset.X,
                Y = GameMath.Max(startPosition.Y, endPosition.Y) + ApexPositionOffset.Y,
                Z = (startPosition.Z + endPosition.Z) * 0.5f + ApexPositionOffset.Z
            };

            curveX = new Curve
            {
                { new Vector2(0, startPosition.X), CurveInterpolation.Bezier },
                { new Vector2(half, apexPosition.X), CurveInterpolation.Bezier },
                { new Vector2(duration.Seconds, endPosition.X), CurveInterpolation.Bezier }
            };
            // Y uses linear segments, so height climbs and drops in straight lines through the
            // apex, while X and Z use Bezier interpolation.
            curveY = new Curve
            {
                { new Vector2(0, startPosition.Y), CurveInterpolation.Linear },
                { new Vector2(half, apexPosition.Y), CurveInterpolation.Linear },
                { new Vector2(duration.Seconds, endPosition.Y), CurveInterpolation.Linear }
            };
            curveZ = new Curve
            {
                { new Vector2(0, startPosition.Z), CurveInterpolation.Bezier },
                { new Vector2(half, apexPosition.Z), CurveInterpolation.Bezier },
                { new Vector2(duration.Seconds, endPosition.Z), CurveInterpolation.Bezier }
            };
        }
    }
}
