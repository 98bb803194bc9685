/*
 * Loads the bundle template into the summary screen's render clip and plays its open clip once;
 * when that clip ends, the handler switches the animator to the looping idle clip.
 */
using Game.PhotoWall.EntrySetter;

namespace UserInterface.Screens.RewardSummaries
{
    public class BundleItemLoader : AssetLoader
    {
        public override void LoadAsset()
        {
            var templateName = BundleSetter.GetTemplateName();
            var bundleObj = FlashTools.LoadTemplate(screen.render, templateName, 0.5f);
            var animator = bundleObj.GetComponent<Ixtarex.Engine.EmbeddedAnimatorComponent>();
            animator.CurrentClipName = BundleSetter.OpenAnimationClipName;
            animator.Loop = false;
            // The handler removes itself on the first clipEnd, so the switch from open to idle
            // happens once.
            animator.EventHandlers += Animator_EventHandlers;
        }

        void Animator_EventHandlers(object sender, Ixtarex.Engine.AnimatorEventArgs eventArgs)
        {
            // Other animator events are ignored; only the end of a clip triggers the switch.
            if ("clipEnd" != eventArgs.Name)
                return;
            // If the sender is not a GameObject with the animator, nothing changes and the handler
            // stays subscribed.
            if (sender is Ixtarex.Engine.GameObject obj)
            {
                var animator = obj.GetComponent<Ixtarex.Engine.EmbeddedAnimatorComponent>();
                if (animator != null)
                {
                    animator.EventHandlers -= Animator_EventHandlers;
                    animator.CurrentClipName = BundleSetter.OpenIdleAnimationClipName;
                    animator.Loop = true;
                }
            }
        }
    }
}
