/*
 * Moves a flyer on a straight line between its start and target positions.
 */
using Game.Scripts.Events;
using Ixtarex.Engine;
using Game.Flyer;
using Ixtarex.Engine.UI.Flash.Media;

namespace UserInterface.Flyers
{
    public class LinearFlyerMovement : IFlyerMovement
    {
        private FlyerPosition startPosition = default;
        private FlyerPosition targetPosition = default;

        public LinearFlyerMovement(EventManager.FlyerParameters flyerParams)
        {
            startPosition   = flyerParams.StartPosition;
            targetPosition  = flyerParams.TargetPosition;
        }

        /// <summary>
        /// Progress 0 gives the start, 1 the target and 0.5 the midpoint; both ends are converted
        /// to Vector3 on each call.
        /// </summary>
        public Vector3 GetPosition(float progress)
        {
            return Vector3.Lerp(startPosition, targetPosition, progress);
        }
    }
}
