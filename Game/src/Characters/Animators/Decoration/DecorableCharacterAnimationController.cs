/*
 * Character animation controller that forwards its skill cluster and animator events to the
 * Decorator components on its own object. OnStart collects them and sets itself as their
 * controller. After that, each event runs the base behaviour first and then each decorator in
 * turn.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Characters.Animators.Decoration
{
	public class DecorableCharacterAnimationController : CharacterAnimationController
	{
		/// <summary>
		/// Empty until OnStart, so events before it reach no decorator.
		/// </summary>
		protected IEnumerable<Decorator> Decorators = Enumerable.Empty<Decorator>();

		public override void OnStart()
		{
			base.OnStart();
			Decorators = GetComponents<Decorator>();
			Decorators.ForEach(decorator => decorator.CharacterAnimationController = this);
		}

		protected sealed override void OnSkillClusterActivated(Cluster cluster)
		{
			OnSkillClusterActivated_Base(cluster);
			Decorators.ForEach(decorator => decorator.OnSkillClusterActivated(cluster));
		}

		protected sealed override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
		{
			Animator_EventHandlers_Base(sender, eventArgs);
			Decorators.ForEach(decorator => decorator.Animator_EventHandlers(sender, eventArgs));
		}

		/// <summary>
		/// Because the event overrides are sealed, subclasses change the base behaviour through
		/// these hooks.
		/// </summary>
		protected virtual void OnSkillClusterActivated_Base(Cluster cluster) =>
			base.OnSkillClusterActivated(cluster);

		protected virtual void Animator_EventHandlers_Base(object sender, AnimatorEventArgs eventArgs) =>
			base.Animator_EventHandlers(sender, eventArgs);
	}
}
