/*
 * Keeps a group of animation activators in step. Members added before any event are frozen at time
 * scale zero, and the first event unfreezes all of them. A member added after an event replays the
 * last event, starting at the current time of the lead member.
 */
using Game.Scripts;
using System.Collections.Generic;
using System.Linq;

namespace Game.Animation
{
	public class AnimationConductor
	{
		private List<AnimationActivator> members = new List<AnimationActivator>();
		private AnimationActivator Lead
		{
			// The lead is the first member that is active and has an animator. Late joiners take
			// their start offset from it, or from 0 when no member qualifies.
			get => members.FirstOrDefault(a => a.Active && a.Animator != null);
		}
		private string lastEvent = null;

		public void Add(AnimationActivator animationActivator)
		{
			if (animationActivator?.Animator == null) { return; }

			if (!string.IsNullOrEmpty(lastEvent))
			{
				animationActivator.TriggerEvent(lastEvent, Lead?.Animator.Time ?? 0f);
			}

			animationActivator.Animator.TimeScale = string.IsNullOrEmpty(lastEvent) ? 0f : 1f;

			members.Add(animationActivator);
		}

		public void Remove(AnimationActivator animationActivator)
		{
			members.Remove(animationActivator);
		}

		public void TriggerEvent(string eventName)
		{
			if (string.IsNullOrEmpty(lastEvent))
			{
				members.ForEach(activator => activator.Animator.TimeScale = 1f);
			}
			lastEvent = eventName;
			members.ForEach(activator => activator.TriggerEvent(eventName, 0f));
		}

		public void SetTime(float time)
		{
			members.ForEach(activator => activator.SetTime(time));
		}
	}
}
