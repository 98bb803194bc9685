/*
 * Drives social events, daily login, the side-progress battle pass, the ten-level challenge and
 * leaderboards through a started scene. The server messages are built with Scene.Json or read from
 * sem_events.json in the data folder. Most tests go through Receive and then act on the running
 * events' scoring, rewarding or screens, found by type. UI tests push screens onto
 * Root.Instance.MenuStack, tap buttons and tick until the stack changes. One test starts a real
 * GameServer from the aliased server assembly and connects the online component to it.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Game.Components;
using Game.DailyLogin;
using Game.DataTables;
using Game.Leaderboard;
using Game.Levels;
using Game.Online;
using Game.Scripts.TenLevelChallengePianoFeature;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Ixtarex.CaptainPlanet;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.Rewarding;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;
using Tests.Store;
using Xunit;
using Root = UserInterface.Root;
using GameServer = server::Server.GameServer;

namespace Tests.Events
{
	public class EventsTests
	{
		// The events the server stand-in pushes after login, from its data folder.
		static JArray ServerEvents() => JArray.Parse(File.ReadAllText(Path.Combine(TestApp.DataPath, "Server", "sem_events.json")));

		// As in the game, the main-menu scene (the ten-level challenge's parts) is there before events are joined.
		static SEMComponent Receive(JArray events)
		{
			// Order matters. First the events are received, then participation is allowed, and
			// only then does ApplyAndCleanupEvents turn the received events into running events.
			var sem = Scene.Start().GetGlobalComponent<SEMComponent>();
			TestApp.Tick(2);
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
			// The milestones need 1, 3 and 5 tokens, and MaxScore equals the last of them, 5.
			Assert.Equal(new[] { 1, 3, 5 }, progress.Rewarding.Milestone.Select(m => m.RequiredTokens));
			Assert.Equal(5, progress.Scoring.MaxScore);
			Assert.Equal("Gold", progress.Rewarding.Milestone[0].Reward.Single().Reward.Id);
			Assert.Equal("TenLevelChallenge", sem.RunningEvents.OfType<TenLevelChallengeEvent>().Single().LevelsFile);
			// GetRewarding is cast to LeaderboardRewarding, so the test throws if the event's
			// rewarding is of another kind.
			var board = (LeaderboardRewarding)sem.RunningEvents.OfType<TriggerPowerUpLeaderboardEvent>().Single().GetRewarding();
			Assert.Equal("powerup_leaderboard", board.LeaderboardName);
		}

		[Fact]
		public void WinStreakAndCollectionEventsOpenFromTheMainMenuAndClose()
		{
			Scene.Start().GetGlobalComponent<LevelDataTable>().RefreshLevelData();
			var sem = Receive(ServerEvents());
			var screens = new UserInterface.Components.UIMenu[] {
				new UserInterface.Screens.WinStreakEventInfo(sem.RunningEvents.OfType<WinStreakEvent>().Single()),
				new UserInterface.Screens.MilestoneEventMap(sem.RunningEvents.OfType<CollectionSagaMapEvent>().Single()) };
			// Each screen is pushed, its btnClose is tapped, and frames are ticked until it leaves
			// the stack. The failure message names the screen that stayed.
			foreach (var screen in screens)
			{
				Root.Instance.MenuStack.Push(screen);
				TestApp.Tap(screen, "btnClose");
				Assert.True(TestApp.TickUntil(() => !Root.Instance.MenuStack.Contains(screen), 5), screen.GetType().Name + " did not close");
			}
		}

		[Fact]
		public void ReachedMilestonesAreClaimedOnce()
		{
			var sem = Receive(ServerEvents());
			var economy = Scene.Start().GetGlobalComponent<Economy>();
			var progress = sem.RunningEvents.OfType<ProgressEvent>().Single();
			// Three levels won, the server's answer to the level finish confirms the score.
			progress.Scoring.AddScore(3, true, false);
			// Once the score of 3 is confirmed, it reaches the milestones at 1 and 3 but not the
			// one at 5. That gives the 20 and 50 gold and the two claims checked below.
			progress.Scoring.ConfirmScore(true);
			var gold = economy.GetBalance(CurrencyType.Gold);

			progress.Rewarding.ClaimAllUnclaimedRewards();
			Assert.Equal(gold + 20 + 50, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal(2, progress.Rewarding.ClaimsCount);

			// Already claimed: nothing more until the next milestone is reached.
			progress.Rewarding.ClaimAllUnclaimedRewards();
			// Both reached milestones are already claimed, so the second call leaves the balance
			// unchanged.
			Assert.Equal(gold + 20 + 50, economy.GetBalance(CurrencyType.Gold));
		}

		[Fact]
		public void DailyRewardIsGivenOnceADay()
		{
			var world = Scene.Start();
			var economy = world.GetGlobalComponent<Economy>();
			var dailyLogin = world.GetGlobalComponent<DailyLoginComponent>();
			var gold = economy.GetBalance(CurrencyType.Gold);

			// Handling this ack credits its 30 Gold at once, before ClaimReward is called.
			dailyLogin.HandleDailyRewardMessage(Scene.Json(ENetworkMessageType.CHECK_DAILY_REWARD_ACK, "{\"week\": 0, \"day\": 1, \"week_type\": 0, \"gifts\": {\"Gold\": 30}}"));
			Assert.Equal(gold + 30, economy.GetBalance(CurrencyType.Gold));
			// The week holds seven rewards, and the gift of day 1 is found at index 1.
			Assert.Equal(7, dailyLogin.RewardData.CurrentWeekRewards.Count);
			Assert.Equal(("Gold", 30), (dailyLogin.RewardData.CurrentWeekRewards[1].ImageName, dailyLogin.RewardData.CurrentWeekRewards[1].Amount));
			dailyLogin.ClaimReward();

			// Already claimed today: the server's reply has no gifts.
			dailyLogin.HandleDailyRewardMessage(Scene.Json(ENetworkMessageType.CHECK_DAILY_REWARD_ACK, "{}"));
			// An empty reply clears RewardData and adds no gold.
			Assert.Null(dailyLogin.RewardData);
			Assert.Equal(gold + 30, economy.GetBalance(CurrencyType.Gold));
		}

		[Fact]
		public void TimeLimitedEventStartsWithItsLevelLineAndBattlePass()
		{
			var world = Scene.Start();
			var levels = world.GetGlobalComponent<LevelManager>();
			var economy = world.GetGlobalComponent<Economy>();
			var sideProgress = world.GetGlobalComponent<SideProgressManager>();
			world.GetGlobalComponent<LevelDataTable>().RefreshLevelData();
			TestApp.Tick(2);

			Assert.Equal("Spring", sideProgress.ActiveEvent?.Name);
			Assert.Equal(new[] { "Levels/Spring_001", "Levels/Spring_002", "Levels/Spring_003" }, levels.LevelLines[LevelType.SideProgressEvent].Levels.Select(l => l.Id));

			// Unlocking up to tier 1 makes that tier's free reward Unlocked, while its extra
			// reward stays Locked.
			sideProgress.BattlePass.UnlockTiersUntil(1);
			var tier = sideProgress.BattlePass.Tiers.ElementAt(1);
			Assert.Equal(RewardState.Unlocked, tier.FreeReward.State);
			Assert.Equal(RewardState.Locked, tier.ExtraReward.State);
			var gold = economy.GetBalance(CurrencyType.Gold);
			tier.FreeReward.Claim();
			Assert.Equal(RewardState.Claimed, tier.FreeReward.State);
			// Claiming moves the free reward to Claimed and adds its 20 gold.
			Assert.Equal(gold + 20, economy.GetBalance(CurrencyType.Gold));

			// After buying the pass's item through IAPManager and ticking two frames, the pass is
			// still not marked purchased.
			TestApp.Start().GetSystem<IAPManager>().BuyIapItem("battle_pass_spring", 0);
			TestApp.Tick(2);
			Assert.False(sideProgress.BattlePass.IsPurchased);
		}

		[Fact]
		public void TheBattlePassScreenOffersTheClaimOfTheFirstUnlockedRewardAndGivesItOnce()
		{
			var world = Scene.Start();
			var economy = world.GetGlobalComponent<Economy>();
			var pass = Receive(ServerEvents()).RunningEvents.OfType<BattlePassProgressEvent>().Single();
			// Two levels won: the first tier (one token) is unlocked.
			pass.Scoring.AddScore(2, true, false);
			// With the score of 2 confirmed, the first tier's free reward can be claimed, so the
			// screen offers it.
			pass.Scoring.ConfirmScore(true);
			var screen = new UserInterface.Screens.BattlePass();
			Root.Instance.MenuStack.Push(screen);
			TestApp.Tick(2);

			// Exactly one reward on the screen shows its claim button. It must be the FreeReward
			// of order 0.
			var offered = Assert.Single(screen.EnumerateAllChildren<UserInterface.MovieClips.BattlePassReward>(), r => r.btnClaim.Visible);
			Assert.Equal((typeof(FreeReward), 0), (offered.battlePassReward.GetType(), offered.battlePassReward.Order));
			var gold = economy.GetBalance(CurrencyType.Gold);
			// The claim goes through the button's touch handler, as a player's tap would.
			offered.btnClaim.DispatchTouchTap(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.TAP, true, false));
			var given = economy.GetBalance(CurrencyType.Gold) - gold;
			Assert.True(given > 0);
			Assert.Equal(1, pass.Rewarding.FreeClaimsCount);

			// Claimed: a second claim gives nothing.
			offered.battlePassReward.Claim();
			// Calling Claim again on the same reward adds nothing.
			Assert.Equal(gold + given, economy.GetBalance(CurrencyType.Gold));
			// Any screens opened above the battle pass are popped first, and then the screen
			// itself is removed, leaving the stack as the test found it.
			while (Root.Instance.MenuStack.Top != screen)
				Root.Instance.MenuStack.Pop();
			Root.Instance.MenuStack.Remove(screen);
		}

		[Fact]
		public void TenLevelChallengeLoadsItsLineAndReturnsToTheMapWithoutLives()
		{
			var world = Scene.Start();
			var levels = world.GetGlobalComponent<LevelManager>();
			var lives = world.GetGlobalComponent<LifeManager>();
			Receive(ServerEvents());

			var line = levels.LevelLines[LevelType.LevelChallenge];
			Assert.Equal(10, line.Levels.Count);
			Assert.Equal("Levels/Challenge_001", line.Levels[0].Id);
			// Joining the challenge gave its number of tries.
			Assert.Equal(3, lives.NumberOfLives(CurrencyType.LevelChallengeLife));

			// Scene.Await runs the returned load tasks to completion. While tries are left, both a
			// load and a reload stay in the challenge.
			Scene.Await(levels.LoadNextLevel(LevelType.LevelChallenge));
			Assert.Equal(LevelType.LevelChallenge, levels.CurrentLevel.Type);
			Scene.Await(levels.ReloadLevel());
			Assert.Equal(LevelType.LevelChallenge, levels.CurrentLevel.Type);

			// The last try is not played again: back to the map.
			lives.LoseLife(CurrencyType.LevelChallengeLife, 2);
			// Losing 2 of the 3 tries leaves one, and the reload then ends in the main menu
			// instead of a level.
			Scene.Await(levels.ReloadLevel());
			Assert.True(levels.IsInMainMenu);
		}

		// The challenge screen's absent 3D art as its templates would give it: the piano and the progress bar (the score's
		// animator, the anchors of the three milestones' labels).
		public class Piano : Ixtarex.Engine.Component, ITenLevelChallengePianoController
		{
			public int Score { get; private set; }
			public void Init(int score) => Score = score;
			/// <summary>
			/// Jumps straight to the new score and reports success at once, so the screen's scoring
			/// completes without animation.
			/// </summary>
			public Task<bool> StartScoringTo(int nextScore) { Score = nextScore; return Task.FromResult(true); }
			/// <summary>
			/// Key whitening and completion marks have nothing to draw here, so these methods do
			/// nothing.
			/// </summary>
			public void WhitenKeys(int keyCount) { }
			public void ResetKeyWhitening() { }
			public void SetCompleted() { }
			public void SetIncompleted() { }
		}

		static readonly Dictionary<string, string> ChallengeArt = new Dictionary<string, string>
		{
			["Templates/TenLevelChallenge/TenLevelChallenge_background.tx"] = @"{""@type"": ""Ixtarex.Engine.GameObject"", ""/Piano"": {""@type"": ""Tests.Events.EventsTests+Piano""}}",
			["Templates/TenLevelChallenge/TenLevelChallenge_reward.tx"] = @"{""@type"": ""Ixtarex.Engine.GameObject"",
				""/Score"": {""@type"": ""Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.ProgressBar.ScoreController"", ""AnimatorComponent"": {""@type"": ""Ixtarex.Engine.EmbeddedAnimatorComponent""}},
				""/Milestones"": {""@type"": ""Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.ProgressBar.MilestoneController"",
					""LabelAnchors"": [{""@type"": ""Ixtarex.Engine.GameObject""}, {""@type"": ""Ixtarex.Engine.GameObject""}, {""@type"": ""Ixtarex.Engine.GameObject""}]},
				""/LevelChallenge_reward_box_1"": {""@type"": ""Ixtarex.Engine.GameObject"", ""/mesh_box1"": {""@type"": ""Ixtarex.Engine.GameObject""}},
				""/LevelChallenge_reward_box_2"": {""@type"": ""Ixtarex.Engine.GameObject"", ""/mesh_box2"": {""@type"": ""Ixtarex.Engine.GameObject""}},
				""/LevelChallenge_reward_box_3"": {""@type"": ""Ixtarex.Engine.GameObject"", ""/mesh_box3"": {""@type"": ""Ixtarex.Engine.GameObject""}}}"
		};

		[Fact]
		public void TheChallengeScreenStaysAsItsRedirectionsTargetClaimsTheReachedMilestoneAndItsHomeButtonClosesIt()
		{
			Scene.Start();
			var challenge = Receive(ServerEvents()).RunningEvents.OfType<TenLevelChallengeEvent>().Single();
			// Three levels won: the first milestone is reached.
			challenge.Scoring.AddScore(3, true, false);
			challenge.Scoring.ConfirmScore(true);
			var openFile = TemplateManager.Default.OpenFile;
			// OpenFile is replaced so that these paths are served from memory and every other path
			// goes to the previous opener. The finally block restores the previous opener even if
			// an assertion fails.
			TemplateManager.Default.OpenFile = path => ChallengeArt.TryGetValue(path, out var art) ? new MemoryStream(Encoding.UTF8.GetBytes(art)) : openFile(path);
			try
			{
				var screen = new UserInterface.Screens.TenLevelChallengeEventMain(challenge);
				Root.Instance.MenuStack.Push(screen);
				// Running the screen's Redirection while that screen is already on the stack must
				// leave the same screen on top.
				Scene.Await(new UserInterface.Redirections.RedirectionTask().Run(new UserInterface.Screens.TenLevelChallengeEventMain.Redirection()));
				Assert.Same(screen, Root.Instance.MenuStack.Top);
				// The screen claims the reached milestone by itself over the following frames,
				// with no claim call from the test.
				Assert.True(TestApp.TickUntil(() => challenge.Rewarding.ClaimsCount == 1));
				while (Root.Instance.MenuStack.Top != screen)
					Root.Instance.MenuStack.Pop();
				// Tapping btnHome must close the screen, so it is no longer on top.
				screen.btnHome.DispatchTouchTap(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.TAP, true, false));
				Assert.NotSame(screen, Root.Instance.MenuStack.Top);
			}
			finally
			{
				TemplateManager.Default.OpenFile = openFile;
			}
		}

		[Fact]
		public async Task LeaderboardShowsTheServersBoard()
		{
			var world = Scene.Start();
			var leaderboard = world.GetGlobalComponent<LeaderboardComponent>();
			// The ack lists two entries with scores 9 and 5. One frame is ticked before the board
			// is queried.
			leaderboard.OnLeaderboardRefreshed(Scene.Json(ENetworkMessageType.GET_TOP_LEADERBOARD_ACK,
				"{\"id\": \"powerup_leaderboard\", \"my_entry\": {\"id\": \"me\", \"rank\": 2, \"score\": 5}, \"data\": [{\"id\": \"p1\", \"rank\": 1, \"score\": 9}, {\"id\": \"me\", \"rank\": 2, \"score\": 5}]}"));
			TestApp.Tick(1);

			// The board is asked for by the event's id with "desc", and the expected order is 9
			// then 5.
			var board = await leaderboard.GetLeaderboardData("powerup_leaderboard", "desc");
			Assert.Equal(new[] { 9, 5 }, board.Leaderboard.Select(u => u.Score));
		}

		[Fact]
		public async Task LeaderboardScreenListsTheBoardOfThePushedEvent()
		{
			var world = Scene.Start();
			TestApp.Tick(2);
			var sem = Receive(ServerEvents());
			var leaderboardEvent = sem.ValidEvents.OfType<TriggerPowerUpLeaderboardEvent>().Single();
			// Its icon and background come from Gaia's asset download (the stand-in serves Data/Server/iris).
			Scene.Await(leaderboardEvent.DownloadIrisAssets());
			// All of the event's assets must be present before the screen is built.
			Assert.True(leaderboardEvent.HasAllIrisAsset());
			var leaderboard = world.GetGlobalComponent<LeaderboardComponent>();
			leaderboard.OnLeaderboardRefreshed(Scene.Json(ENetworkMessageType.GET_TOP_LEADERBOARD_ACK,
				"{\"id\": \"powerup_leaderboard\", \"my_entry\": {\"id\": \"me\", \"rank\": 2, \"score\": 5}, \"data\": [{\"id\": \"p1\", \"rank\": 1, \"score\": 9}, {\"id\": \"me\", \"rank\": 2, \"score\": 5}]}"));
			TestApp.Tick(1);
			var board = await leaderboard.GetLeaderboardData("powerup_leaderboard", "desc");

			var screen = new UserInterface.Screens.Leaderboard(board, leaderboardEvent);
			Root.Instance.MenuStack.Push(screen);
			TestApp.Tick(2);
			// Each LeaderboardLine shows its score as text, in board order.
			Assert.Equal(new[] { "9", "5" }, screen.scrollingList.EnumerateAllChildren<UserInterface.MovieClips.LeaderboardLine>().Select(line => line.score.Label));
			Root.Instance.MenuStack.Remove(screen);
		}

		[Fact]
		public void LeaderboardEndRewardsAreGivenOnceByTheServer()
		{
			var world = Scene.Start();
			var online = world.GetGlobalComponent<EasyOnlineComponent>();
			var economy = world.GetGlobalComponent<Economy>();
			// The current host and port are kept so the finally block can put them back.
			var given = (online.LocalHost, online.LocalPort);
			// Port 0 is passed and the port actually used is read back from gameServer.Port.
			// Server log output is discarded.
			var gameServer = new GameServer(TestApp.DataPath, 0) { Log = _ => { } };
			gameServer.Start();
			(online.LocalHost, online.LocalPort) = ("127.0.0.1", gameServer.Port);
			try
			{
				online.EasyConnect();
				Assert.True(TestApp.TickUntil(() => online.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE));
				TestApp.Tick(10);
				Receive(ServerEvents());
				// The leaderboard event as the server pushes it again once it has ended.
				SocialEvent Ended(int version)
				{
					// Copies the pushed leaderboard event, sets the given _version and an end date
					// one minute in the past, and receives it alone. The expired event is then
					// fetched from the component.
					var ended = (JObject)ServerEvents().Single(e => e.Value<string>("id") == "powerup_leaderboard");
					ended["_version"] = version;
					ended["end_date"] = DateTimeOffset.UtcNow.AddMinutes(-1).ToString("o");
					return Receive(new JArray(ended)).FirstExpiredSocialEvent<TriggerPowerUpLeaderboardEvent>();
				}
				var sem = world.GetGlobalComponent<SEMComponent>();
				var gold = economy.GetBalance(CurrencyType.Gold);

				var rewarded = Ended(2);
				// The first expiry comes back with a single reward of 300, and that amount is
				// added to the gold balance.
				var expiry = sem.ExpireSocialEvent(rewarded);
				Assert.True(TestApp.TickUntil(() => expiry.IsCompleted));
				Assert.Equal(300, expiry.Result.Single().Amount);
				Assert.Equal(gold + 300, economy.GetBalance(CurrencyType.Gold));

				// Already rewarded: the server answers empty, the event ends without rewards.
				var again = Ended(3);
				// The event is pushed again with _version 3 and expired a second time.
				expiry = sem.ExpireSocialEvent(again);
				Assert.True(TestApp.TickUntil(() => expiry.IsCompleted));
				Assert.Null(expiry.Result);
				Assert.False(again.IsValid);
				Assert.Equal(gold + 300, economy.GetBalance(CurrencyType.Gold));
			}
			finally
			{
				// The server is disposed and frames run until the client is offline. The original
				// host and port are then restored for later tests.
				gameServer.Dispose();
				TestApp.TickUntil(() => online.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.OFFLINE);
				(online.LocalHost, online.LocalPort) = given;
			}
		}

		[Fact]
		public async Task ExpiredEventEndsWithoutRewardsWhenOffline()
		{
			var events = ServerEvents();
			// The first pushed event is reused under a new id with an end date a minute ago, so it
			// arrives already expired.
			var expired = (JObject)events[0];
			expired["id"] = "progress_expired";
			expired["end_date"] = DateTimeOffset.UtcNow.AddMinutes(-1).ToString("o");
			var sem = Receive(new JArray(expired));
			var socialEvent = sem.ValidEvents.Single(e => e.Id == "progress_expired");
			// An expired event is still in ValidEvents but is not among the running events.
			Assert.DoesNotContain(socialEvent, sem.RunningEvents);

			// Without a server connection, the expiry yields null and marks the event invalid.
			Assert.Null(await sem.ExpireSocialEvent(socialEvent));
			Assert.False(socialEvent.IsValid);
		}
	}
}
