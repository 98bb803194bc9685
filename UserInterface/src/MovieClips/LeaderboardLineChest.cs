/*
 * Adds nothing to MovieClip; it only provides a separate clip type.
 */
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class LeaderboardLineChest : MovieClip
    {
    }
}
