/*
 * Attaches a handler to the sibling EmbeddedAnimatorComponent's events while the component runs,
 * and announces activation through the global EventManager.
 */
using Ixtarex.Engine;

namespace Game.VFX
{
    class PoofEventReceiver : Component
    {
        const string poofEvent = "Start";

        public override void OnStart()
        {
            EmbeddedAnimatorComponent animator = GetComponent<EmbeddedAnimatorComponent>();
            // OnStop removes the same handler, so start and stop must pair up to avoid duplicate
            // subscriptions.
            animator.EventHandlers += PoofEventHandler;
        }

        public override void OnStop()
        {
            EmbeddedAnimatorComponent animator = GetComponent<EmbeddedAnimatorComponent>();
            animator.EventHandlers -= PoofEventHandler;

        }

        /// <summary>
        /// The ?.Invoke skips the broadcast when nothing is subscribed.
        /// </summary>
        public override void OnActivate()
        {
            // Broadcast as "poof effect start event"
            World.GetGlobalComponent<Scripts.Events.EventManager>().OnPoofEffectStared?.Invoke();
        }

        void PoofEventHandler(object sender, AnimatorEventArgs e)
        {
            if (e.Name == poofEvent)
            {
            }
        }
    }
}
