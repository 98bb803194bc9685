/*
 * Binds one sound variable definition to a value and sends that value to the sound system. Writes
 * to CurrentValue go to the AudioActorComponent on the same object if there is one, and otherwise
 * to the first AudioGlobalActorComponent in the world. Activation resends the stored value, and
 * MinValue and MaxValue give the editor range from the chosen definition.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.VSS;

namespace Ixtarex.VSS
{
	/// <summary>
	/// Defines a variable for interacting with a sound scene.
	/// </summary>
	[Component("Audio/VSS/AudioGameParameter")]
	[KeepInHeadlessMode(false)]
	public class AudioGameParameterComponent : Component
	{
		public AudioGameParameterComponent() : base()
		{ }
		#region Public and Protected Methods

		override public void OnActivate()
		{
			base.OnActivate();

			// Update SoundSystem about current value.
			CurrentValue = m_value;
		}
		#endregion

		#region Protected and Private Members
		float m_value;
		#endregion

		#region Public Properties

		[Choice("GameParameters")]
		public AudioVariableDefinition Parameter
		{
			get
			{
				return m_parameter;
			}
			set
			{
				if ((m_parameter == null) || (! m_parameter.Equals(value)))
				{
					m_parameter = value;
					// Choosing a different parameter after creation resets the value to that
					// parameter's default and marks CurrentValue as overridden in the template.
					if (Created && (m_parameter != null))
					{
						CurrentValue = m_parameter.Default;
						SetTemplateOverride(TName.PropertyName(nameof(CurrentValue)), true);
					}
				}
			}
		}
		AudioVariableDefinition m_parameter;

		[Range("MinValue", "MaxValue")]
		public float CurrentValue
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;

				// The value is always stored, but it reaches the sound system only after creation
				// and once a parameter is chosen.
				if (Created && (m_parameter != null))
				{
					// While the debug mute is on, the master volume parameter is not sent, so the
					// zero set by the context stays in place.
					if (!(VoxSoundSystemDebug.MuteAllSounds && (m_parameter.Label == VoxSoundSystemDebug.MasterVolumeLabel)))
					{
						var actor = GameObject.GetComponent<AudioActorComponent>();
						if (actor != null)
						{
							actor.SetVariable(m_parameter.Label, m_value);
						}
						else
						{
							var globalActor = GameObject.World.WorldComponents.AllComponents.OfType<AudioGlobalActorComponent>().FirstOrDefault();
							if (globalActor != null)
							{
								globalActor.SetVariable(m_parameter.Label, m_value);
							}
						}
					}
				}
			}
		}

		[TemplateIgnore(true)]
		public Dictionary<string, AudioVariableDefinition> GameParameters
		{
			get
			{
				// ToDictionary builds a new dictionary on each read.
				return VoxSoundSystemFramework.VariableDefinitions.ToDictionary(entry => entry.Key, entry => entry.Value);
			}
		}

		[TemplateIgnore(true)]
		public float MaxValue
		{
			get
			{
				if (Parameter != null)
				{
					return Parameter.Maximum;
				}
				return 0f;
			}
		}

		[TemplateIgnore(true)]
		public float MinValue
		{
			get
			{
				if (Parameter != null)
				{
					return Parameter.Minimum;
				}
				return 0f;
			}
		}

		#endregion
	}
}
