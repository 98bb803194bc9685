/*
 * UITextField subclass with no members or behaviour of its own.
 */
using UserInterface.Components;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class TextIngameSkillTooltip : UITextField
	{
		public TextIngameSkillTooltip()
		{
		}
    }
}
