/*
 * Wraps another IFlyerMovement and bends its path sideways. A curve is picked at random from the
 * game settings, and its value at the current progress is added along a 2D normal to the
 * start-to-target line. The direction and scale are fixed at construction from the starting
 * positions. With no curves configured, positions pass through from the wrapped movement
 * unchanged.
 */
using System.Linq;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Game.Flyer;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Media;
using Game.Components;

namespace UserInterface.Flyers
{
    public class OffsetFlyerMovement : IFlyerMovement
    {
        private IFlyerMovement  flyerMovement       = null;

        private Vector3         offsetDir           = default;
        private Curve           offsetCurve         = null;
        private float           offsetCurveScale    = 1f;

        public OffsetFlyerMovement(EventManager.FlyerParameters flyerParams, IFlyerMovement flyerMovement)
        {
            this.flyerMovement              = flyerMovement;
            GameSettings gameSettings       = Root.GetGlobalComponent<GameSettings>();

            if (gameSettings.FlyerPathCurves != null
                && gameSettings.FlyerPathCurves.Any())
            {
                float flyDistance           = Vector3.Distance(flyerParams.StartPosition, flyerParams.TargetPosition);
                offsetCurve                 = gameSettings.FlyerPathCurves.RandomElement();
                offsetDir                   = GameMathExtension.GetNormal2D(flyerParams.StartPosition, flyerParams.TargetPosition);
                // The bend grows with the flight length, e.g. a 400-unit flight gives a scale of
                // 100, so a curve value of 0.5 offsets the point 50 units.
                offsetCurveScale            = flyDistance / 4f;
            }
        }

        public Vector3 GetPosition(float progress)
        {
            Vector3 position    = flyerMovement.GetPosition(progress);

            // A null curve means no curves were configured, so the wrapped path is returned
            // unchanged.
            if (offsetCurve != null)
            {
                Vector3 offset  = offsetDir * offsetCurve.Evaluate(progress) * offsetCurveScale;
                position        += offset;
            }

            return position;
        }
    }
}
