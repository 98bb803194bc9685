/*
 * Drives the lid animator with three clips (open, close and checkmark), each started after its own
 * delay through a DelayedAction on the animator's game object. The public methods only schedule;
 * the private Immediately methods run when the delay ends and set the clip name.
 */
using Ixtarex.Engine;

namespace Game.Scripts.BasketWithBerriesMechanic.LidComponents
{
    public class AnimationController
    {
        public EmbeddedAnimatorComponent Animator { get; set; }

        public string OpenLidClipName { get; set; }
        public string CloseLidClipName { get; set; }
        public string ShowCheckmarkClipName { get; set; }

        public Time OpenLidDelay { get; set; }
        public Time CloseLidDelay { get; set; }
        public Time ShowCheckMarkDelay { get; set; }

        public void OpenLid()
        {
            DelayedAction.AddComponent(Animator.GameObject, OpenLidDelay, OpenLidImmediately);
        }

        public void CloseLid()
        {
            DelayedAction.AddComponent(Animator.GameObject, CloseLidDelay, CloseLidImmediately);
        }

        public void ShowCheckmark()
        {
            DelayedAction.AddComponent(Animator.GameObject, ShowCheckMarkDelay, ShowCheckMarkImmediately);
        }

        void OpenLidImmediately()
        {
            PlayAnimationClip(OpenLidClipName);
        }

        void CloseLidImmediately()
        {
            PlayAnimationClip(CloseLidClipName);
        }

        void ShowCheckMarkImmediately()
        {
            PlayAnimationClip(ShowCheckmarkClipName);
        }

        /// <summary>
        /// Animator is checked here, after the delay; scheduling still needs Animator set, since it
        /// reads Animator.GameObject.
        /// </summary>
        void PlayAnimationClip(string clipName)
        {
            if (Animator != null)
            {
                Animator.CurrentClipName = clipName;
            }
        }
    }
}
