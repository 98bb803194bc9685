using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// Same as ButtonGiveUp but just smaller.
    /// </summary>
    public class ButtonGiveUpSmall : ButtonGiveUp
    {
        /// <summary>
        /// Behaviour comes entirely from ButtonGiveUp.
        /// </summary>
        public ButtonGiveUpSmall() : base()
        {
        }
    }
}
