/*
 * Lets a game object pick a state set and one of its states from editor choice lists and push that
 * state to the audio system. Once the component is created, setting State forwards the set's label
 * and the state to an AudioActorComponent on the same object or, if there is none, to the first
 * AudioGlobalActorComponent among the world's components. OnActivate applies the stored state
 * again.
 */
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;

namespace Ixtarex.VSS
{
    [KeepInHeadlessMode(false)]
    [Component("Audio/VSS/AudioState", false)]
    public class AudioStateComponent : Component
    {
        private AudioStateSetDefinition m_stateSet;

        [Choice("StateSets")]
        public AudioStateSetDefinition StateSet
        {
            get { return m_stateSet; }
            set { m_stateSet = value; }
        }

        private string m_state;

        [Choice("States")]
        public string State
        {
            get { return m_state; }
            set
            {
                m_state = value;

                // Before creation, with an empty state or with no set chosen, the value is only
                // stored; OnActivate applies it later.
                if (Created && !string.IsNullOrEmpty(m_state) && m_stateSet != null)
                {
                    // First, check current GameObject.
                    AudioActorComponent audioActorComponent = GameObject.GetComponent<AudioActorComponent>();

                    if (audioActorComponent != null)
                    {
                        audioActorComponent.SetState(m_stateSet.Label, m_state);
                    }
                    else
                    {
                        // If none, search for the first AudioGlobalActor in the world.
                        // Note: only targeting Global Actors could also work
                        var worldGlobalAudioActor = GameObject.World.WorldComponents.AllComponents.OfType<AudioGlobalActorComponent>().FirstOrDefault();
                        // With no actor on the object and no global actor in the world, the state
                        // is only stored.
                        if (worldGlobalAudioActor != null)
                        {
                            worldGlobalAudioActor.SetState(m_stateSet.Label, m_state);
                        }
                    }
                }
            }
        }

        [TemplateIgnore(true)]
        public Dictionary<string, AudioStateSetDefinition> StateSets
        {
            // A fresh copy of the framework's state set definitions, used as the choice list for
            // StateSet.
            get { return VoxSoundSystemFramework.StateSetDefinitions.ToDictionary(entry => entry.Key, entry => entry.Value); }
        }

        [TemplateIgnore(true)]
        public Dictionary<string, string> States
        {
            get
            {
                if (StateSet != null)
                    return StateSet.States.ToDictionary(c => c);
                else
                    return new Dictionary<string, string>();
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Once in Activated state, "refresh" current state, in case we are not in
            // the Created state anymore (eg: if the object has been Deactivated)
            State = m_state;
        }
    }
}
