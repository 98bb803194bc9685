/*
 * Moves a GameObject in a straight line to EndWorldPosition over Duration with MoveTowards, turns
 * it so its up axis points along the flat direction of travel, and calls OnFinishMovement when the
 * coroutine ends.
 */
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Animation.FlyerAnimator.Movement
{
    public class LinearMovement : Movement
    {
        public Curve FallbackInterpolate { get; set; }

        public override void SetupGameObjectForMovement()
        {
            var direction = (EndWorldPosition - GameObject.WorldPosition).WithZ(0f);
            var normalizedDirection = direction.GetNormalized();
            Quaternion rotation = Quaternion.FromToRotation(Vector3.Up, normalizedDirection);

            var moveCoroutine = GameObject.MoveTowards(EndWorldPosition, Duration, default(Time), Interpolate);

            GameObject.Rotate(rotation);

            GameObject.AddComponent<Coroutine>(moveCoroutine, OnFinishMovement);
        }

        /// <summary>
        /// Evaluates FallbackInterpolate at the fraction t/d and ignores b and c, so t=0.5s with
        /// d=2s samples the curve at 0.25.
        /// </summary>
        private double Interpolate(double t, double b, double c, double d)
        {
            return FallbackInterpolate.Evaluate((float)(t / d));
        }
    }
}
