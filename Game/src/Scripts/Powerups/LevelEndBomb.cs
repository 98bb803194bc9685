/*
 * Plays a one-shot "drop" clip on the bomb's own animator when it starts. When that clip reports
 * "clipEnd", it switches to a looping "idle" clip. The handler removes itself after the first
 * clipEnd, and stopping the powerup removes it as well.
 */
using Ixtarex.Engine;
using Game.Components;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using System.Linq;
using Ixtarex.VSS;

namespace Game.Scripts.Powerups
{
    [Component("Scripts/Powerups/LevelEndBomb", false)]
    public class LevelEndBomb : Explosive
    {
        private EmbeddedAnimatorComponent animator;

        public override void OnStart()
        {
            animator = GameObject.AllComponents.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();
            // Without an animator, nothing is played and no handler is attached.
            if (animator != null)
            {
                animator.EventHandlers += this.AnimatorEventHandler;
                animator.CurrentClipName = "drop";
                animator.Loop = false;
            }
        }

        protected override void OnStopPowerup()
        {
            if (animator != null)
            {
                animator.EventHandlers -= this.AnimatorEventHandler;
            }
        }

        private void AnimatorEventHandler(object sender, AnimatorEventArgs args)
        {
            if (args.Name == "clipEnd")
            {
                // Unsubscribing first stops the looping idle clip's own clipEnd events from
                // running this switch again.
                animator.EventHandlers -= this.AnimatorEventHandler;
                animator.CurrentClipName = "idle";
                animator.Loop = true;
            }
        }
    }
}
