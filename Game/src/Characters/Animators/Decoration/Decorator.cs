/*
 * Base for controller add-ons: no-op event hooks to override, plus a controller reference that the
 * decorable controller assigns on start.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	public abstract class Decorator : Component, IDecorator
	{
		public CharacterAnimationController CharacterAnimationController { get; set; }

		public virtual void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs) { }
		public virtual void OnSkillClusterActivated(Cluster cluster) { }
	}
}
