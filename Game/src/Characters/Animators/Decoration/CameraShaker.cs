/*
 * Starts a fullscreen camera shake when the StartClipName event arrives, and stops it on the
 * EndClipName event or when the component stops. The shake is looked up once on start as a global
 * world component.
 */
using Game.Components;
using Game.Scripts;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/CameraShaker")]
	public class CameraShaker : Decorator
	{
		public string StartClipName { get; set; } = "skill_use";
		public string EndClipName { get; set; } = "SkillUseEnded";
		public string ShakeClipName { get; set; } = "shake";
		public float ShakeTimeScale { get; set; } = 1f;


		private FullscreenCameraShake cameraShake;

		public override void OnStart()
		{
			cameraShake = World.GetGlobalComponent<FullscreenCameraShake>();
			Validate();
		}

		public override void OnStop()
		{
			cameraShake.StopShake();
		}
		
		public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
		{
			base.Animator_EventHandlers(sender, eventArgs);
			if (eventArgs.Name == StartClipName)
			{
				cameraShake.StartShake(ShakeClipName, ShakeTimeScale);
			}
			else if (eventArgs.Name == EndClipName)
			{
				cameraShake.StopShake();
			}
		}

		private void Validate()
		{
			// If no global shake component was found, the decorator removes itself from its
			// object.
			if (cameraShake != null) { return; }
			
			GameObject.RemoveComponent(this);
		}
	}
}
