/*
 * Toggles the saved sound-effects and ambience flag on each tap, crossing out the icon while it is
 * off. OnTap reads the flag from PlayerSave, inverts it, updates the line and stores it. It then
 * sends the state over the network as 1 or 0 and serializes all saves.
 */
using Game;
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.Buttons
{
	[FastAccess]
	public class ButtonSound : UIButton
	{
		public MovieClip bg, icon, line;
		public bool isInPauseMenu {get;set;} = false;

		public ButtonSound () 
		{
			var enabled = Root.GetGlobalComponent<PlayerSave> ().SaveData.IsSfxAmbEnabled;
			
			TouchEndAudio = "";
			SetState( enabled );
		}

		void SetState( bool enabled )
		{
			line.Visible = !enabled;
		}

		protected override void OnTap( object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent )
		{
			base.OnTap( sender, touchEvent );
			bool enabled = Root.GetGlobalComponent<PlayerSave> ().SaveData.IsSfxAmbEnabled;
			enabled = !enabled;
			
			SetState( enabled );

			Root.GetGlobalComponent<PlayerSave> ().SaveData.IsSfxAmbEnabled = enabled;

			// When isInPauseMenu is set, the audio feedback is skipped, but the save, network
			// message and serialization still happen.
			if( !isInPauseMenu)
			{
				Root.Instance.AudioGlobalActor?.StartAction( enabled ? "sfx_amb_on" : "sfx_amb_off" );
				Root.Instance.AudioGlobalActor?.StartAction( kDefaultTouchEndAudio );
			}
			Game.Online.TypedNetworkMessage< long >.Send( Game.Online.ENetworkMessageType.SFXAMB_STATE, enabled ? 1 : 0 );

			Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
		}
	}
}
