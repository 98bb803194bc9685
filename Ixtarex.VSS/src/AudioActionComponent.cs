/*
 * Starts a named audio action at most once per component instance, on its first start. The Action
 * label is looked up in the framework's action label-to-GUID map. The action then runs on the
 * AudioActorComponent of the same object if there is one, and otherwise on the first
 * AudioGlobalActorComponent among the world components.
 */
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.VSS;

namespace Ixtarex.VSS
{
	/// <summary>
	/// Triggers an audio action once when the component starts.
	/// </summary>
	[Component("Audio/VSS/AudioAction")]
	[KeepInHeadlessMode(false)]
	internal class AudioActionComponent : Component
	{
		public AudioActionComponent() : base()
		{ }
		#region Public and Protected Methods
		public override void OnStart()
		{
			// m_triggered is set before the action is dispatched, so a later OnStart does nothing
			// even if the label was unknown or no actor was found.
			if (!m_triggered && Action != null)
			{
				m_triggered = true;

				// Invoke the action label as a VSS action (works for both audio actors and global actors).
				var actor = GameObject.GetComponent<AudioActorComponent>();
				if (actor != null)
				{
					if (VoxSoundSystemFramework.ActionLabeltoGUID.ContainsKey(Action))
						VoxSoundSystemFramework.StartAction(VoxSoundSystemFramework.ActionLabeltoGUID[Action], actor.Id);
				}
				else
				{
					var globalActor = GameObject.World.WorldComponents.AllComponents.OfType<AudioGlobalActorComponent>().FirstOrDefault();
					if (globalActor != null)
					{
						var globalActorId = globalActor.GetId();
						if (globalActorId != ulong.MaxValue && VoxSoundSystemFramework.ActionLabeltoGUID.ContainsKey(Action))
						{
							VoxSoundSystemFramework.StartAction(VoxSoundSystemFramework.ActionLabeltoGUID[Action], globalActorId);
						}
					}
				}
			}
		}
		#endregion

		#region Protected and Private Members
		private bool m_triggered;
		#endregion

		#region Public Properties
		[AudioAction]
		public string Action
		{
			get;
			set;
		}
		#endregion
	}
}
