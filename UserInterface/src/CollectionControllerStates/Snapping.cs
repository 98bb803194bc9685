/*
 * Eases the position to a resting target and then returns to Idle. The target is either the value
 * passed in or the current position rounded and clamped to Range. Timing matches the drift state,
 * but SmoothStep makes the motion start and end slowly. A touch-down interrupts it with Dragging.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.CollectionControllerStates
{
    public class Snapping : ICollectionControllerState
    {
        private readonly ICollectionControllerContext context;
        private readonly float startPosition;
        private readonly float targetPosition;

        private float ratio;

        public Snapping(ICollectionControllerContext context, float? targetPosition = null)
        {
            this.context = context;

            startPosition = context.Position;
            // An explicit target is used as given, with no rounding or clamping. Without one, e.g.
            // position 3.6 with range 0..3 rounds to 4 and clamps to 3.
            this.targetPosition = targetPosition ?? GameMath.Clamp(GameMath.Round(context.Position), context.Range.Min, context.Range.Max);
            ratio = 0;
        }

        public void Update(Time deltaTime)
        {
            ratio = GameMath.Clamp01(ratio + deltaTime.Seconds * context.SnapSpeed);

            float multiplier = GameMath.SmoothStep(ratio);
            context.Position = GameMath.Lerp(startPosition, targetPosition, multiplier);
            context.UpdateDisplacement();

            // The ratio is clamped to 1, so the final frame sets the exact target before the
            // switch to Idle.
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
    }
}
