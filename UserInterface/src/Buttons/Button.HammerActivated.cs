/*
 * Declares a FastAccess button type with no members beyond UIButton's.
 */
using Game;
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.Buttons
{
	[FastAccess]
	public class ButtonHammerActivated : UIButton
	{
	}
}
