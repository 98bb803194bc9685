/*
 * Exposes the global actor of an AudioContextComponent on the same game object. It keeps no handle
 * of its own: each call asks GetId, which reads the context's GlobalActorId. The sound-system call
 * is skipped when that returns MaxValue or the world is headless.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.VSS;

namespace Ixtarex.VSS
{
	/// <summary>
	/// Wrapper class giving access to the Global Actor of the sound system context on the same object.
	/// </summary>
	[Component("Audio/VSS/AudioGlobalActor")]
	[Exposed]
	public class AudioGlobalActorComponent : Component
	{
		public AudioGlobalActorComponent() : base()
		{ }
		#region Public and Protected Methods
		public ulong Id
		{
			get { return GetId(); }
		}

		protected override void OnCreate()
		{
			if (!World.Headless)
			{
				base.OnCreate();
			}
		}

		[Exposed]
		public void StartAction(string actionLabel)
		{
			if (!World.Headless)
			{
				// Unknown action labels are ignored without any report.
				if (VoxSoundSystemFramework.ActionLabeltoGUID.ContainsKey(actionLabel))
				{
					var id = GetId();
					if (id != ulong.MaxValue)
					{
						VoxSoundSystemFramework.StartAction(VoxSoundSystemFramework.ActionLabeltoGUID[actionLabel], id);
					}
				}
			}
		}

		[Exposed]
		public void SetVariable(string variableLabel, float value)
		{
			if (!World.Headless)
			{
				var id = GetId();
				if (id != ulong.MaxValue)
				{
					VoxSoundSystemFramework.SetVariable(variableLabel, value, id);
				}
			}
		}

		[Exposed]
		public void SetState(string variableLabel, string value)
		{
			if (!World.Headless)
			{
				var id = GetId();
				if (id != ulong.MaxValue)
				{
					VoxSoundSystemFramework.SetVariable(variableLabel, value, id);
				}
			}
		}

		internal ulong GetId()
		{
			// Only the context on the same object is consulted, so this returns MaxValue on an
			// object without one, even if another context exists in the world.
			var context = GameObject.GetComponent<AudioContextComponent>();
			if (context != null)
			{
				return context.GlobalActorId;
			}
			return ulong.MaxValue;
		}
		#endregion
	}

}
