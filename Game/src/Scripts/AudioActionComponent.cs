/*
 * Starts the configured audio action on the global audio actor when the component starts, unless
 * the name is empty or no such actor is found.
 */
using Ixtarex.Engine;
using Ixtarex.VSS;

namespace Game.Scripts
{
    [Component("Scripts/AudioActionComponent")]
    public class AudioActionComponent : Component
    {
        public string OnStartAudioAction { get; set; }

        public override void OnStart()
        {
            if (!string.IsNullOrEmpty(OnStartAudioAction))
            {
                World
                    .GetGlobalComponent<AudioGlobalActorComponent>()
                    ?.StartAction(OnStartAudioAction);
            }
            
        }

        
    }
}
