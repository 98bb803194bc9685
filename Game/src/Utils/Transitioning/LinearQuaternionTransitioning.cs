/*
 * Rotation transition that feeds the base class's time ratio into Quaternion.Slerp, so the
 * orientation moves along the arc between start and target.
 */
using Ixtarex.Engine;

namespace Game.Utils.Transitioning
{
    public class LinearQuaternionTransitioning : LinearTransitioning<Quaternion>
    {

        public LinearQuaternionTransitioning(Quaternion from, Quaternion to, Time duration, bool smooth = false)
            : base(from, to, duration, smooth)
        {
        }

        protected override Quaternion GetCurrentValue(Quaternion from, Quaternion to, float ratio)
        {
            return Quaternion.Slerp(from, to, ratio);
        }
    }
}
