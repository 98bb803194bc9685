/*
 * Text field type that adds one public IconProfile field, icon, to the behavior it inherits from
 * UITextField.
 */
using UserInterface.Components;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [FastAccess]
    public class SplashConnectedLine : UITextField
    {
		#region Public Members
		public IconProfile icon;
		#endregion
	}
}
