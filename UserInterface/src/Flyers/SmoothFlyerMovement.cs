/*
 * Maps progress from 0 to 1 onto a point between the stored start and target, converting both
 * positions on every call so a moving endpoint is followed.
 */
using Game.Scripts.Events;
using Ixtarex.Engine;
using Game.Flyer;
using Ixtarex.Engine.UI.Flash.Media;

namespace UserInterface.Flyers
{
    /// <summary>
    /// Straight line eased by smoothstep, slow at both ends.
    /// </summary>
    public class SmoothFlyerMovement : IFlyerMovement
    {
        private FlyerPosition startPosition = default;
        private FlyerPosition targetPosition = default;

        public SmoothFlyerMovement(EventManager.FlyerParameters flyerParams)
        {
            startPosition   = flyerParams.StartPosition;
            targetPosition  = flyerParams.TargetPosition;
        }

        public Vector3 GetPosition(float progress)
        {
            // Easing is applied to progress, not to the positions, so the path stays straight and
            // only the speed along it changes.
            progress    = GameMath.SmoothStep(progress);
            return Vector3.Lerp(startPosition, targetPosition, progress);
        }
    }
}
