/*
 * When the animator raises an event whose name equals TriggerEventName, schedules an action on the
 * game object that runs after StartFlyerDelay. That action launches a flyer toward the skill
 * area's world position. The flyer's completion callback plays an impact effect at that same
 * position and then calls OnFlyerEnd on the controller.
 */
using System;
using Game.Animation;
using Game.Scripts;
using Game.Scripts.VfxModifier;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/ClusterFlyerHandler")]
	public class ClusterFlyerHandler : Decorator
	{
		public string TriggerEventName { get; set; }

		public Time StartFlyerDelay { get; set; }

	    public bool ResetWorldRotation { get; set; }
		public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
		{
			if (eventArgs.Name == TriggerEventName)
			{
				StartDelayedFlyerFx();
			}
		}

		private void StartDelayedFlyerFx()
		{
			DelayedAction.AddComponent(GameObject, StartFlyerDelay, StartFlyerFx, false);
		}

		private void StartFlyerFx()
		{
			var position = CharacterAnimationController.GetSkillAreaWorldPosition();
		    // When ResetWorldRotation is off, null is passed, so the flyer gets no rotation-reset
		    // callback.
		    Action<GameObject> flyerResetter = ResetWorldRotation ? new WorldRotationReseter().Action : null;
			CharacterAnimationController.StartFlyerFX(position,
				() => CharacterAnimationController.StartImpactFX(position, () => CharacterAnimationController.OnFlyerEnd()), flyerResetter);
		}
	}
}
