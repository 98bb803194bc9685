using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// Same as ButtonArrow but horizontally flipped.
    /// </summary>
    public class ButtonArrowFlipped : ButtonArrow
    {
        /// <summary>
        /// The flip is not applied in this class.
        /// </summary>
        public ButtonArrowFlipped() : base()
        {
        }
    }
}
