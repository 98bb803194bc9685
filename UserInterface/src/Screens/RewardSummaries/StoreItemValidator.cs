/*
 * Checks whether the store item found for the entry id matches the rewards being shown. A bundle
 * needs the same count and, for each bundle item, a reward with the same id and amount. A single
 * item needs exactly one reward whose id equals ItemType and whose amount equals the store amount.
 */
using System.Linq;
using Game.DailyLogin;
using Ixtarex.CaptainPlanet;

namespace UserInterface.Screens.RewardSummaries
{
    using Game.Rewards;

    public static class StoreItemValidator
    {
        public static bool HasValidStoreItem(Data data)
        {
            if(data.StoreItem == null)
            {
                return false;
            }

            if(data.StoreItem.HasBundleItems)
            {
                return HasValidBundleItems(data);
            }

            return HasValidSingleItem(data);
        }

        public static bool HasValidBundleItems(Data data)
        {
            bool isCountEqual = data.StoreItem.BundleItems.Count == data.Rewards.Count;
            // For example, bundle items X×100 and Y×2 pass only when the rewards are X×100 and
            // Y×2, and X×90 fails.
            bool bundleItemsExistAndEqualInReward = data.StoreItem.BundleItems.All(bundleItem => data.Rewards.Any(quantifiedReward => quantifiedReward.Reward.Id == bundleItem.Item && quantifiedReward.Amount == bundleItem.Quantity));

            return isCountEqual && bundleItemsExistAndEqualInReward;
        }

        static bool HasValidSingleItem(Data data)
        {
            return data.Rewards.Count == 1 && data.StoreItem.ItemType == data.Rewards[0].Reward.Id && data.StoreItem.Amount == data.Rewards[0].Amount;
        }
    }
}
