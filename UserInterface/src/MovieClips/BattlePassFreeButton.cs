/*
 * Configures the free-track battle pass button once, when it is first added to the stage. It sets
 * a localized label and shrinks it to fit. While the event is active, it shows the free featured
 * reward, its amount and a tier number.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using UserInterface.Utils;
using Game.Rewards;
using Game.SideProgress.BattlePass;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class BattlePassFreeButton : UIButton
    {
        public IconEventTier tier;
        public MovieClip render;
        public Textfield textAmount;

        public BattlePassFreeButton()
        {
            AddedToStage += BattlePassFreeButton_AddedToStage;
        }

        private void BattlePassFreeButton_AddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= BattlePassFreeButton_AddedToStage;
            LabelID = "UI.EventFree";

            var labelText = LabelSprite as Textfield;

            // Steps the font down by 6 until the label fits on one line or the size is no longer
            // above 10. For example, 24 becomes 18, then 12, then 6 if the text still wraps. This
            // means the final size can end up below 10.
            while (labelText.NumLines > 1 && labelText.FontSize > 10)
            {
                labelText.FontSize -= 6;
            }

            var provider = Root.GetGlobalComponent<BattlePassDataProvider>();
            if (provider.IsEventActive)
            {
                var displayReward = FlashTools.ShowReward(provider.FreeFeaturedReward.Reward.Id, render);

                if (provider.FreeFeaturedReward.Amount > 1)
                {
                    textAmount.HtmlText = Root.Instance.Localization.FormatString("common.MultiplyAmount", provider.FreeFeaturedReward.Amount);
                }
                else
                {
                    // Cleared for a single item so no multiplier text shows.
                    textAmount.HtmlText = string.Empty;
                }

                // Shows one less than the tier count. For example, 30 tiers gives "29".
                tier.Label = Root.Instance.Localization.FormatNumber(provider.GetBattlePassTierCount() - 1);
            }
        }
    }
}
