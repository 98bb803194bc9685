/*
 * Extends the task list item with a header, images, a go button and a progress display. The
 * constructor hides the inherited tick icon and builds a nine-slice background inside bg.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.MovieClips
{
    [MovieClipOptions(TemplateID = "TaskListStoryItem")]
    [RuntimeFastControl_dynamic]
    public class TaskListStoryItem : TaskListItemClass
    {
        public MovieClip bg;
        public MovieClip render;
        public MovieClip image;
        public HeaderYellow header;
        public UIButton btnGo;
        public Textfield textProgress;
        public UIProgressBar progressBar;

        public TaskListStoryItem()
        {
            // The constructor uses iconTick and bg directly, so both must already be set when it
            // runs.
            iconTick.Visible = false;
            FlashTools.CreateNineSliceBg(bg, NineSliceBgTemplates.TaskListStory);
        }
    }
}
