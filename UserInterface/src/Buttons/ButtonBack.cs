/*
 * A UIButton subclass whose only change is playing the back sound when a touch ends.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
    /// <summary>
    /// A back button.
    /// </summary>
    public class ButtonBack : UserInterface.Components.UIButton
    {
        public ButtonBack() : base()
        {
            TouchEndAudio = "sfx_ui_back";
        }
    }
}
