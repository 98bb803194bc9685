/*
 * Empty UITextField subclass, so all behaviour comes from UITextField.
 */
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;
using UserInterface.Utils;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class TextButtonGiveUpMinus : UITextField
    {
    }
}
