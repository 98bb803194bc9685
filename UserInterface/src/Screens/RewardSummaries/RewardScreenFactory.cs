/*
 * Builds reward screens: it returns null for invalid data and builds the first screen with
 * RewardScreenCreator. It then attaches the chain built by NextRewardScreenCreator and sets the
 * add-to-stage audio label.
 */
namespace UserInterface.Screens.RewardSummaries
{
    public class RewardScreenFactory : Creator<RewardScreen>
    {
        RewardScreenFactory(Data data) : base(data)
        {
        }

        public static RewardScreen CreateFromData(Data data)
        {
            return new RewardScreenFactory(data).Create();
        }

        public override RewardScreen Create()
        {
            if(!Data.IsValid(data))
            {
                return null;
            }

            RewardScreen rewardScreen = RewardScreenCreator.CreateFromData(data);
            // The current screen is built first, and the next screen is linked to it afterwards.
            RewardScreen nextRewardScreen = NextRewardScreenCreator.CreateFromData(data, rewardScreen);

            rewardScreen.NextRewardScreen = nextRewardScreen;
            rewardScreen.AddToStageAudioActionLabel = data.AddToStageAudioActionLabel;

            return rewardScreen;
        }
    }
}
