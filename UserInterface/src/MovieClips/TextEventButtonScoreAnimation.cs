/*
 * Declares a UITextField subtype that adds no members or behavior of its own.
 */
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class TextEventButtonScoreAnimation : UITextField
    {
    }
}
