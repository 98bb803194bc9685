/*
 * A text field whose constructor sets LabelID, so every instance shows the same localized
 * separator label.
 */
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    [MovieClipOptions(TemplateID = "TaskListStoryItemSeparator")]
    [RuntimeFastControl_dynamic]
    public class TaskListStoryItemSeparator : UITextField
    {
        public TaskListStoryItemSeparator()
        {
            LabelID = "UI.StoryTeaserSeparator";
        }
    }
}
