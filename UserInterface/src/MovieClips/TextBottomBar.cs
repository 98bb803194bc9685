/*
 * A text field type for the bottom bar that adds nothing to UITextField.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class TextBottomBar : UITextField
	{
		public TextBottomBar()
		{
		}
	}
}
