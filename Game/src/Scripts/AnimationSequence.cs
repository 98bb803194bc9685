/*
 * Plays a timed list of events on an AnimationActivator, scheduling each one with its own delay
 * through DelayedAction. It can also suppress the activator's return to idle between clips until
 * the longest delay has passed.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Scripts
{
    [Component("Scripts/AnimationSequence", false)]
    [FastAccessMap]
    public class AnimationSequence
        : Component,
          IFastAccess
    {
        public AnimationActivator AnimationActivator { get; set; }
        public List<AnimationSequenceElement> Elements { get; set; }
        public bool DisablePlayIdleClipOnClipEnd { get; set; }

        public void PlayAnimationSequence() {
            Elements.ForEach(TriggerEvent);

            if (DisablePlayIdleClipOnClipEnd) {
                HandlePlayIdleClipOnClipEnd();
            }
        }

        private void TriggerEvent(AnimationSequenceElement element) {
            DelayedAction.AddComponent(
                GameObject,
                element.Delay,
                () => AnimationActivator.TriggerEvent(element.EventName)
            );
        }

        private void HandlePlayIdleClipOnClipEnd() {
            // A flag that is already off is left alone, so this never turns it on where it was
            // off.
            if (!AnimationActivator.PlayIdleClipOnClipEnd) {
                return;
            }
            AnimationActivator.PlayIdleClipOnClipEnd = false;
            // With delays 0, 1 and 2, idle-on-end comes back at 2, while the last clip is running,
            // so only that clip's end returns to idle; Max throws on an empty Elements.
            var maxDelay = Elements.Max(element => element.Delay);
            DelayedAction.AddComponent(
                GameObject,
                maxDelay,
                () => AnimationActivator.PlayIdleClipOnClipEnd = true
            );
        }

        public class AnimationSequenceElement {
            public string EventName { get; set; }
            public Time Delay { get; set; }
        }
    }
}
