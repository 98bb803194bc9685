/*
 * Decides which reward screen represents the Data. Create tries the builders in order and keeps
 * the first non-null result. The order is a character screen, an avatar screen, a purchase summary
 * when EntryId is set, a screen chosen from ImageData, and finally a choice by reward count, which
 * never returns null. RewardScreenFactory calls it only with data that has at least one reward.
 */
using System.Linq;
using Game.DailyLogin;
using Game.DataTables;
using Game.Rewards;

namespace UserInterface.Screens.RewardSummaries
{
    using Game.Boosters;
    using Game.Collections;

    public class RewardScreenCreator : Creator<RewardScreen>
    {
        RewardScreenCreator(Data data) : base(data)
        {
        }

        public static RewardScreen CreateFromData(Data data)
        {
            return new RewardScreenCreator(data).Create();
        }

        public override RewardScreen Create()
        {
            return CreateRewardScreenByCharacter()
                   ?? CreateRewardScreenByAvatar()
                   ?? CreatePurchaseSummaryByEntryId()
                   ?? CreateRewardScreenByImageData()
                   ?? CreateRewardScreenByRewardCount();
        }

        private RewardScreen CreateRewardScreenByAvatar()
        {
            if(data.AvatarItem == null)
            {
                return null;
            }

            // SingleOrDefault yields null when no avatar has the id, which lets the chain
            // continue. It throws if more than one avatar has the id.
            var avatar = Root.GetGlobalComponent<AvatarDataTable>().AvatarDatas.Where(x => x.Id == data.AvatarItem.Reward.Id).SingleOrDefault();
            if(avatar == null)
            {
                return null;
            }

            return new GetAvatar(avatar, data.TitleId);
        }

        private RewardScreen CreateRewardScreenByCharacter()
        {
            if(data.CharacterItem == null)
            {
                return null;
            }

            // Only enabled characters are searched, so a character that is not enabled falls
            // through to the next builder.
            var character = Root.GetGlobalComponent<CharacterDataTable>().EnabledCharacters.Where(x => x.Id == data.CharacterItem.Reward.Id).SingleOrDefault();
            if(character == null)
            {
                return null;
            }

            var characterGoldCompensation = new CharacterGoldCompensating
            {
                CharacterData = character
            };
            // When IsEntitledForCharacterGoldCompensation is true, a GetReward screen replaces
            // GetCharacter. It shows the compensation title, description and reward.
            if(characterGoldCompensation.IsEntitledForCharacterGoldCompensation())
            {
                return CreateCharacterGoldCompensationScreen(characterGoldCompensation.CreateCharacterGoldCompensationReward());
            }

            return new GetCharacter(character, data.TitleId, data.CharacterItem.TransactionReward);
        }

        private RewardScreen CreatePurchaseSummaryByEntryId() => string.IsNullOrEmpty(data.EntryId) ? null : CreatePurchaseSummary();

        /// <summary>
        /// A bundle image leads to a purchase summary. Any other image is parsed into a single
        /// reward with the image's amount.
        /// </summary>
        private RewardScreen CreateRewardScreenByImageData() => data.ImageData == null ? null : data.ImageData.IsBundle ? CreatePurchaseSummary() : CreateGetRewardScreenByImage();

        /// <summary>
        /// For example, one reward gives a GetReward screen and three rewards give a purchase
        /// summary.
        /// </summary>
        private RewardScreen CreateRewardScreenByRewardCount() => data.Rewards.Count == 1 ? CreateGetRewardScreen(data.Rewards.First()) : CreatePurchaseSummary();

        private RewardScreen CreateGetRewardScreenByImage()
        {
            var currentReward = Root.GetGlobalComponent<RewardFacade>().Parse(data.ImageData.ImageName);
            var quantifiedReward = new QuantifiedReward(currentReward, data.ImageData.Amount, false);
            return CreateGetRewardScreen(quantifiedReward);
        }

        private RewardScreen CreateGetRewardScreen(QuantifiedReward reward) => new GetReward(reward, data.TitleId, "");

        private RewardScreen CreateCharacterGoldCompensationScreen(QuantifiedReward reward) => new GetReward(reward, "UI.CharacterCompensationTitle", "UI.CharacterCompensationDesc");

        /// <summary>
        /// The initializer, asset loader and reward shower all share this same Data.
        /// </summary>
        private RewardScreen CreatePurchaseSummary()
            => new PurchaseSummary()
            {
                Initializer = new PurchaseSummaryInitializer(data),
                AssetLoader = new AssetLoaderCreator(data).Create(),
                RewardShower = new RewardShowerCreator(data).Create()
            };
    }
}
