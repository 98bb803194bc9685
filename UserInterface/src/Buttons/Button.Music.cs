/*
 * Toggles the saved music setting on each tap and shows it on the button. The constructor reads
 * the flag from PlayerSave to set the crossed-out line. OnTap flips the same flag and writes it
 * back, then plays the matching audio action. It also reports the new state over the network as 1
 * or 0 and serializes all saves.
 */
using Game;
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.Buttons
{
	[FastAccess]
	public class ButtonMusic : UIButton
	{
		public MovieClip bg, icon, line;
		public bool isInPauseMenu {get;set;} = false;

		public ButtonMusic () 
		{
			var enabled = Root.GetGlobalComponent<PlayerSave> ().SaveData.IsMusicEnabled;
			
			TouchEndAudio = "";
			SetState( enabled );
		}

		void SetState( bool enabled )
		{
			// The line is shown only while music is off.
			line.Visible = !enabled;
		}

		protected override void OnTap( object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent )
		{
			base.OnTap( sender, touchEvent );
			bool enabled = Root.GetGlobalComponent<PlayerSave> ().SaveData.IsMusicEnabled;
			enabled = !enabled;
			
			SetState( enabled );

			Root.GetGlobalComponent<PlayerSave> ().SaveData.IsMusicEnabled = enabled;

			Root.Instance.AudioGlobalActor?.StartAction( enabled ? "music_on" : "music_off" );
			Root.Instance.AudioGlobalActor?.StartAction( kDefaultTouchEndAudio );
			Game.Online.TypedNetworkMessage< long >.Send( Game.Online.ENetworkMessageType.MUSIC_STATE, enabled ? 1 : 0 );

			Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
		}
	}
}
