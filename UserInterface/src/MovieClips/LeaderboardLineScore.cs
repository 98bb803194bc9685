/*
 * A UITextField that also exposes one child icon clip.
 */
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class LeaderboardLineScore : UITextField
    {
        public MovieClip icon;
    }
}
