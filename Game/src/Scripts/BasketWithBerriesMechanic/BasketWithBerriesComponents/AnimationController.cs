/*
 * Plays the basket's collect clip after CollectClipDelay: a DelayedAction on the animator's game
 * object runs the method that sets the clip name.
 */
using Ixtarex.Engine;

namespace Game.Scripts.BasketWithBerriesMechanic.BasketWithBerriesComponents
{
    public class AnimationController
    {
        public EmbeddedAnimatorComponent Animator { get; set; }
        public string CollectClipName { get; set; }

        public Time CollectClipDelay { get; set; }

        public void PlayCollectAnimation() => DelayedAction.AddComponent(Animator.GameObject,
            CollectClipDelay, PlayCollectAnimationImmediately);

        void PlayCollectAnimationImmediately() => Animator.CurrentClipName = CollectClipName;
    }
}
