/*
 * IconSkill subclass with no members of its own, so it keeps the stopped timeline.
 */
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class IconSkillSmall : IconSkill
	{
		public IconSkillSmall()
		{
		}
    }
}
