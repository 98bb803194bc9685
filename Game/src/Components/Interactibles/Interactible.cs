/*
 * Reacts to taps by switching the sibling animator to a randomly picked clip and, on the
 * animator's clipEnd event, switching back to the clip that was current before the tap. Taps that
 * arrive in between are dropped. Each accepted tap is counted, so ShouldPlayAction reports true
 * once TapCount taps have landed. OnStart must run before Tap because it fetches the animator and
 * subscribes to its events.
 */
using System;
using Ixtarex.Engine;

namespace Game.Components.Interactibles
{
    public class Interactible: Component, ITappable
    {
        public bool Repeatable { get; set; } = true;
        public int TapCount { get; set; } = 1;

        private string lastClipName;
        private EmbeddedAnimatorComponent animator;
        private int currentTapCount = 0;
        private bool tapAnimationPlaying = false;

        public override void OnStart()
        {
            animator = GetComponent<EmbeddedAnimatorComponent>();
            animator.EventHandlers += AnimatorComponent_EventHandlers;
            lastClipName = animator.CurrentClipName;
        }
        public override void OnStop()
        {
            animator.EventHandlers -= AnimatorComponent_EventHandlers;
        }
        
        public void Tap()
        {
            // Dropping taps while the tap clip plays keeps lastClipName on the pre-tap clip, not
            // on the tap clip.
            if (tapAnimationPlaying)
            {
                return;
            }

            currentTapCount++;
            lastClipName = animator.CurrentClipName;
            animator.CurrentClipName = animator.GetClipName(random.Next(animator.ClipCount - 1));
            tapAnimationPlaying = true;
        }

        bool IsAnimationPlaying()
        {
            return animator.CurrentClipName.Contains("end");
        }

        public bool ShouldPlayAction()
        {
            return currentTapCount >= TapCount;
        }

        void AnimatorComponent_EventHandlers(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                animator.CurrentClipName = lastClipName;
                tapAnimationPlaying = false;
            }
        }

        public static System.Random random = new System.Random();
    }
}
