/*
 * Position transition that feeds the base class's time ratio into GameMath.Lerp on Vector3, moving
 * in a straight line from start to target.
 */
using Ixtarex.Engine;

namespace Game.Utils.Transitioning
{
    public class LinearVector3Transitioning : LinearTransitioning<Vector3>
    {

        public LinearVector3Transitioning(Vector3 from, Vector3 to, Time duration, bool smooth = false)
            : base(from, to, duration, smooth)
        {
        }

        protected override Vector3 GetCurrentValue(Vector3 from, Vector3 to, float ratio)
        {
            return GameMath.Lerp(from, to, ratio);
        }
    }
}
