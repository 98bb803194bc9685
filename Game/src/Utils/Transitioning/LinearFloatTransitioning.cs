/*
 * Float transition: the base class supplies the eased or plain time ratio, and GameMath.Lerp
 * interpolates between the fixed start and the target.
 */
using Ixtarex.Engine;

namespace Game.Utils.Transitioning
{
    public class LinearFloatTransitioning : LinearTransitioning<float>
    {

        public LinearFloatTransitioning(float from, float to, Time duration, bool smooth = false)
            : base(from, to, duration, smooth)
        {
        }

        protected override float GetCurrentValue(float from, float to, float ratio)
        {
            return GameMath.Lerp(from, to, ratio);
        }
    }
}
