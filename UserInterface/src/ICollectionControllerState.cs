/*
 * Per-frame and input callbacks for one controller state. Implementations update the context or
 * replace themselves through ChangeState.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface
{
    public interface ICollectionControllerState
    {
        void Update(Time deltaTime);
        void TouchBegin(object sender, TouchEventArgs args);
        void TouchMove(object sender, TouchEventArgs args);
        void TouchEnd(object sender, TouchEventArgs args);
        void MouseScroll(object sender, EventArgs args);
    }
}
