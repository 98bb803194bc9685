/*
 * Walks the player through the end of an expired power-up leaderboard event: first an ended-status
 * screen, then the final leaderboard with its reward animation. The components are fetched once in
 * the constructor. Each step is awaited in order: the status screen must leave the stage before
 * leaderboard data is requested, and the command finishes only when the leaderboard screen signals
 * that its reward animation ended.
 */
using System.Threading.Tasks;
using Game.Leaderboard;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class LeaderboardEndedCommand : AsyncCommand
    {
        private SEMComponent sem;
        private LeaderboardComponent leaderboard;

        public LeaderboardEndedCommand()
        {
            sem = Root.GetGlobalComponent<SEMComponent>();
            leaderboard = Root.GetGlobalComponent<LeaderboardComponent>();
        }

        public override async Task ExecuteAsync()
        {
            // Only the first expired event is handled per run; with none, nothing is shown.
            TriggerPowerUpLeaderboardEvent leaderboardEvent = sem.FirstExpiredSocialEvent<TriggerPowerUpLeaderboardEvent>();

            if(leaderboardEvent != null)
            {
                var eventEnded = new EventStatus(leaderboardEvent, EventStatus.EventStatusStates.Ended);
                await FlashTools.PushScreenWithBlurAsync(eventEnded);

                await eventEnded.WhenRemovedFromStage();

                LeaderboardRewarding rewarding = leaderboardEvent.GetRewarding() as LeaderboardRewarding;

                LeaderboardData leaderboardData = await leaderboard.GetLeaderboardData(rewarding.LeaderboardName, rewarding.LeaderboardOrder);

                // With no data or an empty board, the leaderboard screen is skipped and only the
                // ended screen has been shown.
                if(leaderboardData == null || leaderboardData.Leaderboard.Count == 0)
                {
                    return;
                }

                var screen = new Leaderboard(leaderboardData, leaderboardEvent, null, true);

                // The push is not awaited; completion is tied to RewardAnimEnded instead.
                FlashTools.PushScreenWithBlurAsync(screen).FireAndForget();
                await screen.RewardAnimEnded;
            }
        }
    }
}
