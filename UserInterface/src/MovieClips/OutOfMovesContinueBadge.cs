/*
 * Text field type that adds no members; all its behavior comes from UITextField.
 */
using UserInterface.Components;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [FastAccess]
    public class OutOfMovesContinueBadge : UITextField
    {}
}
