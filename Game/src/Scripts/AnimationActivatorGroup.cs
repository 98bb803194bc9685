/*
 * Forwards each triggered event to a list of AnimationActivator components, so one call drives
 * several animated objects.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Scripts
{
    [ComponentAttribute("Scripts/AnimationActivatorGroup", false)]
    [FastAccessMapAttribute]
    public class AnimationActivatorGroup
        : Component,
          ITileCollectingAnimationActivator,
          IFastAccess
    {
        public List<AnimationActivator> AnimationActivators { get; set; }

        public void TriggerEvent(string eventName, float time = 0.0f) {
            // Runs in list order; each activator does its own table lookup, so those lacking the
            // event ignore it.
            AnimationActivators.ForEach(
                delegate(AnimationActivator animationActivator) {
                    animationActivator.TriggerEvent(eventName, time);
                }
            );
        }
    }
}
