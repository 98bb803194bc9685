/*
 * Toggles main-menu music and beach ambience, using the on/off flag so repeated calls change
 * nothing. Turning on starts only the sounds enabled in the player's save data. Turning off stops
 * both.
 */
using Ixtarex.Engine;

using Game.Components;


using Game;
using Game.SaveData;

using Ixtarex.VSS;

namespace UserInterface.Screens
{
    public class InfoAudio
    {
        /// <summary>
        /// Looked up anew on each access, so the current save settings are read every time.
        /// </summary>
        private PlayerSave PlayerSave
        {
            get
            {
                return GameApplication.Instance.World.GetGlobalComponent<PlayerSave>();
            }
        }

        private bool isOn = false;

        /// <summary>
        /// Only records the state and starts no audio, so passing true makes a later TurnOn do
        /// nothing.
        /// </summary>
        public InfoAudio(bool isOn)
        {
            this.isOn = isOn;
        }

        public void TurnOn()
        {
            if(!isOn)
            {
                isOn = true;
                StartActionTurnOn();
            }
        }
        public void TurnOff()
        {
            if (isOn)
            {
                isOn = false;
                StartActionTurnOff();
            }
        }

        private void StartActionTurnOn()
        {
            var audioActor = Root.Instance.AudioGlobalActor;
            // With no global audio actor, nothing plays, but the flag has already changed.
            if (audioActor != null)
            {
                if (PlayerSave.SaveData.IsMusicEnabled)
                {
                    audioActor.StartAction("music_on");
                }
                if(PlayerSave.SaveData.IsSfxAmbEnabled)
                {
                    audioActor.StartAction("sfx_amb_main_menu_beach");
                }
            }
        }

        private void StartActionTurnOff()
        {
            var audioActor = Root.Instance.AudioGlobalActor;
            if (audioActor != null)
            {
                // Both stop actions are sent whatever the save settings are.
                audioActor.StartAction("music_off");
                audioActor.StartAction("stop_sfx_amb_main_menu");
            }
        }
    }
}
