/*
 * Adds nothing to UITextField; it only provides a separate text type.
 */
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class LeaderboardLinePlace : UITextField
    {
    }
}
