/*
 * Configures the premium battle pass button once, when it is first added to the stage. It shows
 * the premium featured reward and uses the event theme as the label. Purchase status decides
 * whether the tick icon or the unlock button is shown. Tapping the button opens the pass info
 * screen. Tapping the unlock button opens the purchase screen instead.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using UserInterface.Utils;
using Game.Rewards;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Util;
using Game.SocialEvents.Rewarding;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class BattlePassButton : UIButton
    {
        public UIButton btnUnlock;
        public MovieClip iconTick;
        public MovieClip render;
        public IconEventTier tier;
        public Textfield textAmount;
        
        public BattlePassButton()
        {
            AddedToStage += BattlePassButton_AddedToStage;
        }
        
        private void BattlePassButton_AddedToStage(object sender, EventArgs e)
        {
            // Unsubscribes straight away so this setup runs only once, even if the button is added
            // to the stage again.
            AddedToStage -= BattlePassButton_AddedToStage;
            UpdateRender();

            // LabelSprite must be a Textfield, because the code below uses labelText without a
            // null check.
            var labelText = LabelSprite as Textfield;
            var bpProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
            var rewarding = bpProvider.GetActiveProvider() as BattlePassRewarding;
            // The label text is replaced only when the active provider is a BattlePassRewarding
            // whose event is a BattlePassProgressEvent. Otherwise the existing label text stays.
            if (rewarding?.SocialEvent is BattlePassProgressEvent bpEvent)
            {
                labelText.HtmlText = Root.Instance.Localization.FormatString((string)bpEvent.BattlePassTheme);
            }
            labelText.AntiSpillType = AntiSpillType.ADD_DOTS_AND_RESIZE;
            // Shrinks the font by 6 once, and only when the text wraps past two lines.
            if (labelText.NumLines > 2)
            {
                labelText.FontSize -= 6;
            }
            
            btnUnlock.LabelID = "UI.UnlockButton";

            bool isPurchased = bpProvider.IsBattlePassPurchased;
            iconTick.Visible = isPurchased;
            btnUnlock.Visible = !isPurchased;
            MouseChildren = true;
            // The unlock handler is attached only while the pass is unpurchased. That is also when
            // the unlock button is visible.
            if (!isPurchased)
            {
                btnUnlock.TouchTap += BtnUnlock_TouchTap;
            }

            TouchTap += BattlePassButton_TouchTap;

            
            // Cleared first so the amount stays empty when the event is inactive or the featured
            // amount is 1.
            textAmount.HtmlText = string.Empty;
            if (bpProvider.IsEventActive)
            {
                tier.Label = (bpProvider.GetPremiumRewardOrder()).ToString();
                if (bpProvider.PremiumFeaturedReward.Amount > 1)
                {
                    // For an amount of 3, this formats 3 through the "common.MultiplyAmount"
                    // localization key.
                    textAmount.HtmlText = Root.Instance.Localization.FormatString("common.MultiplyAmount", bpProvider.PremiumFeaturedReward.Amount);
                }
            }
        }
        
        private void BattlePassButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.DisableUiInput();
            FlashTools.PushScreenWithBlurAsync(new Screens.VillainPassInfo()).FireAndForget();
        }

        private void BtnUnlock_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Stops the tap here so the button's own TouchTap handler doesn't also open the info
            // screen.
            touchEvent.StopImmediatePropaggation();
            FlashTools.DisableUiInput();
            Screens.BuyBattlePass.ShowScreen();
        }

        /// <summary>
        /// Public so the reward art can be redrawn after setup. It does nothing while the event is
        /// inactive.
        /// </summary>
        public void UpdateRender()
        {
            var provider = Root.GetGlobalComponent<BattlePassDataProvider>();

            if (provider.IsEventActive)
            {
                var renderGO = FlashTools.ShowReward(provider.PremiumFeaturedReward.Reward.Id, render);
            }
        }
    }
}
