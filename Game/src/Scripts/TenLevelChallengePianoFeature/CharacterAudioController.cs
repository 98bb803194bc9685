/*
 * Turns character animation sound events into audio playback: while started, each label raised by
 * the event handler's OnPlayAudio is forwarded to the global audio component.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.VSS;
namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/CharacterAudioController")]
    public class CharacterAudioController : Component
    {
        public CharacterEventHandler EventHandler { get; set; }

        public override void OnStart()
        {
            // OnStop removes this same handler, so every OnStart must be paired with an OnStop to
            // avoid duplicate playback.
            EventHandler.OnPlayAudio += PlayAudio;
        }

        public override void OnStop()
        {
            EventHandler.OnPlayAudio -= PlayAudio;
        }

        /// <summary>
        /// The label arrives with its "sfx_" prefix kept and is passed unchanged as the audio
        /// action name.
        /// </summary>
        private void PlayAudio(string actionLabel) => World.GetGlobalComponent<AudioGlobalActorComponent>().StartAction(actionLabel);
    }
}
