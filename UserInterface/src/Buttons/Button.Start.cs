/*
 * Sets a start button's look by jumping the bg clip to one frame per state. Grey reuses frame 0,
 * desaturates the button, hides its label and marks it disabled.
 */
using Game;
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using UserInterface.Components;

namespace UserInterface.Buttons
{
	[FastAccess]
	public class ButtonStart : UIButton
	{
		public MovieClip bg;

		public bool IsDisabled;
		
		public enum States
		{
			Normal,
			Hard,
			Blue,
			Grey
		}
		
		public ButtonStart()
		{
			bg.Stop();
		}

		public void SetButtonState(States s)
		{
			// The frame follows enum order, so Hard is frame 1 and Blue is frame 2.
			var stateNumber = s.ToInt();
			if (s == States.Grey)
			{
				stateNumber = 0;
				Colorize.Desaturate(this);
			}
			else
			{
				// Clearing the filters undoes an earlier Grey desaturation.
				filters = new Filter[0];
			}
			
			bg.GotoAndStop(stateNumber);
			IsDisabled = s == States.Grey;
			LabelSprite.Visible = !IsDisabled;
		}
	}
}
