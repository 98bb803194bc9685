/*
 * Base for event progress panels, holding the title field and render clip that subclasses fill;
 * HasProgress starts false and only subclasses can set it.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class EventProgressPanel : Control
    {
        public Textfield textTitle;
        public MovieClip render;

        public bool HasProgress { get; protected set; } = false;
    }
}
