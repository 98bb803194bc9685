/*
 * Drives a drag gesture on a scrolling collection. Each move shifts the context's single Position
 * value by the scaled pointer travel, stores that travel in a fixed ring of recent momentums, and
 * switches to Stretching once Position leaves Range. On release it averages the ring and moves to
 * Drifting if the average is nonzero, to Snapping if SnapToPosition is set, and to Idle otherwise.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.CollectionControllerStates
{
    public class Dragging : ICollectionControllerState
    {
        public Dragging(ICollectionControllerContext context, Vector2 touchX)
        {
            this.context = context;

            this.touchPos = touchX;
            momentums = new Vector2[context.DraggingMomentumWindow];
        }

        public void Update(Time deltaTime)
        {
        }

        public void TouchBegin(object sender, TouchEventArgs args)
        {
        }

        public void TouchMove(object sender, TouchEventArgs args)
        {
            // The pointer travel since the previous event is reversed, scaled, and then reduced to
            // one number by adding both axes. For example, a touch moving from (100,50) to (90,50)
            // with multiplier 1 gives a delta of (10,0) and adds 10 to Position.
            var delta = (touchPos - args.GlobalPos) * context.PixelMultiplier;
            context.Position += delta.X + delta.Y;
            context.UpdateDisplacement();
            
            this.momentum = -(args.GlobalPos - touchPos) * context.PixelMultiplier;
            momentums[momentumIdx] = this.momentum;
            // The index wraps at DraggingMomentumWindow, so only the latest window of moves counts
            // toward the release average, and older entries are overwritten.
            momentumIdx = (momentumIdx + 1) % context.DraggingMomentumWindow;

            this.touchPos = args.GlobalPos;

            // touchPos is already updated at this point, so Stretching starts from the newest
            // pointer position.
            if (context.Position < context.Range.Min || context.Position > context.Range.Max)
            {
                context.ChangeState(new Stretching(context, touchPos));
            }
        }

        public void TouchEnd(object sender, TouchEventArgs args)
        {
            ICollectionControllerState state;
            if (!momentums.Average().IsZero)
            {
                state = new Drifting(context, momentums.Average());
            }
            else if (context.SnapToPosition)
            {
                state = new Snapping(context);
            }
            else
            {
                state = new Idle(context);
            }

            context.ChangeState(state);
        }

        public void MouseScroll(object sender, EventArgs e)
        {
        }

        #region private

        private readonly ICollectionControllerContext context;
        private Vector2 touchPos;
        private Vector2 momentum;
        private Vector2[] momentums;
        private int momentumIdx = 0;

        #endregion private
    }
}
