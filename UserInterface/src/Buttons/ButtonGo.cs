/*
 * A plain UIButton subclass whose constructor only calls the base constructor.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// A "go" button.
    /// </summary>
    public class ButtonGo : UserInterface.Components.UIButton
    {
        public ButtonGo() : base()
        {
        }
    }
}
