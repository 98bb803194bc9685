/*
 * Sets the character animator's global time scale to AnimatorGlobalTimeScale while a skill is in
 * use. The scale in place at skill cluster activation is stored and put back on the
 * "SkillUseEnded" event or when the component stops.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/Time")]
	internal class CharacterAnimationControllerTimeDecorator : Decorator
	{
		public float AnimatorGlobalTimeScale { get; set; } = 1;

		private float originalAnimatorGlobalTimeScale = 1;

		private CharacterAnimatorComponent Animator => CharacterAnimationController?.Animator;

		public override void OnStop()
		{
			// Animator is null when no controller is assigned or the controller has no animator.
			if (Animator != null)
			{
				ResetAnimatorGlobalTimeScale();
			}
		}

		public override void OnSkillClusterActivated(Cluster cluster)
		{
			originalAnimatorGlobalTimeScale = Animator.GlobalTimeScale;
			Animator.GlobalTimeScale = AnimatorGlobalTimeScale;
		}

		public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
		{
			if (eventArgs.Name == "SkillUseEnded")
			{
				ResetAnimatorGlobalTimeScale();
			}
		}

		private void ResetAnimatorGlobalTimeScale()
		{
			Animator.GlobalTimeScale = originalAnimatorGlobalTimeScale;
		}
	}
}
