/*
 * Owns one sound-system context for the world. On creation it builds the context and its global
 * actor if audio settings exist, it commits queued changes every post-update, and it destroys the
 * context on destroy. Play mode, activation and application focus pause or resume the master bus
 * of the global actor. Other components find it by searching world components, and
 * AudioActorComponent creates its actors through CreateActor.
 */
using Ixtarex.Engine;

namespace Ixtarex.VSS
{
	/// <summary>
	/// Wrapper class for VoxSoundSystem context.
	/// </summary>
	[Component("Audio/VSS/AudioContext")]
	[KeepInHeadlessMode(false)]
	public class AudioContextComponent : Component
	{
		public AudioContextComponent() : base()
		{ }
		public ulong Id
		{
			get;
			private set;
		} = ulong.MaxValue;

		internal ulong GlobalActorId
		{
			get;
			private set;
		} = ulong.MaxValue;

		public ulong CreateActor(string templateGUID)
		{
			// Both overloads return MaxValue when no context was created, the same value callers
			// use to mean no actor.
			return (Id != ulong.MaxValue)
				? VoxSoundSystemFramework.CreateActor(templateGUID, Id)
				: ulong.MaxValue;
		}

		public ulong CreateActor(string actorLabel, string templateGUID)
		{
			return (Id != ulong.MaxValue)
				? VoxSoundSystemFramework.CreateActor(templateGUID, Id, actorLabel)
				: ulong.MaxValue;
		}

		private void Instance_AppFocusLost()
		{
			// The engine is suspended on focus loss only when sound while unfocused is disabled.
			// The commit follows at once instead of waiting for the next post-update.
			if (!VoxSoundSystemFramework.GetSoundWhileUnfocused())
			{
				VoxSoundSystemFramework.SuspendEngine();
				Commit();
			}
		}

		private void Instance_AppFocusGained()
		{
			if (!VoxSoundSystemFramework.GetSoundWhileUnfocused())
			{
				VoxSoundSystemFramework.ResumeEngine();
			}
		}

		protected override void OnCreate()
		{
			if (GameApplication.Instance?.Settings?.GetComponents<AudioSettingsComponent>() != null)
			{
				UpdateOnLoad = true;
				ulong contextId;
				ulong globalActorId;
				// A zero result is treated as success; otherwise Id and GlobalActorId keep
				// MaxValue.
				if (VoxSoundSystemFramework.CreateContext(out contextId, out globalActorId) == 0)
				{
					Id = contextId;
					GlobalActorId = globalActorId;
					VoxSoundSystemFramework.AddContext(this);

					if (VoxSoundSystemDebug.MuteAllSounds)
					{
						// Overriding master volume parameter.
						SetVariable(VoxSoundSystemDebug.MasterVolumeLabel, 0f);
					}

					if (VoxSoundSystemDebug.PauseMasterBus)
					{
						PauseAudioRendering();
					}
				}
			}

			// These handlers are removed in OnDestroy, and they are attached even when no context
			// was created.
			World.PlayModeChanged += OnPlayModeChanged;

			GameApplication.Instance.AppFocusLost += Instance_AppFocusLost;
			GameApplication.Instance.AppFocusGained += Instance_AppFocusGained;

			base.OnCreate();
		}

		protected override void OnDestroy()
		{
			GameApplication.Instance.AppFocusLost -= Instance_AppFocusLost;
			GameApplication.Instance.AppFocusGained -= Instance_AppFocusGained;

			World.PlayModeChanged -= OnPlayModeChanged;

			VoxSoundSystemFramework.DestroyContext(Id);
			VoxSoundSystemFramework.RemoveContext(Id);
			base.OnDestroy();
		}

		void OnPlayModeChanged(object sender, PlayModeChangedEventArgs e)
		{
			ProcessPlayMode(e.PlayMode);
		}

		void ProcessPlayMode(PlayMode mode)
		{
			switch (mode)
			{
				case PlayMode.Play:
					ResumeAudioRendering();
					break;
				case PlayMode.StopPlay:
					PauseAudioRendering();
					break;
			}
		}

		public override void OnActivate()
		{
			ResumeAudioRendering();
			base.OnActivate();
		}

		public override void OnDeactivate()
		{
			PauseAudioRendering();
			Commit();
			base.OnDeactivate();
		}

		public override void OnEditorUpdate()
		{
			base.OnEditorUpdate();

			// Force audio update when not in Play mode.
			if (World.PlayMode != PlayMode.Play)
			{
				OnPostUpdate();
			}
		}

		public override void OnPostUpdate()
		{
			Commit();
		}

		public void Commit()
		{
			VoxSoundSystemFramework.Commit();
		}

		public void PauseAudioRendering()
		{
			// Every pause increments the counter, while ResumeAudioRendering decrements it only
			// when it is positive, so a resume with no earlier pause does nothing, such as
			// OnActivate on a fresh context. Example: the debug pause flag sets the count to 1,
			// and entering play mode resumes and brings it to 0.
			++m_pauseCount;
			VoxSoundSystemFramework.PauseMasterBus(GlobalActorId);
		}

		public void ResumeAudioRendering()
		{
			if (m_pauseCount > 0)
			{
				--m_pauseCount;
				VoxSoundSystemFramework.ResumeMasterBus(GlobalActorId);
			}
		}

		public void SetVariable(string variableLabel, float value)
		{
			VoxSoundSystemFramework.SetVariable(variableLabel, value, GlobalActorId);
		}

		void StopAllContainers()
		{
			VoxSoundSystemFramework.StopAllContainers(GlobalActorId);
		}

		private int m_pauseCount = 0;
	}
}
