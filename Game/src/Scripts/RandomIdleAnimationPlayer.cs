/*
 * Listens to an AnimationActivator while active. On each idle-clip notification it schedules a
 * single trigger of a random idle event name after a random delay in PlayIntervalSec. Any
 * triggered event on the activator cancels the pending trigger. IsPlaying ensures that at most one
 * delayed trigger is pending at a time.
 */
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class RandomIdleAnimationPlayer : Component
    {
        [Component("Scripts/AnimationSequenceSelector")]
        public AnimationActivator AnimationActivator { get; set; }
        public List<string> IdleEventNames { get; set; }
        public Range<float> PlayIntervalSec { get; set; }
        public bool IsPlaying { get; private set; }

        private Component delayedAction;

        public override void OnActivate() => ListenAnimationActivator(true);
        public override void OnDeactivate() => ListenAnimationActivator(false);

        private void ListenAnimationActivator(bool listen)
        {
            // With no activator assigned, nothing is subscribed and idle events are never played.
            if (AnimationActivator == null) return;

            if (listen)
            {
                AnimationActivator.OnPlayIdleClip += PlayRandomIdleAnimations;
                AnimationActivator.OnTriggerEvent += StopRandomIdleAnimations;
            }
            else
            {
                AnimationActivator.OnPlayIdleClip -= PlayRandomIdleAnimations;
                AnimationActivator.OnTriggerEvent -= StopRandomIdleAnimations;
            }
        }

        private void PlayRandomIdleAnimations()
        {
            // Idle notifications that arrive while a trigger is pending are ignored.
            if (IsPlaying) return;

            IsPlaying = true;
            TriggerRandomIdleEventNameDelayed();
        }

        private void TriggerRandomIdleEventNameDelayed()
        {
            var delay = GetPlayDelay();
            // The returned component is kept so that StopRandomIdleAnimations can remove it from
            // the object.
            delayedAction = DelayedAction.AddComponent(GameObject, delay, TriggerRandomIdleEventName);
        }
        
        private void TriggerRandomIdleEventName()
        {
            var eventName = GetRandomIdleEventName();
            AnimationActivator.TriggerEvent(eventName);
        }

        private string GetRandomIdleEventName() => IdleEventNames.RandomElement();

        private Time GetPlayDelay()
        {
            // The delay in seconds is drawn from the configured range and then converted to a
            // Time.
            var delaySec = Random.Range(PlayIntervalSec.Min, PlayIntervalSec.Max);
            var delay = Time.FromSeconds(delaySec);
            return delay;
        }

        private void StopRandomIdleAnimations()
        {
            // Does nothing if no trigger is pending.
            if (IsPlaying == false) return;
            
            IsPlaying = false;
            // Removes the pending DelayedAction component from the object and clears IsPlaying, so
            // the next idle notification can schedule again.
            GameObject.RemoveComponent(delayedAction);
        }
    }
}
