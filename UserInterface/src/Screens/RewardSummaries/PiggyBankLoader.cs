/*
 * Shows the piggy bank on the purchase summary: Init sets a fixed localized description, LoadAsset
 * loads the piggy bank template into render and starts the idle clip on its event_piggy_bank
 * child, and Dispose removes the PiggyBank menu type from the menu stack.
 */
using Ixtarex.Engine;

namespace UserInterface.Screens.RewardSummaries
{
    public class PiggyBankLoader : AssetLoader
    {
        string Description => Root.Instance.Localization.FormatString("UI.PurchaseSummaryPiggyBank");

        public override void Dispose()
        {
            Root.Instance.MenuStack.Remove(typeof(PiggyBank));
        }

        protected override void Init()
        {
            base.Init();
            screen.textDesc.HtmlText = Description;
        }
        
        public override void LoadAsset()
        {
            var bundleObj = FlashTools.LoadTemplate(screen.render, "Templates/PiggyBank.tx", 0.2f);
            var piggyObj = bundleObj.GetChildByName("event_piggy_bank", false);
            var animator = piggyObj.GetComponent<EmbeddedAnimatorComponent>();
            animator.CurrentClipName = "piggy_idle";
        }
    }
}
