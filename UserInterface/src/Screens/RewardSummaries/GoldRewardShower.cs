/*
 * Shows a single gold reward. It hides the bundle slots and fills the gold amount and icon from
 * Rewards[0], which RewardShowerCreator picks this shower for only when that reward is gold.
 */
namespace UserInterface.Screens.RewardSummaries
{
    public class GoldRewardShower : RewardShower
    {
        public override void ShowReward()
        {
            Screen.bundleItems.Visible = false;
            Screen.textGoldAmount.HtmlText = Root.Instance.Localization.FormatNumber(Rewards[0].Amount);
            FlashTools.ShowReward(Rewards[0].Reward, Screen.iconGold, 2, true);
        }
    }
}
