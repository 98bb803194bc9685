extern alias server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.Components.CampaignMap;
using Game.Scripts;
using Game.Online;
using Game.Components.Notifications;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface;
using UserInterface.Screens;
using Xunit;
using GameServer = server::Server.GameServer;

namespace Tests.Launch
{
	// The launch on a fresh profile as the README start types it, against the server stand-in started here on a free port.
	public class LaunchFixture : IDisposable
	{
		public readonly System.Collections.Concurrent.ConcurrentQueue<string> Received = new System.Collections.Concurrent.ConcurrentQueue<string>();
		public readonly GameServer Server;

		public LaunchFixture()
		{
			Server = new GameServer(TestApp.DataPath, 0) { Log = Received.Enqueue };
			Server.Start();
			var online = TestApp.Start().World.GetGlobalComponent<EasyOnlineComponent>();
			online.LocalPort = Server.Port;
			online.EveUrl = "http://127.0.0.1:" + Server.Port;
		}

		public void Dispose() => Server.Dispose();
	}

	public class LaunchTests : IClassFixture<LaunchFixture>
	{
		readonly LaunchFixture server;
		public LaunchTests(LaunchFixture server) => this.server = server;

		static bool Shown(DisplayObject o)
		{
			for (; o != null; o = o.Parent)
				if (!o.Visible || o.IsDisposed)
					return false;
			return true;
		}

		static Stage Stage => Root.Instance?.Stage;

		static string Menus() => string.Join(", ", Stage.EnumerateAllChildren<Menu>().Where(Shown).Reverse().Select(m => m.GetType().Name));

		static bool TickUntil(Func<bool> done, double seconds = 20)
		{
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					return false;
				try
				{
					TestApp.Tick();
				}
				catch (Exception e)
				{
					// A frame's posted exception ends that frame only, as under the host (which logs it).
					Console.WriteLine(e);
				}
				Thread.Sleep(5);
			}
			return true;
		}

		// Waits for the shown object of that name, top menu first, and taps it as the host's `tap` does.
		static void Tap(string name)
		{
			DisplayObject target = null;
			Assert.True(TickUntil(() => (target = Stage?.EnumerateAllChildren<Menu>().Where(Shown).Reverse()
				.SelectMany(m => m.EnumerateAllChildren<DisplayObject>().Reverse()).FirstOrDefault(o => o.Name == name && Shown(o))) != null), "no " + name + " in " + Menus());
			var interactive = target as InteractiveObject ?? target.Parent;
			// The handlers' async work continues on the application's context, as under the host.
			OnApp(() =>
			{
				interactive.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true, 0, true));
				interactive.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, 0, true));
				interactive.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true, 0, true));
				return true;
			});
		}

		static T OnApp<T>(Func<T> start)
		{
			var testContext = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(GameApplication.Instance.Context);
			try
			{
				return start();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(testContext);
			}
		}

		// The README start's taps, once a process: age gate (25, male), disclaimer, start button.
		static bool launched;
		static MainMenu Launch()
		{
			if (!launched)
			{
				launched = true;
				Assert.True(TickUntil(() => Stage != null && Root.Instance.MenuStack.Top is AgeGate), Menus());
				foreach (var name in new[] { "btnNumber_2", "btnNumber_5", "btnAccept", "maleButton", "btnAccept", "btnAcceptAndPlay", "btnStart" })
					Tap(name);
			}
			Assert.True(TickUntil(() => Root.Instance.MenuStack.Top is MainMenu main && main.Visible && main.MouseEnabled), Menus());
			return (MainMenu)Root.Instance.MenuStack.Top;
		}

		static T Run<T>(Func<Task<T>> start)
		{
			var task = OnApp(start);
			Assert.True(TickUntil(() => task.IsCompleted));
			return task.Result;
		}

		static void VisitOptions()
		{
			Tap("btnSettings");
			Assert.True(TickUntil(() => Root.Instance.MenuStack.Top is Options));
			var shown = Stopwatch.StartNew();
			TickUntil(() => shown.Elapsed.TotalSeconds > 1);
			Tap("btnClose");
			Assert.True(TickUntil(() => !(Root.Instance.MenuStack.Top is Options)));
		}

		static World World => GameApplication.Instance.World;

		[Fact]
		public void TheStartReachesTheMainMenuThroughTheGatesAndTheStartButton()
		{
			Launch();
			Assert.Equal("MainMenu", Menus());
			Assert.True(World.GetGlobalComponent<PlayerSave>().GoogleDisclaimerAccepted);
		}

		[Fact]
		public void TheAgeGivenIsKeptAndTheGateRefusesAnAgeOfZero()
		{
			Launch();
			var captainPlanet = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>();
			Assert.False(Run(() => captainPlanet.InitCompliancy(CancellationToken.None)));
			Assert.Equal(25, captainPlanet.GetCompliancyAge());
			Assert.Equal(25, World.GetGlobalComponent<OnlineOnlyComponent>().SaveData.Age);

			var gate = OnApp(() => Root.Instance.MenuStack.Push(new AgeGate(false)) as AgeGate);
			Tap("btnNumber_0");
			Tap("btnAccept");
			Assert.False(gate.genderPanel.Visible);
			OnApp(() => { Root.Instance.MenuStack.Remove(gate); return true; });
		}

		[Fact]
		public void TheGenderPanelKeepsOneGenderChecked()
		{
			Launch();
			var gate = OnApp(() => Root.Instance.MenuStack.Push(new AgeGate(false)) as AgeGate);
			foreach (var name in new[] { "btnNumber_2", "btnNumber_5", "btnAccept", "maleButton", "femaleButton" })
				Tap(name);
			Assert.True(gate.genderPanel.femaleButton.Checked);
			Assert.False(gate.genderPanel.maleButton.Checked);
			OnApp(() => { Root.Instance.MenuStack.Remove(gate); return true; });
		}

		// The name can be typed while it may be changed, and not once the changes the period allows are used.
		[Fact]
		public void TheAvatarSetupsNameCanBeTypedOnlyWhileItMayBeChanged()
		{
			Launch();
			var info = World.GetGlobalComponent<OnlineOnlyComponent>().SaveData.UserDisplayInfo;
			var setup = OnApp(() => Root.Instance.MenuStack.Push(new AvatarSetup(true)) as AvatarSetup);
			Assert.Equal(TextfieldType.INPUT, setup.avatarName.TextfieldType);
			OnApp(() => { Root.Instance.MenuStack.Remove(setup); return true; });

			var (counter, timestamp) = (info.DisplayNameCounter, info.DisplayNameTimestamp);
			info.DisplayNameCounter = World.GetGlobalComponent<global::Game.DataTables.ConfigDataTable>().Config.NameChangeAllowedInTimePeriod;
			info.DisplayNameTimestamp = World.GetGlobalComponent<TimeManager>().ServerNow;
			setup = OnApp(() => Root.Instance.MenuStack.Push(new AvatarSetup(true)) as AvatarSetup);
			Assert.NotEqual(TextfieldType.INPUT, setup.avatarName.TextfieldType);
			OnApp(() => { Root.Instance.MenuStack.Remove(setup); return true; });
			(info.DisplayNameCounter, info.DisplayNameTimestamp) = (counter, timestamp);
			Launch();
		}

		[Fact]
		public void TheMainMenuRunsItsStartUpCommandsOnArrival()
		{
			Launch();
			// On a fresh profile the first-time tutorial holds the commands it does not allow, the forced what's-new screen too.
			ShowWhatsNewCommand.IsShowWhatsNewScreenForced = true;
			var tutorials = Root.Instance.TutorialManager;
			Assert.Equal("FirstTimeTutorial", tutorials.CurrentTutorial?.ID);
			VisitOptions();
			Launch();
			Assert.True(ShowWhatsNewCommand.IsShowWhatsNewScreenForced);

			// Without a tutorial, arriving back at the main menu runs the queue: the screen shows and closes with a tap.
			OnApp(() => { tutorials.CurrentTutorial.CancelTutorial(); tutorials.SetTutorialFinished("FirstTimeTutorial"); return true; });
			VisitOptions();
			Assert.True(TickUntil(() => Root.Instance.MenuStack.Top is WhatsNew), Menus());
			// The queue goes on with the inbox gift and the events pushed at login, each closed with a tap.
			var shown = new List<string>();
			for (int i = 0; i < 12; i++)
			{
				var settle = Stopwatch.StartNew();
				TickUntil(() => settle.Elapsed.TotalSeconds > 2);
				var top = Root.Instance.MenuStack.Top;
				if (top is MainMenu)
					break;
				shown.Add(top.GetType().Name);
				var close = new[] { "btnAccept", "btnClose", "btnOK", "btnOk", "btnCheck" }.FirstOrDefault(name => top.EnumerateAllChildren<DisplayObject>().Any(o => o.Name == name && Shown(o)));
				Assert.True(close != null, string.Join(" ", shown));
				Tap(close);
			}
			Assert.Equal("WhatsNew", shown[0]);
			Assert.Contains("Compensation", shown);
			Launch();
			// The version shown is saved: the screen does not come again for it.
			Assert.False(new ShowWhatsNewCommand().CanExecute());
		}

		[Fact]
		public void TheIslandSwitchWaitsForItsPackAndTheSwitchBackBringsTheFirstIsland()
		{
			Launch();
			var map = World.GetGlobalComponent<MainMenuLogic>().Map;
			var locations = World.GetGlobalComponent<Campaign>().Locations;
			var first = map.CurrentLocation.LocationData;

			// The second island is a pack (DLC workbook), not mounted on a fresh profile: its switch waits for the pack;
			// a switch back with clouds cancels it and brings the first island again.
			var second = locations.SkipWhile(l => l.Id != first.Id).ElementAt(1);
			Assert.Equal("location_2", global::Game.DataTables.DLCDataTable.Instance.Templates[second.MapMesh].RequiredDLC);
			var pending = OnApp(() => map.SwitchToLocation(second));
			var wait = Stopwatch.StartNew();
			TickUntil(() => wait.Elapsed.TotalSeconds > 1);
			Assert.False(pending.IsCompleted);
			Assert.True(Run(() => map.SwitchLocationWithClouds(first)));
			Assert.True(pending.IsCanceled);
			Assert.NotEmpty(map.CurrentLocation.Pois);
			Assert.Equal(first.Id, map.CurrentLocation.LocationData.Id);
		}

		// A switch with clouds that another switch cancels ends its clouds on the location that switch brings.
		[Fact]
		public void ACloudSwitchCancelledByAnotherSwitchEndsItsClouds()
		{
			Launch();
			var map = World.GetGlobalComponent<MainMenuLogic>().Map;
			var locations = World.GetGlobalComponent<Campaign>().Locations;
			var first = map.CurrentLocation.LocationData;
			var second = locations.SkipWhile(l => l.Id != first.Id).ElementAt(1);
			var pending = OnApp(() => map.SwitchLocationWithClouds(second));
			var wait = Stopwatch.StartNew();
			TickUntil(() => wait.Elapsed.TotalSeconds > 1);
			Assert.False(pending.IsCompleted);
			Assert.True(map.IsCloudLoading);
			Run(async () => await map.SwitchToLocation(first) != null);
			Assert.True(TickUntil(() => pending.IsCompleted));
			Assert.True(pending.IsCanceled);
			Assert.False(map.IsCloudLoading);
			Assert.False(Root.Instance.isInTransitionCover);
		}

		// The main scene's piggy bank takes the login's remote config, whose store item enables it.
		[Fact]
		public void TheLoginsConfigEnablesThePiggyBankOnTheMainMenu()
		{
			Launch();
			Assert.True(World.GetGlobalComponent<global::Game.Components.PiggyBank.PiggyBankManager>().IsEventEnabled);
			Tap("btnPiggyBank");
			Assert.True(TickUntil(() => Root.Instance.MenuStack.Top is PiggyBank), Menus());
			Tap("btnClose");
			Launch();
		}

		// A level whose scene can't be read leaves the map's scene: back from a screen, the main menu finds its map.
		[Fact]
		public void ALevelSceneThatCantBeReadLeavesTheMapsSceneAndTheMainMenuUsable()
		{
			Launch();
			var map = World.GetGlobalComponent<MainMenuLogic>().Map;
			Run(async () => { await World.GetGlobalComponent<global::Game.Levels.LevelManager>().LoadNextLevel(global::Game.Levels.LevelType.Main); return true; });
			Assert.False(map.Destroyed);
			VisitOptions();
			Launch();
		}

		[Fact]
		public void TheOptionsTurnMusicOffInTheSaveAndAGroupOfNotificationsOff()
		{
			Launch();
			Tap("btnSettings");
			Tap("btnMusic");
			var save = World.GetGlobalComponent<PlayerSave>();
			Assert.False(save.SaveData.IsMusicEnabled);
			World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
			Assert.Contains("\"IsMusicEnabled\": false", File.ReadAllText(Path.Combine(TestApp.DataPath, "Save", "PlayerSave")));
			Assert.True(TickUntil(() => server.Received.Any(line => line.Contains("<- MUSIC_STATE") && line.EndsWith(" 0"))));

			Tap("UI.NotificationOptions");
			var notifications = World.GetGlobalComponent<NotificationController>();
			var groups = Stage.EnumerateAllChildren<NotificationOptionsLine>().Select(line => line.group).ToList();
			Assert.All(groups, group => Assert.True(notifications.IsNotificationGroupEnabled(group)));
			Tap("checkbox");
			Assert.Single(groups, group => !notifications.IsNotificationGroupEnabled(group));
			Tap("btnClose");
			Assert.True(TickUntil(() => Root.Instance.MenuStack.Top is Options));
			Tap("btnClose");
			Launch();
		}
	}
}
