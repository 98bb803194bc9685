/*
 * Runs store, ad, piggy bank, battle pass, pointcut and daily reward flows against a GameServer
 * started in this process, with the game connected to it over 127.0.0.1. xUnit builds the LoggedIn
 * fixture once for the class: it starts the scene and the server, points EasyOnlineComponent at
 * the server and ticks until ONLINE, and every test shares that world and connection. Tests write
 * server transactions through Record, mark the next purchase paid through
 * StandIn_SetNextPurchasePaid, then tick until the game's events or the server's log lines show
 * the outcome.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Game.Ads;
using Game.Components;
using Game.Components.PiggyBank;
using Game.DailyLogin;
using Game.DataTables;
using Game.Inventories;
using Game.Items.AdTokens;
using Game.Levels;
using Game.Lottery;
using Game.Online;
using Game.Rewards;
using Game.Scripts.Events;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Xunit;
using GameServer = server::Server.GameServer;

// A namespace of its own: these tests log the one application in to the server stand-in (own process in tests/run).
namespace Tests.StoreServer
{
	// The server stand-in on a free port, its state in the test profile's Data/Save/Server; the game logged in once.
	public sealed class LoggedIn : IDisposable
	{
		public readonly GameServer Server;
		/// <summary>
		/// Filled by the server's Log callback and read by Count, both under a lock on the list.
		/// </summary>
		public readonly List<string> Log = new List<string>();
		public readonly World World;

		public LoggedIn()
		{
			World = Tests.Store.Scene.Start();
			// The second argument is 0; the port in use is read back from Server.Port after Start.
			Server = new GameServer(TestApp.DataPath, 0) { Log = line => { lock (Log) Log.Add(line); } };
			Server.Start();
			var online = World.GetGlobalComponent<EasyOnlineComponent>();
			online.LocalHost = "127.0.0.1";
			online.LocalPort = Server.Port;
			online.EveUrl = "http://127.0.0.1:" + Server.Port;
			online.EasyConnect();
			// If ONLINE is never reached the fixture fails, and with it every test in the class.
			Assert.True(TestApp.TickUntil(() => online.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE));
		}

		// What the payment and ad backends tell the server: a transaction it then hands out once.
		public void Record(string id, string source, JObject items)
		{
			var path = Path.Combine(Server.StatePath, "transactions.json");
			// Existing records are kept: the file is read first and the entry under id is added or
			// replaced, e.g. Record("ads-1", "ads", {lottery_token: 1}) adds "ads-1": {"source":
			// "ads", "items": {"lottery_token": 1}}.
			var transactions = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
			transactions[id] = new JObject { ["source"] = source, ["items"] = items };
			// The server's state folder may not exist yet when the first record is written.
			Directory.CreateDirectory(Server.StatePath);
			File.WriteAllText(path, transactions.ToString());
		}

		public int Count(string logged)
		{
			// Counts log lines containing the text, e.g. 2 once "<- POINTCUT_TRIGGERED" has been
			// logged twice.
			lock (Log)
				return Log.FindAll(line => line.Contains(logged)).Count;
		}

		/// <summary>
		/// Only the server is disposed; the world stays with the application.
		/// </summary>
		public void Dispose() => Server.Dispose();
	}

	/// <summary>
	/// Tests share the one fixture, so balances, handled transactions and menus carry over; each
	/// test measures against values it reads itself.
	/// </summary>
	public class StoreServerTests : IClassFixture<LoggedIn>
	{
		/// <summary>
		/// Native call marking the next purchase as paid under the given id; the tests pair it with
		/// a server record named ecomm_ plus the same id.
		/// </summary>
		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		static extern void StandIn_SetNextPurchasePaid(string transactionId);

		readonly LoggedIn online;
		readonly World world;
		readonly Economy economy;

		public StoreServerTests(LoggedIn online)
		{
			this.online = online;
			world = online.World;
			economy = world.GetGlobalComponent<Economy>();
		}

		[Fact]
		public void PaidPurchaseIsSyncedWithTheServerWhichGivesItsItemsOnce()
		{
			var results = new List<SyncTransactionResult>();
			// The test waits on the count of results gathered here.
			world.GetGlobalComponent<EventManager>().OnTransactionFinishedWithResult += (result, type, entryId, errorCode, message) => results.Add(result);
			online.Record("ecomm_paid-1", "ecomm", new JObject { ["Gold"] = 100 });
			var gold = economy.GetBalance(CurrencyType.Gold);
			// BuyIapItem needs the catalogue loaded, so gold_pack_small (100 Gold) is known.
			TestApp.Start().GetSystem<IAPManager>().PreLoadItems(Tests.Store.StoreTests.Catalogue);

			StandIn_SetNextPurchasePaid("paid-1");
			Assert.True(TestApp.Start().GetSystem<IAPManager>().BuyIapItem("gold_pack_small", 0));
			Assert.True(TestApp.TickUntil(() => results.Count == 1));

			Assert.True(results[0].IsSuccessful);
			// Gold rises by the record's 100, the id is kept as handled and nothing stays pending.
			Assert.Equal(gold + 100, economy.GetBalance(CurrencyType.Gold));
			Assert.Contains("ecomm_paid-1", world.GetGlobalComponent<OnlineOnlyComponent>().SaveData.HandledTransactions.Keys);
			Assert.Empty(world.GetGlobalComponent<PlayerSave>().PendingTransactions);
			Assert.True(TestApp.TickUntil(() => UserInterface.Root.Instance.MenuStack.GetMenuByType<UserInterface.Screens.PurchaseSummary>() != null));

			// The same transaction again: already handled, nothing more is given.
			StandIn_SetNextPurchasePaid("paid-1");
			TestApp.Start().GetSystem<IAPManager>().BuyIapItem("gold_pack_small", 0);
			// The repeated buy still ends with a result, but gold stays at gold + 100.
			Assert.True(TestApp.TickUntil(() => results.Count == 2));
			Assert.Equal(gold + 100, economy.GetBalance(CurrencyType.Gold));
		}

		[Fact]
		public void WinsFillThePiggyBankWhichOpensOnlyOnItsPaidPurchase()
		{
			var results = new List<SyncTransactionResult>();
			var events = world.GetGlobalComponent<EventManager>();
			events.OnTransactionFinishedWithResult += (result, type, entryId, errorCode, message) => results.Add(result);
			var piggy = world.GetGlobalComponent<PiggyBankManager>();
			var levels = world.GetGlobalComponent<LevelManager>();
			TestApp.Start().GetSystem<IAPManager>().PreLoadItems(Tests.Store.StoreTests.Catalogue);
			// Applies the config, refreshes levels and plays a main level whose 60 gold reward
			// fills the piggy bank, so it can open back in the main menu.
			events.OnAfterHestiaApplied();
			world.GetGlobalComponent<LevelDataTable>().RefreshLevelData();
			Tests.Store.Scene.Await(levels.LoadNextLevel(LevelType.Main));
			events.OnLevelEndRewardAddedToInventory(new QuantifiedReward(new Currency(CurrencyType.Gold), 60));
			Tests.Store.Scene.Await(levels.LoadMainMenu());
			Assert.True(piggy.CanOpenPiggyBank);
			var gold = economy.GetBalance(CurrencyType.Gold);

			TestApp.Start().GetSystem<IAPManager>().BuyIapItem("piggy_bank", 0);
			Assert.True(TestApp.TickUntil(() => results.Count == 1));
			// Without a paid mark the purchase ends with no successful result and gold is
			// unchanged.
			Assert.False(results[0]?.IsSuccessful ?? false);
			Assert.Equal(gold, economy.GetBalance(CurrencyType.Gold));

			online.Record("ecomm_piggy-1", "ecomm", new JObject { ["PiggyBank"] = 1 });
			StandIn_SetNextPurchasePaid("piggy-1");
			TestApp.Start().GetSystem<IAPManager>().BuyIapItem("piggy_bank", 0);
			// Once paid and recorded, the purchase opens the piggy bank; the test waits for
			// exactly 30 more gold, and afterwards the event is off.
			Assert.True(TestApp.TickUntil(() => economy.GetBalance(CurrencyType.Gold) == gold + 30));
			Assert.False(piggy.IsEventEnabled);
		}

		// The wheel's watch button without a token: the video is watched, the ad backend's transaction gives the spin token.
		[Fact]
		public void WithoutASpinTokenTheWheelsVideoIsWatchedAndItsTokenExchangedForTheServersWheelReward()
		{
			var inventory = world.GetGlobalComponent<Inventory>();
			var lottery = world.GetGlobalComponent<LotteryRewardGiver>();
			// The lottery video must be available before the sequence starts.
			Assert.True(TestApp.TickUntil(() => world.GetGlobalComponent<GameAdsManager>().IsVideoAvailable("IV_Lottery")));
			online.Record("ads-1", "ads", new JObject { ["lottery_token"] = 1 });

			var spin = new UserInterface.Utils.LotteryVideoSequence().Start(true);
			Assert.True(TestApp.TickUntil(() => spin.IsCompleted));
			Assert.NotNull(spin.Result);
			// The reward is one of these four ids, the spin token is used up and the lottery's
			// setup is "Generous".
			Assert.Contains(spin.Result.Reward.Id, new[] { "Gold", "BoosterBomb", "BoosterHammer", "Life" });
			Assert.False(inventory.HasItem(new LotteryToken()));
			Assert.Equal("Generous", lottery.CurrentSetup.Id.Id);
		}

		[Fact]
		public void TheBattlePassIsOnSaleSoItsPurchaseScreenOpens()
		{
			// the screens' async work continues on the game's frames
			Tests.Store.Scene.Start();
			world.GetGlobalComponent<EasyOnlineComponent>().ApplyHestiaConfig(true);
			var sem = world.GetGlobalComponent<SEMComponent>();
			// Participation must be allowed before events are applied, so the battle pass event
			// gets its purchase item.
			sem.CanParticipate = true;
			sem.ApplyAndCleanupEvents();
			var battlePass = world.GetGlobalComponent<BattlePassDataProvider>();
			// the billing stand-in answers the store refresh with the config's catalogue on its next update
			Assert.True(TestApp.TickUntil(() => battlePass.GetIapItem() != null));
			Assert.Equal("SideProgressBattlePass", battlePass.GetIapItem().ItemType);
			var menus = UserInterface.Root.Instance.MenuStack;

			UserInterface.Screens.BuyBattlePass.ShowScreen();
			Assert.True(TestApp.TickUntil(() => menus.Contains(typeof(UserInterface.Screens.BuyBattlePass))));
			// The screen opens without a PopupGeneric; it is removed afterwards so later tests
			// start with the menu stack as before.
			Assert.False(menus.Contains(typeof(UserInterface.Screens.PopupGeneric)));
			menus.Remove(menus.Menus.OfType<UserInterface.Screens.BuyBattlePass>().Single());
		}

		[Fact]
		public void TheFirstLaunchPastTheTutorialsGetsTheServersCompensationOnce()
		{
			var handler = world.GetGlobalComponent<PointcutHandler>();
			var inventory = world.GetGlobalComponent<Inventory>();
			var save = world.GetGlobalComponent<PlayerSave>();
			int rockets = inventory.GetKeyValuePair("BoosterRocket").Value;
			// Forces a first launch, which the launch command reports to the server.
			save.SaveData.IsFirstLaunch = true;

			using (var launch = new UserInterface.MainMenuCommands.TriggerLaunchPointcutCommand())
				launch.Execute();
			// The method group is the condition: ticks run until the handler holds an unchecked
			// pointcut.
			Assert.True(TestApp.TickUntil(handler.HasAnyUncheckedPointcuts));
			Assert.False(save.SaveData.IsFirstLaunch);
			var compensation = handler.GetSavedPointcut();
			Assert.Equal(PointcutType.COMPENSATION, compensation.pointcutType);
			Assert.Contains("BoosterRocket", compensation.rewards.Select(r => r.Reward.Id));
			// The compensation lists BoosterRocket and adds exactly one rocket.
			Assert.Equal(rockets + 1, inventory.GetKeyValuePair("BoosterRocket").Value);

			// Given once: the same first launch reported again gets nothing more.
			Pointcut.Launch(true);
			// The count includes the first launch, so 2 means the repeat reached the server; the
			// 10 frames after it give any answer time to arrive.
			Assert.True(TestApp.TickUntil(() => online.Count("<- POINTCUT_TRIGGERED") == 2));
			TestApp.Tick(10);
			Assert.False(handler.HasAnyUncheckedPointcuts());
			Assert.Equal(rockets + 1, inventory.GetKeyValuePair("BoosterRocket").Value);
		}

		[Fact]
		public void DailyRewardAfterTheRequiredLevelsComesFromTheServerOnceADay()
		{
			var dailyLogin = world.GetGlobalComponent<DailyLoginComponent>();
			var events = world.GetGlobalComponent<EventManager>();
			var gold = economy.GetBalance(CurrencyType.Gold);

			events.OnEnterMainMenu?.Invoke(new EnterMainMenuEventArgs(false));
			// Before any level is done, entering the main menu sends no daily reward check, even
			// after half a second and five frames.
			Thread.Sleep(500);
			TestApp.Tick(5);
			Assert.Equal(0, online.Count("CHECK_DAILY_REWARD"));

			world.GetGlobalComponent<LevelDataTable>().RefreshLevelData();
			// Two completed main levels are set both in the save and on the level line.
			world.GetGlobalComponent<PlayerSave>().SaveData.LevelsCompleted[LevelType.Main] = 2;
			world.GetGlobalComponent<LevelManager>().MainLevelLine.LevelsCompleted = 2;
			events.OnEnterMainMenu?.Invoke(new EnterMainMenuEventArgs(false));
			Assert.True(TestApp.TickUntil(() => dailyLogin.RewardData != null));
			// The day's reward adds 20 gold.
			Assert.Equal(gold + 20, economy.GetBalance(CurrencyType.Gold));
			// The map's command shows DailyLogin and the day's reward over it; the reward is claimed back to DailyLogin.
			using (var showReward = new UserInterface.MainMenuCommands.HandleDailyLoginCommand(dailyLogin))
				showReward.Execute();
			var menus = UserInterface.Root.Instance.MenuStack;
			Assert.True(TestApp.TickUntil(() => menus.Top is UserInterface.Screens.GetReward));
			var reward = menus.Top;
			// Claiming closes GetReward and goes back to DailyLogin, which is then closed.
			TestApp.Tap(reward, "btnClaim");
			Assert.True(TestApp.TickUntil(() => menus.Top is UserInterface.Screens.DailyLogin));
			Assert.False(menus.Contains(reward));
			TestApp.Tap(menus.Top, "btnClose");

			events.OnEnterMainMenu?.Invoke(new EnterMainMenuEventArgs(false));
			// The third entry is answered by the second acknowledgement, and no reward comes:
			// RewardData stays null and gold stays at gold + 20.
			Assert.True(TestApp.TickUntil(() => online.Count("-> CHECK_DAILY_REWARD_ACK") == 2));
			TestApp.Tick(2);
			Assert.Null(dailyLogin.RewardData);
			Assert.Equal(gold + 20, economy.GetBalance(CurrencyType.Gold));
		}
	}
}
