using Ixtarex.Util;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Components {
	//This class acts as a switch, meaning, there will be two states in the Library -> on and off and the class controls the transition between states, on touch tap
	//The component should be used where you need to choose between two options. So based on what state in the library is active, a value is chosen

	public class UISwitch : MovieClip
	{
		const string frameOn ="on";
		const string frameOff ="off";
		
		private bool _IsThisOn;
		
		public bool IsThisOn
		{
			get
			{
				return this._IsThisOn;
			}
			// Setting the value also moves the clip to the matching frame, so state and visuals
			// stay together.
			set
			{
				this._IsThisOn = value;
				GotoAndStop(value ? frameOn : frameOff);
			}
		}

		public UISwitch() 
		{
			// Stops playback so the clip does not run through its frames before a state is set.
			Stop();
			
			TouchTap += UISwitch_TouchTap;
		}

		private void UISwitch_TouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
			IsThisOn = !_IsThisOn;
		}
	}
}
