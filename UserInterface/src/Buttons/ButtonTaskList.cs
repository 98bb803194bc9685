/*
 * Declares a FastAccess button that exposes one public notification icon clip.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.Buttons
{
	[FastAccess]
	public class ButtonTaskList : UIButton
	{
		public MovieClip iconNotification;
	}
}
