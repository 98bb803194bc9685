/*
 * Animates the scroll position from where it is toward a target set by release momentum, then
 * hands control to Idle. The constructor scales the momentum by DriftMultiplier, adds its X and Y
 * to the current position, and clamps the result to Range, rounding it first when SnapToPosition
 * is set. Each Update advances a 0–1 ratio, eases it, writes the interpolated position to the
 * context and refreshes displacement. A new touch switches straight to Dragging.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.CollectionControllerStates
{
    public class Drifting : ICollectionControllerState
    {
        private readonly ICollectionControllerContext context;
        private readonly float startPosition;
        private readonly float targetPosition;

        private float ratio;

        public Drifting(ICollectionControllerContext context, Vector2 momentum)
        {
            this.context = context;

            startPosition = context.Position;
            momentum *= context.DriftMultiplier;
            // X and Y are summed, so momentum on either axis moves the single scalar position.
            targetPosition = context.Position + momentum.X + momentum.Y;
            if (context.SnapToPosition)
            {
                targetPosition = GameMath.Clamp(GameMath.Round(targetPosition), context.Range.Min, context.Range.Max);
            }
            else
            {
                targetPosition = GameMath.Clamp(targetPosition, context.Range.Min, context.Range.Max);
            }
            ratio = 0;
        }

        public void Update(Time deltaTime)
        {
            // Progress depends on elapsed time, not frame count; e.g. SnapSpeed 2 with 0.25 s per
            // frame gives ratio 0.5, then 1.0 on the next frame.
            ratio = GameMath.Clamp01(ratio + deltaTime.Seconds * context.SnapSpeed);

            // Ease-out maps 0→0, 0.5→0.75 and 1→1, so most of the distance is covered early.
            float multiplier = QuadraticEaseOut(ratio);
            context.Position = GameMath.Lerp(startPosition, targetPosition, multiplier);
            context.UpdateDisplacement();

            // Because ratio is clamped, the last Update places the position exactly on
            // targetPosition before switching to Idle.
            if (ratio >= 1)
            {
                context.ChangeState(new Idle(context));
            }
        }

        public void TouchBegin(object sender, TouchEventArgs args)
        {
            context.ChangeState(new Dragging(context, args.GlobalPos));
        }

        public void TouchMove(object sender, TouchEventArgs args)
        {
        }

        public void TouchEnd(object sender, TouchEventArgs args)
        {
        }

        public void MouseScroll(object sender, EventArgs args)
        {
        }

        // -1 * x * (x - 2)
        private float QuadraticEaseOut(float x) => -1 * x * (x - 2);
    }
}
