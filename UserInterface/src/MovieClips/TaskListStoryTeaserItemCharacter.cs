/*
 * A text field tied to its own template ID; it adds no members to UITextField.
 */
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components;
namespace UserInterface.MovieClips
{
    [MovieClipOptions(TemplateID = "TaskListStoryTeaserItemCharacter")]
    [RuntimeFastControl_dynamic]
    public class TaskListStoryTeaserItemCharacter : UITextField
    {
    }
}
