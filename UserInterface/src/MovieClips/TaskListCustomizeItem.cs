/*
 * Extends the shared task list item with reward and progress text fields, a progress bar, a
 * character render clip, a claim button and a background, and declares no behaviour of its own.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.MovieClips
{
    [RuntimeFastControl_dynamic]
    public class TaskListCustomizeItem : TaskListItemClass
    {
        public Textfield textRewardTitle;
        public Textfield textReward;
        public Textfield textProgress;
        public UIProgressBar progressBar;
        public MovieClip iconSC;
        public MovieClip renderCharacter;
        public UIButton btnClaim;
        public MovieClip bg;
    }
}
