/*
 * Resting state: it does nothing each frame, turns a touch-down into Dragging, and moves the
 * position directly on mouse-wheel input.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.CollectionControllerStates
{
    public class Idle : ICollectionControllerState
    {
        private readonly ICollectionControllerContext context;
        private int speedMouseScroll = 50;

        public Idle(ICollectionControllerContext context)
        {
            this.context = context;
        }

        public void Update(Time deltaTime)
        {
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
            if (context.Mouse.Wheel == 0)
                return;

            // A negative wheel value moves the position forward and a positive one backward; e.g.
            // a wheel value of -120 gives direction 1, an offset of 50 scaled by PixelMultiplier,
            // and X plus Y added to Position. No range clamp is applied in this method.
            int direction = context.Mouse.Wheel < 0 ? 1 : -1;
            Vector2 momentum = (float)(speedMouseScroll * direction) * context.PixelMultiplier;

            context.Position = context.Position + momentum.X + momentum.Y;
            context.UpdateDisplacement();
        }
    }
}
