extern alias server;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Components;
using Game.Scripts.Events;
using Game.Online;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Xunit;
using GameServer = server::Server.GameServer;
using static Game.Online.EasyOnlineComponent;

namespace Tests.Online
{
	// The game's own online code (EasyOnlineComponent, MessageDispatcherComponent) against the server stand-in, started here on a free port.
	public class ServerTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
		readonly GameServer gameServer;
		readonly World world;
		readonly EasyOnlineComponent online;
		readonly PlayerSaveStorage storage;
		readonly PlayerSave save;
		SynchronizationContext testContext;
		/// <summary>
		/// The client's credential and port as they were before the test; Dispose restores them.
		/// </summary>
		readonly (string credential, int port) given;
		readonly System.Collections.Generic.List<(IPermanentComponent component, global::Game.SaveData.BaseSaveData data)> kept;

		public ServerTests()
		{
			// Port 0 lets the server pick the port that Port then reports. The Log delegate
			// discards its output.
			gameServer = new GameServer(dataPath, 0) { Log = _ => { } };
			gameServer.Start();
			world = TestApp.Start().World;
			online = world.GetGlobalComponent<EasyOnlineComponent>();
			storage = world.GetGlobalComponent<PlayerSaveStorage>();
			save = world.GetGlobalComponent<PlayerSave>();
			given = (online.OverrideCredential, online.LocalPort);
			// The profile of the one application, given back at the end as the other tests left it.
			kept = world.Root.AllComponents.OfType<IPermanentComponent>().Select(c => (c, c.PermanentData)).ToList();
			online.LocalHost = "127.0.0.1";
			online.LocalPort = gameServer.Port;
			online.OverrideCredential = "anonymous:" + Guid.NewGuid().ToString("N");
		}

		public void Dispose()
		{
			gameServer.Dispose();
			// Ticks until the client has seen the server go away, before its connection settings
			// are replaced.
			TestApp.TickUntil(() => online.ConnectionStatus == EConnectionStatus.OFFLINE);
			(online.OverrideCredential, online.LocalPort) = given;
			foreach (var (component, data) in kept)
				component.PermanentData = data;
			// Raises the loaded event when storage is not loaded, as FreshProfile does after
			// deleting progress, before the restored data is written out.
			if (!storage.IsLoaded)
				storage.OnSaveLoaded.Invoke();
			save.UpdateClientId();
			storage.SerializeAll();
			// testContext is set only once FreshProfile has run; it is the runner's own context.
			if (testContext != null)
				SynchronizationContext.SetSynchronizationContext(testContext);
			Directory.Delete(dataPath, true);
		}

		T Run<T>(Task<T> task)
		{
			// Fails the test if ticking stops before the task completes, so Result never blocks
			// here.
			Assert.True(TestApp.TickUntil(() => task.IsCompleted));
			return task.Result;
		}

		// A profile as on first launch: no save, so the save's version check fails and play waits for the server.
		void FreshProfile()
		{
			// The game's async work continues on the application's context (run by frames), as under the host.
			testContext ??= SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(TestApp.Start().Context);
			storage.DeleteProgress(false);
			storage.OnSaveLoaded.Invoke();
			save.SaveData.ClientId = null;
			Assert.True(save.ShouldStopUserFromPlaying());
		}

		JObject ServerSave()
		{
			// The server works alongside the test, so its profile is read under its Sync lock. The
			// result is null until a save has been stored, which is why callers tick until it is
			// non-null.
			lock (gameServer.Sync)
				return gameServer.LoadProfile(online.Credential, out _).Save;
		}

		void LogIn()
		{
			online.EasyConnect();
			Assert.True(TestApp.TickUntil(() => online.ConnectionStatus == EConnectionStatus.ONLINE));
		}

		[Fact]
		public void AFreshProfileLogsInAndGetsASaveThatPassesTheVersionCheck()
		{
			FreshProfile();
			var statuses = new System.Collections.Generic.List<EConnectionStatus>();
			online.OnConnectionStatusChanged += statuses.Add;

			LogIn();

			// Only the first two changes are checked; later changes may follow.
			Assert.Equal(new[] { EConnectionStatus.CONNECTING, EConnectionStatus.ONLINE }, statuses.GetRange(0, 2));
			Assert.True(TestApp.TickUntil(() => ServerSave() != null));
			Assert.True(save.IsVersionMatch);
			Assert.False(save.ShouldStopUserFromPlaying());
			Assert.Equal(save.SaveData.UUID, ServerSave()["PlayerSave"].Value<string>("uuid"));
			online.OnConnectionStatusChanged -= statuses.Add;
		}

		[Fact]
		public void ASaveChangedOnTheClientIsUploadedAndComesBackOnTheNextLogin()
		{
			FreshProfile();
			LogIn();
			Assert.True(TestApp.TickUntil(() => ServerSave() != null));

			save.SaveData.LevelsStarted = 42;
			// A LEVEL_END with level -1 is sent and its answer awaited. The server's copy is then
			// polled until it holds the changed count.
			Assert.NotNull(Run(TypedNetworkMessage<JToken>.SendRPC(ENetworkMessageType.LEVEL_END, new JObject { ["level"] = -1, ["remainingSteps"] = 0 }, 5000)));
			Assert.True(TestApp.TickUntil(() => ServerSave()["PlayerSave"].Value<int>("levelsStarted") == 42));

			bool offline = false;
			online.OnConnectionStatusChanged += status => offline |= status == EConnectionStatus.OFFLINE;
			online.Disconnect();
			Assert.True(TestApp.TickUntil(() => offline));
			// The local profile is wiped, so the 42 seen after the next login can only come from
			// the server.
			FreshProfile();
			var events = world.GetGlobalComponent<EventManager>();
			// Only the restart request is checked: the UI's restart of the one application would disturb the other tests.
			var handlers = events.OnGameRestart;
			GameRestartEventArgs restart = null;
			events.OnGameRestart = args => restart = args;
			try
			{
				online.EasyConnect();

				Assert.True(TestApp.TickUntil(() => restart != null));
				Assert.Equal(EventManager.GameRestartCause.ProfileReload, restart.RestartCause);
				// The reloaded value is read from storage, which holds what the server sent.
				Assert.Equal(42, storage.GetToken("PlayerSave.levelsStarted").Value<int>());
			}
			finally
			{
				events.OnGameRestart = handlers;
			}
		}

		// The server's data conflict question (Data/Server/account_conflict.json) is answered as the Splash's and the main
		// menu's HandleDataConflictCommand answers it: the side with more levels completed; a tie keeps the local save.
		[Fact]
		public void ADataConflictWithNoMoreLevelsOnTheServerKeepsTheLocalSave()
		{
			FreshProfile();
			LogIn();
			Assert.True(TestApp.TickUntil(() => ServerSave() != null));
			bool offline = false;
			online.OnConnectionStatusChanged += status => offline |= status == EConnectionStatus.OFFLINE;
			online.Disconnect();
			Assert.True(TestApp.TickUntil(() => offline));
			Directory.CreateDirectory(Path.Combine(dataPath, "Server"));
			// The server's answer file claims 0 levels completed, so the server side has no more
			// levels than the local save.
			File.WriteAllText(Path.Combine(dataPath, "Server", "account_conflict.json"), "{ \"levelsCompleted\": 0 }");
			save.SaveData.LevelsStarted = 42;

			online.EasyConnect();
			Assert.True(TestApp.TickUntil(() => online.ConnectionStatus == EConnectionStatus.CONFLICT));
			Assert.Equal(EDataConflictAnswer.LOCAL, online.AnswerDataConflict());

			Assert.True(TestApp.TickUntil(() => online.ConnectionStatus == EConnectionStatus.ONLINE));
			// The local save, with its 42, is then uploaded to the server.
			Assert.True(TestApp.TickUntil(() => ServerSave()["PlayerSave"].Value<int>("levelsStarted") == 42));
			Assert.Equal(42, save.SaveData.LevelsStarted);
		}

		[Fact]
		public void TheLeaderboardCountsTheLevelsWonThatTheServerWasTold()
		{
			FreshProfile();
			LogIn();

			// Level 3 ended with 5 steps remaining counts as one level won.
			var ack = Run(TypedNetworkMessage<JToken>.SendRPC(ENetworkMessageType.LEVEL_END, new JObject { ["level"] = 3, ["remainingSteps"] = 5 }, 5000));
			Assert.Equal(ENetworkMessageType.LEVEL_END_ACK, (ENetworkMessageType)ack.Id);
			var board = (MessageJsonParam)Run(TypedNetworkMessage<JToken>.SendRPC(ENetworkMessageType.GET_TOP_LEADERBOARD, new JObject { ["name"] = "weekly", ["order"] = "desc" }, 5000));

			Assert.Equal("weekly", board.Value.Value<string>("id"));
			// That single win gives a score of 1 and first place on the weekly board.
			Assert.Equal(1, board.Value["my_entry"].Value<int>("score"));
			Assert.Equal(1, board.Value["my_entry"].Value<int>("rank"));
			Assert.Contains(board.Value["data"], entry => entry.Value<string>("id") == online.Credential && entry.Value<int>("score") == 1);
		}

		[Fact]
		public void WithTheServerGoneTheGameGoesOfflineAndItsRequestsGetNoAnswerUntilItReconnects()
		{
			FreshProfile();
			LogIn();

			bool offline = false;
			online.OnConnectionStatusChanged += status => offline |= status == EConnectionStatus.OFFLINE;
			// The port is kept so the restarted server listens where the client connects.
			int port = gameServer.Port;
			gameServer.Dispose();

			Assert.True(TestApp.TickUntil(() => offline));
			// While offline, the RPC still completes, with a null result.
			Assert.Null(Run(TypedNetworkMessage<JToken>.SendRPC(ENetworkMessageType.LEVEL_END, new JObject { ["level"] = 1, ["remainingSteps"] = 0 }, 5000)));
			online.EasyConnect();
			// The reconnect attempt fails: an error text appears and the status stays OFFLINE.
			Assert.True(TestApp.TickUntil(() => online.LastConnectionError != ""));
			Assert.Equal(EConnectionStatus.OFFLINE, online.ConnectionStatus);

			// The new server reuses the same data directory and port, and is disposed at the end
			// of the block.
			using (var back = new GameServer(dataPath, port) { Log = _ => { } })
			{
				back.Start();
				LogIn();
				Assert.NotNull(Run(TypedNetworkMessage<JToken>.SendRPC(ENetworkMessageType.LEVEL_END, new JObject { ["level"] = 1, ["remainingSteps"] = 0 }, 5000)));
			}
		}
	}
}
