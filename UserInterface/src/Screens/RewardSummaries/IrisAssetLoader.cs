/*
 * Shows a store item's icon on the purchase summary. Init creates the cancellation source and sets
 * the item's uppercased, localized name as the description. LoadAsset starts an async icon load
 * into imageRender and hides render, and the load's callback plays the radial reward animation.
 * Dispose cancels a pending load; Init must run before LoadAsset, which reads the token.
 */
using System.Threading;
using Ixtarex;
using Ixtarex.Util;

namespace UserInterface.Screens.RewardSummaries
{
    public class IrisAssetLoader : AssetLoader
    {
        string Description => Root.Instance.Localization.FormatString(storeItem.GetName().ToUppercase());
        private CancellationTokenSource cancellationTokenSource;

        public override void Dispose()
        {
            // The null check covers Dispose being called before Init has created the source.
            cancellationTokenSource?.Cancel();
        }

        protected override void Init()
        {
            cancellationTokenSource = new CancellationTokenSource();

            screen.textDesc.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.TRAILING;
            screen.textDesc.HtmlText = Description;
        }

        public override void LoadAsset()
        {
            FlashTools
                .LoadIrisAssetAsync(storeItem.Icon, screen.imageRender, cancellationTokenSource.Token, false, RewardAnim)
                .FireAndForgetTask();
            screen.render.Visible = false;
        }

        void RewardAnim(bool result)
        {
            // A true result attaches the reward animation to imageRender, a false one to render;
            // that same clip is then hidden.
            var parent = result ? screen.imageRender : screen.render;
            FlashTools.ShowAnimatedReward(
                "Templates/BGRadial/BgReward.tx",
                screen.bgReward,
                result ? screen.imageRender : screen.render,
                screen.bg.gameObject.Parent,
                true,
                0.85f);
            parent.Visible = false;
            screen.ray.Visible = false;
        }
    }
}
