/*
 * Animator decorator that, whenever the animator raises an event named TriggerEventName, replaces
 * the controller's default skill-ready idle clip with one picked by RandomElement from
 * SkillReadyIdleClipNames.
 */
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Characters.Animators.Decoration.Decorators
{
    public class SkillReadyIdleRandomizer : Decorator
    {
        public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
        {
            if (eventArgs.Name == TriggerEventName)
            {
                CharacterAnimationController.SkillReadyIdleDefaultClipName = SkillReadyIdleClipNames.RandomElement();
            }
        }

        public string TriggerEventName { get; set; } = "SkillReady";

        public List<string> SkillReadyIdleClipNames { get; set; }
    }
}
