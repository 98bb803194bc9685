/*
 * Drives a single sound-system listener from a game object's transform. A static count lets only
 * one listener be created across all instances; later or disabled ones keep m_id at MaxValue and
 * skip all updates. The listener is placed on start and then updated after every frame with its
 * position, its orientation and a velocity from the tracker.
 */
using Ixtarex.Engine;
using System.ComponentModel;
using System.Linq;
namespace Ixtarex.VSS
{
	[Component("Audio/VSS/AudioListener")]
	[KeepInHeadlessMode(false)]
	internal class AudioListenerComponent : Component
	{
		private ulong m_id = ulong.MaxValue;
		protected VssVelocity m_velocity = new VssVelocity();
		/// <summary>
		/// Shared by every instance: it is raised when a listener is created and lowered in
		/// DestroyListener, which frees the slot for the next component created.
		/// </summary>
		private static int VssListenersCount { get; set; } = 0;
		Vector3 position, front, up;
        [Browsable(false)]
		public int VelocityFrameCount
		{
			get { return m_velocity.AverageFrameCount; }
			set { m_velocity.AverageFrameCount = value; }
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			if (!Enabled || VssListenersCount > 0)
				return;
			var gameContext = GameObject.World.WorldComponents.AllComponents.OfType<AudioContextComponent>().FirstOrDefault();
			if (gameContext != null && VoxSoundSystemFramework.CreateListener(out ulong listenerId, gameContext.Id) == 0)
			{
				m_id = listenerId;
				VssListenersCount++;
			}

			m_velocity.Reset();
		}

		protected override void OnDestroy()
		{
			if (!World.Headless)
			{
				DestroyListener();
				base.OnDestroy();
			}
		}

		protected void DestroyListener()
		{
			if (m_id != ulong.MaxValue)
			{
				VoxSoundSystemFramework.DestroyListener(m_id);
				m_id = ulong.MaxValue;
				VssListenersCount--;
			}
		}

		public override void OnStart()
		{
			if (m_id != ulong.MaxValue)
			{
				position = GameObject.WorldPosition;
				// The start orientation comes from the main camera, while each post-update uses
				// the object's own front and up.
				front = World.MainCamera.FrontVector;
				up = World.MainCamera.UpVector;

				VoxSoundSystemFramework.SetListenerPosition(m_id, position.X, position.Y, position.Z);
				VoxSoundSystemFramework.SetListenerOrientation(m_id, front.X, front.Y, front.Z, up.X, up.Y, up.Z);
			}

			base.OnStart();
		}

		public override void OnStop()
		{
			base.OnStop();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Velocity tracking restarts on each activation of a component that owns a listener.
			if (m_id != ulong.MaxValue)
			{
				m_velocity.Reset();
			}

		}

		public override void OnPostUpdate()
		{
			base.OnPostUpdate();

			if (m_id == ulong.MaxValue)
				return;

			position = GameObject.WorldPosition;
			front = GameObject.Front;
			up = GameObject.Up;
			VoxSoundSystemFramework.SetListenerPosition(m_id, position.X, position.Y, position.Z);
			VoxSoundSystemFramework.SetListenerOrientation(m_id, front.X, front.Y, front.Z, up.X, up.Y, up.Z);


			m_velocity.Update(position, World.DeltaTime);
			var localvelocity = m_velocity.Value;
			VoxSoundSystemFramework.SetListenerVelocity(m_id, localvelocity.X, localvelocity.Y, localvelocity.Z);
		}
	}
}
