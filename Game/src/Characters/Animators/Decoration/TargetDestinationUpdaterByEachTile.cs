/*
 * Moves the character's target through queued positions, one step each time the animator raises
 * the named trigger event. Cluster activations add positions to the queue, and trigger events take
 * them out. After each change, SkillUseLoop is set to the number of positions still waiting.
 */
using Game.Characters.Utils;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/TargetDestinationUpdaterByEachTile")]
    public class TargetDestinationUpdaterByEachTile : Decorator
    {
        private readonly PositionQueue positions = new PositionQueue();

        public string TriggerEventName { get; set; }

        public override void OnSkillClusterActivated(Cluster cluster)
        {
            // The loop count is refreshed right away, so the animation learns about the newly
            // queued work before any trigger arrives.
            positions.Enqueue(cluster);
            UpdateLoopCount();
        }

        public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
        {
            if (eventArgs.Name == TriggerEventName)
            {
                SetNextTarget();
            }
        }

        private void SetNextTarget()
        {
            // A trigger with nothing queued leaves both the target and the loop count unchanged.
            if (positions.IsEmpty)
            {
                return;
            }

            UpdateTargetDestination();
            // This is refreshed after dequeuing so the count drops, for example from 3 queued to 2
            // after the first trigger.
            UpdateLoopCount();
        }

        private void UpdateTargetDestination() => CharacterAnimationController.TargetDestinationAbsolute = positions.Dequeue();

        private void UpdateLoopCount() => CharacterAnimationController.SkillUseLoop = positions.Count;
    }
}
