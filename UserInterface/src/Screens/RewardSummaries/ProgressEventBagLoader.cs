/*
 * Plays a bag-opening animation for progress event rewards and then fades in the reward slots.
 * Init sets the milestone texts, shifts render right by 32 and hides bundleItems. LoadAsset loads
 * the bag template for the running event's progress into render and plays its "open" clip once.
 * The clipEnd event then reveals bundleItems.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using UserInterface.Utils;

namespace UserInterface.Screens.RewardSummaries
{
    public class ProgressEventBagLoader : AssetLoader
    {
        /// <summary>
        /// The component is fetched from the world on every access.
        /// </summary>
        private SEMComponent SEMComponent => GameApplication.Instance.World.GetGlobalComponent<SEMComponent>();

        protected override void Init()
        {
            base.Init();

            screen.textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.MilestoneCompleted");
            screen.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.GetRewardYourReward");

            MovieClip render = screen.render;
            render.X += 32;
            screen.bundleItems.Visible = false;
        }

        private EmbeddedAnimatorComponent animator;

        public override async void LoadAsset()
        {
            int progress = SEMComponent.RunningEvent<ProgressEvent>().Rewarding.Progress;
            // The progress value picks the template, so progress 3 loads
            // "Templates/UIParticles/ProgressEventBag_3.tx".
            GameObject bag = await FlashTools.LoadTemplateAsync(screen.render, $"Templates/UIParticles/ProgressEventBag_{progress}.tx", 7, false, 20, 0, SEMComponent.CancellationToken);
            animator = bag.GetComponent<EmbeddedAnimatorComponent>();
            animator.Loop = false;
            animator.EventHandlers += Animator_EventHandlers;
            animator.CurrentClipName = "open";
        }

        private void Animator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                // Alpha is set to 0 before Visible, so the slots appear transparent and tween up
                // to 1 over 500.
                screen.bundleItems.Alpha = 0;
                screen.bundleItems.Visible = true;
                TweenFactory.To(screen.bundleItems, 500, new { Alpha = 1f });
            }
        }
   }
}
