/*
 * Builds the screen that follows a character or avatar reward screen. When the data holds a
 * character or avatar, it copies the entry id, image data and title id into new Data whose rewards
 * leave out that one item, then passes it to RewardScreenFactory, which repeats the process.
 * Otherwise it passes null, the factory returns null and the chain ends.
 */
using System.Linq;
using Game.Rewards;

namespace UserInterface.Screens.RewardSummaries
{

    public class NextRewardScreenCreator : Creator<RewardScreen>
    {
        public RewardScreen CurrentRewardScreen { get; set; }

        NextRewardScreenCreator(Data data, RewardScreen currentRewardScreen) : base(data)
        {
            CurrentRewardScreen = currentRewardScreen;
        }

        public static RewardScreen CreateFromData(Data data, RewardScreen currentRewardScreen)
        {
            return new NextRewardScreenCreator(data, currentRewardScreen).Create();
        }

        public override RewardScreen Create()
        {
            Data nextRewardScreenData = CreateNexRewardScreenData();
            return RewardScreenFactory.CreateFromData(nextRewardScreenData);
        }

        private Data CreateNexRewardScreenData()
        {
            if(data.CharacterItem != null || data.AvatarItem != null)
            {
                return CreateNextRewardScreenDataForSpecialScreen();
            }

            return null;
        }

        private Data CreateNextRewardScreenDataForSpecialScreen()
        {
            Data nextRewardScreenData = new Data();
            nextRewardScreenData.EntryId = data.EntryId;
            nextRewardScreenData.ImageData = data.ImageData;
            nextRewardScreenData.TitleId = data.TitleId;
            // The character is removed before the avatar, matching the order in which
            // RewardScreenCreator picks them. LocalizedTitle and AddToStageAudioActionLabel are
            // not carried over.
            nextRewardScreenData.Rewards = data.Rewards.Except(new[] { data.CharacterItem ?? data.AvatarItem }).ToList();
            return nextRewardScreenData;
        }
    }
}
