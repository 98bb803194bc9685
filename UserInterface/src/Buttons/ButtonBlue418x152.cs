using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// The default "OK" or "play" style button.
    /// </summary>
    public class ButtonBlue418x152 : UserInterface.Components.UIButton
    {
        /// <summary>
        /// No behaviour beyond UIButton.
        /// </summary>
        public ButtonBlue418x152() : base()
        {
        }
    }
}
