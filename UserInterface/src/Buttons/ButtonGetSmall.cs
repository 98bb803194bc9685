using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// A small "get" button.
    /// </summary>
    public class ButtonGetSmall : UserInterface.Components.UIButton
    {
        /// <summary>
        /// No behaviour beyond UIButton.
        /// </summary>
        public ButtonGetSmall() : base()
        {
        }
    }
}
