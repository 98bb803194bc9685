/*
 * Starts an audio action on the world's global audio actor whenever Action is set to a non-empty
 * value after the component has started. Values set earlier are only stored.
 */
using Ixtarex.Engine;
using Ixtarex.VSS;

namespace Game.Scripts
{
	[Component("Scripts/CinematicAudioComponent")]
	class CinematicAudioComponent : Component
	{
#pragma warning disable
		private string action;

		[AudioAction]
		public string Action
		{
			get
			{
				return action;
			}
			set
			{
				this.action = value;

				// The value is stored in every case, but it is played only once the component has
				// started and the value is not empty.
				if (Started && !string.IsNullOrEmpty(this.action))
				{
					VoxSoundSystemFramework.StartAction(this.action, this.World.GetGlobalComponent<AudioGlobalActorComponent>().Id);
				}
			}
		}
#pragma warning restore
	}
}
