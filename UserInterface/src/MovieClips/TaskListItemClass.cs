/*
 * Base control that holds the description field and tick icon shared by both task list item
 * subclasses.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    [RuntimeFastControl_dynamic]
    public class TaskListItemClass : Control
    {
        public UITextField textDesc;
        public MovieClip iconTick;
    }
}
