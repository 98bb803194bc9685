/*
 * Spawns a delayed VFX at the character's target destination whenever the animator raises the
 * configured trigger event.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/TargetDestinationVfxCreator")]
    public class TargetDestinationVfxCreator : VfxCreator
    {
        public string TriggerEventName { get; set; }

        public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
        {
            if (eventArgs.Name == TriggerEventName)
            {
                // The target is read when the delay elapses, not when the event fires, so a target
                // changed in the meantime is used.
                CreateDelayedVfx(() => CharacterAnimationController.TargetDestinationAbsolute);
            }
        }
    }
}
