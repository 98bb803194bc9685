/*
 * A text field tied to its own template ID; it adds no members to UITextField.
 */
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components;
namespace UserInterface.MovieClips
{
    [MovieClipOptions(TemplateID = "TaskListStoryTeaserItemLocation")]
    [RuntimeFastControl_dynamic]
    public class TaskListStoryTeaserItemLocation : UITextField
    {
    }
}
