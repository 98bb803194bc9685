/*
 * Plays an obstacle's non-looping destroy clip; when that clip ends, it runs the caller's callback
 * and then destroys the object, and Beaver uses that callback to unfreeze the board.
 */
using Ixtarex.Engine;

namespace Game.Scripts.Beaver
{
    [Component("Scripts/Obstacle", launchInEditMode: false)]
    public class Obstacle: Component
    {
        public EmbeddedAnimatorComponent Animator { get; set; }

        /// <summary>
        /// Held from Destroy until the destroy clip ends; a later Destroy call replaces it.
        /// </summary>
        private System.Action onComplete;

        public void Destroy(System.Action onComplete = null)
        {
            this.onComplete = onComplete;

            Animator.CurrentClipName = "destroy";
            Animator.Loop = false;

            // Subscribed only here, so clip ends before Destroy is called are ignored.
            Animator.EventHandlers += Animator_EventHandlers;
        }

        private void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            if(e.Name == "clipEnd")
            {
                if (Animator.CurrentClipName == "destroy")
                {
                    onComplete?.Invoke();
                    GameObject.Destroy();
                }
            }
        }
    }
}
