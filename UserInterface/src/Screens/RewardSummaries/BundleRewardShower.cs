/*
 * Fills the purchase summary with a gold line and up to six bundle slots. Init caches the gold
 * reward and counts the non-gold rewards, capped at NumberOfIcons. ShowReward then sets the gold
 * text and icon, or hides them when there is no gold. It picks the bundleItems frame for that
 * count, fills that many slots in order and hides the remaining ones.
 */
using System.Linq;
using Game.Rewards;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace UserInterface.Screens.RewardSummaries
{
    public class BundleRewardShower : RewardShower
    {
        readonly int NumberOfIcons = 6;

        QuantifiedReward goldItem;

        int bundleItemsCount;

        public override void Init(PurchaseSummary screen, Data data)
        {
            base.Init(screen, data);

            goldItem = data.GoldItem;

            // For example, gold plus eight other rewards gives Min(6, 8) = 6, and gold plus three
            // others gives 3.
            bundleItemsCount = GameMath.Min(NumberOfIcons, Rewards.Count(reward => reward != goldItem));
        }

        public override void ShowReward()
        {
            SetupGoldItem();
            SetupBundleItems();
            FillIcons();
        }

        private void SetupGoldItem()
        {
            if(goldItem != null)
            {
                Screen.textGoldAmount.HtmlText = Root.Instance.Localization.FormatNumber(goldItem.Amount);
                FlashTools.ShowReward(goldItem.Reward, Screen.iconGold, 2, true);
            }
            else
            {
                Screen.textGoldAmount.Visible = false;
                Screen.iconGold.Visible = false;
            }
        }

        private void SetupBundleItems()
        {
            // The frame index is the count minus one, so three items stop on frame 2.
            Screen.bundleItems.GotoAndStop(bundleItemsCount - 1);
        }

        private void FillIcons()
        {
            FillBundleItemIcons();
            FillRestOfIcons();
        }

        private void FillBundleItemIcons()
            => Rewards.Except(new[] { goldItem })
                .Select((reward, index) => new { reward, index })
                .Take(bundleItemsCount)
                .ForEach(indexedReward => new BundleItemIconInitializer().Init(Screen.bundleItems, indexedReward.index, indexedReward.reward));

        private void FillRestOfIcons()
            => Enumerable.Range(bundleItemsCount, NumberOfIcons - bundleItemsCount)
                .ForEach(index => new BundleItemIconInitializer().Init(Screen.bundleItems, index));
    }
}
