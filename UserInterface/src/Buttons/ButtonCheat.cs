/*
 * Makes the button draggable: a touch hold hooks stage-wide move and end handlers, and each move
 * puts the button under the touch. Touch end unhooks both handlers.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// Repurposes the ButtonCheat class into a
    /// Drag and Drop UIButton.
    /// </summary>
    public class ButtonCheat : UserInterface.Components.UIButton
    {
        public ButtonCheat() : base()
        {
            TouchHold += ButtonCheat_TouchHold;
        }

        private void ButtonCheat_TouchHold(object sender, TouchEventArgs touchEvent)
        {
            // Stage-level handlers keep getting moves after the finger leaves the button's bounds.
            Stage.TouchMove += Stage_TouchMove;
            Stage.TouchEnd += Stage_TouchEnd;

            // Set position as soon as the touch happens.
            Stage_TouchMove(sender, touchEvent);
        }

        private void Stage_TouchEnd(object sender, TouchEventArgs touchEvent)
        {
            Stage.TouchMove -= Stage_TouchMove;
            Stage.TouchEnd -= Stage_TouchEnd;
        }

        private void Stage_TouchMove(object sender, TouchEventArgs touchEvent)
        {
            // X and Y are relative to the parent, so the global touch point is converted into
            // parent space first.
            var local = Parent.GlobalToLocal(touchEvent.GlobalPos);
            X = local.X;
            Y = local.Y;
        }
    }
}
