/*
 * Carries the input for a reward screen: entry id, image data, rewards, title and audio label,
 * plus computed lookups. StoreItem, GoldItem, CharacterItem and AvatarItem are recomputed on every
 * read. Each one searches either the IAP manager's visible items or Rewards and returns the first
 * match or null.
 */
using System.Collections.Generic;
using System.Linq;
using Game.DailyLogin;
using Game.DataTables;
using Game.Rewards;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace UserInterface.Screens.RewardSummaries
{
    public class Data
    {
        public string EntryId { get; set; }

        public RewardImageData ImageData { get; set; }

        public IReadOnlyList<QuantifiedReward> Rewards { get; set; }

        public string TitleId { get; set; }

        public string LocalizedTitle { get; set; }

        public string AddToStageAudioActionLabel { get; set; }

        public static bool IsValid(Data data)
        {
            // Data is valid only when it has at least one reward. RewardScreenFactory returns no
            // screen for invalid data.
            return data != null && data.Rewards != null && data.Rewards.Any();
        }

        /******************
         * Generate Data
         ******************/
        public string TitleHtmlText => FlashTools.ToUppercase(string.IsNullOrEmpty(LocalizedTitle) ? FormatString(TitleId) : LocalizedTitle);

        public IapStoreItem StoreItem
        {
            // The search runs each time this property is read, so repeated reads repeat the
            // lookup.
            get { return GameApplication.Instance.GetSystem<IAPManager>().AllVisibleIapItems.FirstOrDefault(i => i.EntryId == EntryId); }
        }

        public QuantifiedReward GoldItem
        {
            get { return Rewards.FirstOrDefault(quantifiedReward => quantifiedReward.Reward.Id == CurrencyType.Gold.ToString()); }
        }

        public QuantifiedReward CharacterItem
        {
            get { return Rewards.FirstOrDefault(quantifiedReward => quantifiedReward.Reward is CharacterData); }
        }

        public QuantifiedReward AvatarItem
        {
            get { return Rewards.FirstOrDefault(quantifiedReward => quantifiedReward.Reward is AvatarData); }
        }

        private string FormatString(string s)
        {
            // A null TitleId is passed on as an empty string.
            return Root.Instance.Localization.FormatString(s ?? string.Empty);
        }
    }
}
