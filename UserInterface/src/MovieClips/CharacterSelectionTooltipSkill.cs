/*
 * A UITextField subclass with no members of its own, so it behaves as its base text field.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class CharacterSelectionTooltipSkill : UITextField
	{
		static CharacterSelectionTooltipSkill()
		{
			//#NSAspects
		}

		public CharacterSelectionTooltipSkill()
		{
		}
	}
}
