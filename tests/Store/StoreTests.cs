using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Game.Components;
using Game.Components.PiggyBank;
using Game.Levels;
using Game.Inventories;
using Game.Rewards;
using Game.DataTables;
using Game.Items.AdTokens;
using Game.Lottery;
using Game.Online;
using Game.Scripts.Events;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Store
{
	public static class Scene
	{
		// The main scene's save storage comes first (every permanent component loads from it), and the reward managers
		// before the reward facade, which takes the ones present when it starts.
		public static World Start()
		{
			var world = TestApp.Start().World;
			// The test's thread is the game's thread: the game's awaits resume on its frames.
			System.Threading.SynchronizationContext.SetSynchronizationContext(world.Context);
			world.GetGlobalComponent<PlayerSaveStorage>();
			foreach (var manager in new[] { typeof(Economy), typeof(Inventory), typeof(LifeManager), typeof(CharacterRewardManager), typeof(AvatarRewardManager), typeof(RewardFacade) })
				world.GetGlobalComponent(manager);
			return world;
		}

		// Runs frames until the task ends, as the host does while the game waits (scene loads wait on the UI's frames).
		public static void Await(Task task)
		{
			for (int i = 0; i < 600 && !task.IsCompleted; i++)
				TestApp.Tick();
			Assert.True(task.IsCompleted, "still waiting after 600 frames");
			task.GetAwaiter().GetResult();
		}

		// A message as the game's dispatcher makes it for a payload the server sends.
		public static MessageJsonParam Json(ENetworkMessageType type, string json)
		{
			var message = (MessageJsonParam)Start().GetGlobalComponent<MessageDispatcherComponent>().CreateMessage(type);
			message.Value = JToken.Parse(json);
			return message;
		}
	}

	public class StoreTests
	{
		[DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
		static extern void StandIn_SetNextPurchasePaid(string transactionId);

		static List<(SyncTransactionResult result, int errorCode)> ListenForTransactions(World world)
		{
			world.GetGlobalComponent<TransactionHandler>();
			var results = new List<(SyncTransactionResult, int)>();
			world.GetGlobalComponent<EventManager>().OnTransactionFinishedWithResult += (result, type, entryId, errorCode, message) => results.Add((result, errorCode));
			return results;
		}

		[Fact]
		public void UnpaidPurchaseEndsWithoutResultAndGivesNothing()
		{
			var world = Scene.Start();
			var results = ListenForTransactions(world);
			var economy = world.GetGlobalComponent<Economy>();
			var gold = economy.GetBalance(CurrencyType.Gold);

			Assert.True(TestApp.Start().GetSystem<IAPManager>().BuyIapItem("gold_pack_small", 0));
			TestApp.Tick(2);

			var (result, errorCode) = Assert.Single(results);
			Assert.Null(result);
			Assert.NotEqual(0, errorCode);
			Assert.Equal(gold, economy.GetBalance(CurrencyType.Gold));
		}

		[Fact]
		public void PendingPurchaseFromTheServerIsRetriedAndEndsUnpaid()
		{
			var world = Scene.Start();
			var results = ListenForTransactions(world);
			var pending = Scene.Json(ENetworkMessageType.PENDING_TRANSACTIONS, "[{\"name\": \"t1\", \"entry_id\": \"gold_pack_small\", \"source\": \"ecomm\"}]");

			world.GetGlobalComponent<TransactionHandler>().HandlePendingTransactions(pending);
			Assert.True(TestApp.Start().GetSystem<IAPManager>().HasPendingTransaction());
			TestApp.Tick(2);

			Assert.False(TestApp.Start().GetSystem<IAPManager>().HasPendingTransaction());
			Assert.Null(Assert.Single(results).result);
		}

		// The purchase catalogue as the remote config's "iap" section brings it (tests/Store/StoreServerTests.cs).
		internal const string Catalogue = @"{""prices"": [
			{""entry_id"": ""piggy_bank"", ""item"": ""PiggyBank"", ""quantity"": 1, ""name"": ""Piggy bank"", ""hidden"": false, ""category"": [""shoptype:PiggyBank""],
			 ""promotion"": {""end_date"": ""2030-01-01T00:00:00Z""}, ""billing_methods"": [{""type"": ""iap"", ""currency"": ""USD"", ""price"": 2.99, ""display_price"": ""$2.99""}]},
			{""entry_id"": ""gold_pack_small"", ""item"": ""Gold"", ""quantity"": 100, ""name"": ""Gold"", ""hidden"": false, ""category"": [""index:1""],
			 ""billing_methods"": [{""type"": ""iap"", ""currency"": ""USD"", ""price"": 0.99, ""display_price"": ""$0.99""}]}]}";

		[Fact]
		public async Task LotteryWithoutSpinTokenGivesNothing()
		{
			var world = Scene.Start();
			Assert.Null(await world.GetGlobalComponent<LotteryRewardGiver>().ClaimReward(new LotteryToken()));
		}
	}
}
