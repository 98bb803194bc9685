/*
 * Shows the UI cover while the InputBlocker base reports input as blocked, and hides it once input
 * is available again.
 */
using Game.Components;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utils
{
	public class UIInputBlocker : InputBlocker
	{
		protected override void InputAvailable()
		{
			Layers.UICover.Visible = false;
		}

		protected override void InputBlocked()
		{
			Layers.UICover.Visible = true;
		}
	}

}
