/*
 * A UITextField with an empty constructor, used for the skill-ready tooltip.
 */
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class SkillDisplayReady : UITextField
    {
        public SkillDisplayReady()
        {
        }
    }
}
