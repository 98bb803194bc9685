/*
 * Declares a FastAccess UIButton subclass whose body is left empty.
 */
using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.Buttons
{
	[FastAccess]
	public class ButtonMissions : UIButton
	{	
	}
}
