/*
 * Text field type that adds one public MovieClip field, bg, to the behavior it inherits from
 * UITextField.
 */
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [FastAccess]
    public class SkillChargeHelperBubble : UITextField
    {
		#region Public Members
		public MovieClip bg;
		#endregion
	}
}
