/*
 * Tier badge text clip that starts stopped and attaches StopScript to its final frame; the header
 * updaters set its label.
 */
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class IconEventTier : UITextField // IconEventTier
    {
        public IconEventTier()
        {
            Stop();
            AddFrameScript(TotalFrames - 1, new FrameScript(StopScript));
        }
    }
}
