using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// Buttons with an arrow (e.g. shop, new/upcoming events).
    /// </summary>
    public class ButtonArrow : UserInterface.Components.UIButton
    {
        public ButtonArrow() : base()
        {
            // Plays the default over sound when the touch ends.
            TouchEndAudio = kDefaultOverAudio;
        }
    }
}
