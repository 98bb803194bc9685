using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Game.Online;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.Rewarding;
using Newtonsoft.Json.Linq;
using Tests.Store;
using Xunit;

namespace Tests.Events
{
	public class EventsTests
	{
		// The events the server stand-in pushes after login, from its data folder.
		static JArray ServerEvents() => JArray.Parse(File.ReadAllText(Path.Combine(TestApp.DataPath, "Server", "sem_events.json")));

		static SEMComponent Receive(JArray events)
		{
			var sem = Scene.Start().GetGlobalComponent<SEMComponent>();
			sem.ReceiveEvents(Scene.Json(ENetworkMessageType.SEM_EVENTS, events.ToString()));
			sem.CanParticipate = true;
			sem.ApplyAndCleanupEvents();
			return sem;
		}

		[Fact]
		public void PushedEventsBecomeRunningEventsWithTheirMilestonesAndBoard()
		{
			var sem = Receive(ServerEvents());

			var progress = sem.RunningEvents.OfType<ProgressEvent>().Single();
			Assert.Equal(new[] { 1, 3, 5 }, progress.Rewarding.Milestone.Select(m => m.RequiredTokens));
			Assert.Equal(5, progress.Scoring.MaxScore);
			Assert.Equal("Gold", progress.Rewarding.Milestone[0].Reward.Single().Reward.Id);
			Assert.Equal("TenLevelChallenge", sem.RunningEvents.OfType<TenLevelChallengeEvent>().Single().LevelsFile);
			var board = (LeaderboardRewarding)sem.RunningEvents.OfType<TriggerPowerUpLeaderboardEvent>().Single().GetRewarding();
			Assert.Equal("powerup_leaderboard", board.LeaderboardName);
		}

		[Fact]
		public async Task ExpiredEventEndsWithoutRewardsWhenOffline()
		{
			var events = ServerEvents();
			var expired = (JObject)events[0];
			expired["id"] = "progress_expired";
			expired["end_date"] = DateTimeOffset.UtcNow.AddMinutes(-1).ToString("o");
			var sem = Receive(new JArray(expired));
			var socialEvent = sem.ValidEvents.Single(e => e.Id == "progress_expired");
			Assert.DoesNotContain(socialEvent, sem.RunningEvents);

			Assert.Null(await sem.ExpireSocialEvent(socialEvent));
			Assert.False(socialEvent.IsValid);
		}
	}
}
