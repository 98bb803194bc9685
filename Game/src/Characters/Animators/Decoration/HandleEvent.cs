/*
 * Relays one animator event into another. When the named trigger event arrives, the base handler
 * runs first, and then, after a configured delay, the controller is asked to handle a second named
 * event.
 */
using Game.Scripts;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/HandleEvent", false)]
    public class HandleEvent : Decorator
    {
        public string TriggerEventName { get; set; }

        public string HandleEventName { get; set; }

        public Time TriggerEventDelay { get; set; }

        public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
        {
            base.Animator_EventHandlers(sender, eventArgs);

            if (eventArgs.Name == TriggerEventName)
            {
                TriggerEventDelayed();
            }
        }

        /// <summary>
        /// Each matching event schedules its own delayed call through DelayedAction on this
        /// decorator's game object.
        /// </summary>
        void TriggerEventDelayed() => DelayedAction.AddComponent(this.GameObject, TriggerEventDelay, TriggerEvent);

        void TriggerEvent() => CharacterAnimationController.HandleEvent(HandleEventName);
    }

}
