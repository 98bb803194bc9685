using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// A button with a '+', for example in the currency component.
    /// </summary>
    public class ButtonAdd : UserInterface.Components.UIButton
    {
        /// <summary>
        /// Looks and behaviour come entirely from UIButton.
        /// </summary>
        public ButtonAdd() : base()
        {
        }
    }
}
