/*
 * Drives the critter's clip changes from the animator's clipEnd events. A finished jump switches
 * to looping idle, and a finished idle pass turns looping off. A finished destroy clip clears
 * Beaver.IsExecuting and destroys the whole object. The handler is added in OnStart and removed in
 * OnDestroy.
 */
using Ixtarex.Engine;

namespace Game.Scripts.Beaver
{
    public class BeaverAnimator: Component
    {
        public EmbeddedAnimatorComponent Animator { get; set; }
        public Beaver Beaver { get; set; }

        /// <summary>
        /// These names are compared with CurrentClipName, so they must match the animator's clips
        /// exactly.
        /// </summary>
        public static class BeaverClipName
        {
            public const string Idle = "idle";
            public const string Jump = "jump";
            public const string Destroy = "destroy";
        }

        public override void OnStart()
        {
            Beaver = GetComponent<Beaver>();
            Animator.EventHandlers += Critter_AnimatorEventHandler;
        }

        protected override void OnDestroy()
        {
            Animator.EventHandlers -= Critter_AnimatorEventHandler;
        }

        private void Critter_AnimatorEventHandler(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                switch (Animator.CurrentClipName)
                {
                    case BeaverClipName.Idle:
                        Animator.Loop = false;
                        break;

                    case BeaverClipName.Jump:
                        SetCurrentClipName(BeaverClipName.Idle);
                        break;

                    case BeaverClipName.Destroy:
                        // Ends the span that Beaver.KillBeaver started by setting IsExecuting.
                        Beaver.IsExecuting = false;
                        GameObject.Destroy();
                        break;
                }
            }
        }

        public void SetCurrentClipName(string clipName)
        {
            Animator.CurrentClipName = clipName;
            // Only idle switches looping on; other clips keep the current Loop value.
            if (clipName == BeaverClipName.Idle)
            {
                Animator.Loop = true;
            }
        }
    }
}
