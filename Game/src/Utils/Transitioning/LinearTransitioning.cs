/*
 * Moves a value from a fixed start to the target over a set duration. Each update advances an
 * elapsed clock, turns it into a 0 to 1 ratio, optionally eases it with SmoothStep, and has a
 * subclass interpolate by that ratio.
 */
using Ixtarex.Engine;

namespace Game.Utils.Transitioning
{
    public abstract class LinearTransitioning<T>: Transitioning<T>
    {
        private readonly T from = default;
        private readonly Time duration = default;
        private readonly bool smooth;

        private Time elapsedTime = Time.Zero;

        protected sealed override T GetCurrentValue(T current, T target, Time deltaTime)
        {
            // Clamping stops the ratio at 1. For example, with a 2 s duration, 1.5 s elapsed plus
            // a 1 s step gives 2 s and a ratio of 1.
            elapsedTime = Time.Clamp(elapsedTime + deltaTime, Time.Zero, duration);

            float ratio = elapsedTime / duration;
            if (smooth)
            {
                ratio = GameMath.SmoothStep(ratio);
            }

            // Interpolates from the stored start rather than from current, and reads Target on
            // each call. A changed target moves the endpoint without restarting the clock.
            return GetCurrentValue(from, Target, ratio);
        }

        protected abstract T GetCurrentValue(T from, T to, float ratio);

        public LinearTransitioning(T from, T to, Time duration, bool smooth = false)
            : base(from)
        {
            this.from = from;
            this.duration = duration;
            this.smooth = smooth;
            elapsedTime = Time.Zero;
            Target = to;
        }
    }
}
