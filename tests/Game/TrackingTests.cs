/*
 * Checks game-side reporting end to end. A UI tracking event reaches tracking.log with a GLOT
 * prefix, a remote config flag sends a missing template to crashlytics.log, and the reset-progress
 * debug member clears the save and asks for a profile reload. The reset test swaps out the restart
 * handlers and restores the profile afterwards.
 */
using System.IO;
using System.Linq;
using Game.Components;
using Game.Online;
using Game.Scripts.Events;
using Game.Tracking;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;
using Tests.Save;
using Xunit;

namespace Tests.Game
{
	public class TrackingTests
	{
		static string TrackingLog => Path.Combine(GlfStream.SavePath, "tracking.log");

		/// <summary>
		/// An absent log counts as empty, so the count taken before the event is 0.
		/// </summary>
		static string[] TrackedLines() => File.Exists(TrackingLog) ? File.ReadAllLines(TrackingLog) : new string[0];

		[Fact]
		public void AGameEventReachesTheTrackingLogThroughGlot()
		{
			var world = TestApp.Start().World;
			world.GetGlobalComponent<EasyOnlineComponent>().InitializeCaptainPlanet();
			int before = TrackedLines().Length;

			world.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.TIME_CHEAT_POP_UP_DISPLAYED);

			// Only lines written after the earlier count are considered, and exactly one is
			// expected.
			var line = TrackedLines().Skip(before).Single();
			Assert.StartsWith("GLOT\t", line);
			Assert.Contains($"\"ui_action\":{(int)GameTrackingComponent.UiAction.TIME_CHEAT_POP_UP_DISPLAYED}", line);
		}

		// The main scene's Firebase component installs the template error reports the remote config asks for.
		[Fact]
		public void WithTheRemoteConfigsErrorHandlerAMissingTemplateReachesTheCrashReports()
		{
			var app = TestApp.Start();
			app.World.GetGlobalComponent<EasyOnlineComponent>().InitializeCaptainPlanet();
			TestApp.Tick(2);
			var captainPlanet = app.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>();
			captainPlanet.StashHestiaConfig(new JObject { ["game"] = new JObject { ["CrashlyticsErrorHandler"] = true } });
			captainPlanet.ApplyStashedHestiaConfig();

			// A fresh GUID in the name makes the not-found message unique to this run, so an older
			// log entry cannot satisfy the assert.
			string name = "Templates/Missing" + System.Guid.NewGuid().ToString("N") + ".tx";
			TemplateManager.Default.Load(name);

			Assert.Contains($"[exception] Template file '{name}' not found.", File.ReadAllText(Path.Combine(TestApp.DataPath, "crashlytics.log")));
		}

		[Fact]
		public void TheResetPlayerProgressDebugMemberDeletesTheSaveAndReloadsTheProfile()
		{
			var (storage, save) = SaveTests.LoadedSave();
			save.SaveData.ConsecutiveWins++;
			var profile = storage.GetSaveSnapshot();
			var events = TestApp.Start().World.GetGlobalComponent<EventManager>();
			GameRestartEventArgs restart = null;
			System.Action<GameRestartEventArgs> onRestart = args => restart = args;
			// Only the request is checked: the UI's restart of the one application would disturb the other tests.
			var handlers = events.OnGameRestart;
			// The test's handler replaces all existing ones, so only the restart cause is
			// recorded. The finally puts the originals back.
			events.OnGameRestart = onRestart;
			try
			{
				// The debug surface runs its members from the frame, as the UI does.
				TestApp.Start().World.Context.Post(_ => PlayerSaveStorage.ResetPlayerProgress(), null);
				TestApp.Tick(2);

				Assert.False(File.Exists(Path.Combine(GlfStream.SavePath, storage.FileName)));
				Assert.Null(storage.GetToken("PlayerSave"));
				Assert.Equal(0, save.SaveData.ConsecutiveWins);
				Assert.Equal(EventManager.GameRestartCause.ProfileReload, restart?.RestartCause);
			}
			finally
			{
				events.OnGameRestart = handlers;
				SaveTests.RestoreProfile(storage, profile);
			}
		}
	}
}
