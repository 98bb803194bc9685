/*
 * A UIButton subclass that adds nothing of its own to the base button.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// A facebook button.
    /// </summary>
    public class ButtonFacebook : UserInterface.Components.UIButton
    {
        public ButtonFacebook() : base()
        {
        }
    }
}
