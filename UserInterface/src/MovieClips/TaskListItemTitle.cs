/*
 * Text field type that adds no members; all its behavior comes from UITextField.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    [FastAccess]
    public class TaskListItemTitle : UITextField
    {}
}
