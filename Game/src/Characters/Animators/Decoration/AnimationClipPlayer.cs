/*
 * When the controller reports an animator event whose name matches TriggerAnimationClipName,
 * schedules one forced clip for each entry in AnimationClipTimings. Each entry adds its own
 * DelayedAction component, which waits for the entry's Time and then plays a clip chosen from that
 * entry's names.
 */
using System;
using System.Collections.Generic;
using Game.Scripts;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/AnimationClipPlayer")]
	public class AnimationClipPlayer : Decorator
	{
		public string TriggerAnimationClipName { get; set; } = string.Empty;
		public List<AnimationClipTiming> AnimationClipTimings { get; set; } = new List<AnimationClipTiming>();

		public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
		{
			base.Animator_EventHandlers(sender, eventArgs);
			if (eventArgs.Name == TriggerAnimationClipName)
			{
				PlayAnimationClipTimings();
			}
		}

		private void PlayAnimationClipTimings()
		{
			foreach (var animationClipTiming in AnimationClipTimings)
			{
				var delay = animationClipTiming.Time;
				var actionForceAnimation = GetActionForceAnimation(animationClipTiming); 
				GameObject.AddComponent<DelayedAction>().Init(delay, actionForceAnimation);
			}
		}

		private Action GetActionForceAnimation(AnimationClipTiming animationClipTiming)
		{
			// The random choice is made here, when the trigger event fires, not when the delay
			// ends.
			var clipName = animationClipTiming.AnimationClipNames.RandomElement();
			// Loop becomes 1 for true and 0 for false.
			var loop = Convert.ToInt32(animationClipTiming.Loop);
			return () => CharacterAnimationController.ForceAnimation(clipName, 0f, false, loop);
		}
	}
}
