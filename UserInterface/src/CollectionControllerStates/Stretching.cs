/*
 * Handles a drag that has pulled the position past either end of Range and gives rubber-band
 * resistance. An unresisted virtualPosition follows the finger. Any overshoot is shown through a
 * curve that is always shorter than the overshoot. Once the shown position is back inside Range,
 * control passes to Dragging. On release the state drifts with the last move's momentum, or snaps
 * if that momentum is zero.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.CollectionControllerStates
{
    public class Stretching : ICollectionControllerState
    {
        private readonly ICollectionControllerContext context;

        private float virtualPosition;

        private Vector2 touchPos;
        private Vector2 momentum;

        public Stretching(ICollectionControllerContext context, Vector2 touchPos)
        {
            this.context = context;
            this.touchPos = touchPos;

            virtualPosition = context.Position;
        }

        public void Update(Time deltaTime)
        {
        }

        public void TouchBegin(object sender, TouchEventArgs args)
        {
        }

        public void TouchMove(object sender, TouchEventArgs args)
        {
            // The finger delta is inverted and scaled into position units, so moving toward
            // smaller screen coordinates raises the position.
            Vector2 deltaPos = (touchPos - args.GlobalPos) * context.PixelMultiplier;

            // virtualPosition may pass each end by at most 1/StretchLength; e.g. StretchLength 4
            // allows 0.25 beyond Min or Max.
            float frictionRatio = 1f / context.StretchLength;
            float collectionMinPosition = context.Range.Min - frictionRatio;
            float collectionMaxPosition = context.Range.Max + frictionRatio;
            virtualPosition = GameMath.Clamp(virtualPosition + deltaPos.X + deltaPos.Y, collectionMinPosition, collectionMaxPosition);

            if (virtualPosition < context.Range.Min)
            {
                // An overshoot o is shown as L·(1−1/(o/L+1)), which equals o·L/(o+L); e.g. L 4 and
                // o 0.25 give about 0.235.
                context.Position = context.Range.Min - LogarithmicEaseOut((context.Range.Min - virtualPosition) / context.StretchLength) * context.StretchLength;
            }
            else if (virtualPosition > context.Range.Max)
            {
                context.Position = context.Range.Max + LogarithmicEaseOut((virtualPosition - context.Range.Max) / context.StretchLength) * context.StretchLength;
            }
            else
            {
                context.Position = virtualPosition;
            }
            context.UpdateDisplacement();

            // Only the latest move's delta is kept, so a release drifts by the distance of the
            // final move.
            momentum = -(args.GlobalPos - touchPos) * context.PixelMultiplier;
            touchPos = args.GlobalPos;

            // A position exactly on Min or Max counts as inside, so the drag returns to Dragging
            // at the boundary itself.
            if (context.Position >= context.Range.Min && context.Position <= context.Range.Max)
            {
                context.ChangeState(new Dragging(context, touchPos));
            }
        }

        public void TouchEnd(object sender, TouchEventArgs args)
        {
            ICollectionControllerState state;

            if (!momentum.IsZero)
            {
                state = new Drifting(context, momentum);
            }
            else
            {
                state = new Snapping(context);
            }

            context.ChangeState(state);
        }

        public void MouseScroll(object sender, EventArgs args)
        {
        }

        private float LogarithmicEaseOut(float x)
        {
            return 1 - 1 / (x + 1);
        }
    }
}
