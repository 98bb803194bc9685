using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.DataTables;
using Game.Rewards;
using Game.Inventories;
using Game.Narrative;
using Game.Scripts.Events;
using Game.Store;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Meta
{
	// Economy and meta jobs (15-23) through the global components of the main world, as the start creates them.
	public class MetaTests
	{
		static World World => TestApp.Start().World;

		// The main scene holds the save storage that every permanent component loads from, and the narrative mode,
		// disabled until a story starts.
		static T Global<T>() where T : class
		{
			var world = World;
			world.GetGlobalComponent<PlayerSaveStorage>();
			if (!world.Root.AllComponents.OfType<NarrativeMode>().Any())
			{
				var narrative = world.LevelComponents.AddGameObject(null, "NarrativeMode", options: CreateOptions.SuspendCreate);
				narrative.AddComponent<NarrativeMode>().Enabled = false;
				narrative.FinishCreate();
			}
			// RewardFacade takes the reward managers active when it starts; the scene has them all.
			foreach (var manager in new[] { typeof(Economy), typeof(LifeManager), typeof(Inventory), typeof(CharacterRewardManager), typeof(AvatarRewardManager) })
				world.GetGlobalComponent(manager);
			return world.GetGlobalComponent<T>();
		}

		static void SetBalance(CurrencyType currency, long amount)
		{
			var economy = Global<Economy>();
			economy.Gain(currency, amount - economy.GetBalance(currency));
		}

		[Fact]
		public void LivesRegenerateAfterTheirIntervalAndNoneLeftMeansNoPlay()
		{
			var lives = Global<LifeManager>();
			var economy = Global<Economy>();
			Global<global::Game.Levels.LevelManager>();
			Global<LevelDataTable>().Reload();
			economy.TryGetData(CurrencyType.Life, out var life);
			SetBalance(CurrencyType.Life, life.AbsoluteMaxLimit);

			lives.LoseLife(CurrencyType.Life, life.AbsoluteMaxLimit);
			Assert.Equal(0, lives.NumberOfLives(CurrencyType.Life));
			Assert.False(lives.CanPlay(CurrencyType.Life));

			// one interval and a bit ago on the clock the manager reads
			lives.SaveData.Lives[CurrencyType.Life].PrevLifeGenerationTime -= TimeSpan.FromSeconds(life.GenerationTime + 10);
			TestApp.Tick();
			Assert.Equal(1, lives.NumberOfLives(CurrencyType.Life));
			Assert.True(lives.CanPlay(CurrencyType.Life));
			Assert.InRange(lives.GetRemainingTimeUntilLifeGeneration(CurrencyType.Life).TotalSeconds, life.GenerationTime - 20, life.GenerationTime - 5);

			lives.LoseLife(CurrencyType.Life);
			Assert.True(Global<RewardFacade>().Add(new LifeManager.InfiniteLivesItemTimeData { Id = "InfiniteLives", Minutes = 30, Type = CurrencyType.Life }, 1));
			Assert.True(lives.CanPlay(CurrencyType.Life));
			lives.LoseLife(CurrencyType.Life);
			Assert.Equal(0, lives.NumberOfLives(CurrencyType.Life));
			lives.SaveData.Lives[CurrencyType.Life].InfiniteLivesEndTime = DateTimeOffset.MinValue;
			Assert.False(lives.CanPlay(CurrencyType.Life));

			Assert.Equal(life.AbsoluteMaxLimit, lives.RefillLives(CurrencyType.Life));
			Assert.Equal(life.AbsoluteMaxLimit, lives.NumberOfLives(CurrencyType.Life));
		}

		static StoreItem Item(string name, string currency, int price) => new StoreItem(new OfflineStoreItem(JObject.Parse(
			$"{{ item: '{name}', quantity: 1, billing_methods: [ {{ name: 'offline', type: 'offline', price: [ {{ currency: '{currency}', price: {price} }} ], replaced_price: [] }} ] }}")));

		[Fact]
		public async Task StoreItemsArePaidInGoldAndRefusedWithoutEnoughGold()
		{
			var economy = Global<Economy>();
			var refill = Item("RefillLives", "Gold", 90);
			SetBalance(CurrencyType.PurchasedGold, 0);
			SetBalance(CurrencyType.Gold, 100);
			long shortfall = -1;
			Action<TaskCompletionSource<bool>, long> showIap = (completion, missing) => { shortfall = missing; completion.SetResult(false); };
			var events = Global<EventManager>();
			events.UI_ShowIAP += showIap;
			try
			{
				Assert.True(await refill.Buy(null));
				Assert.Equal(10, economy.GetBalance(CurrencyType.Gold));
				Assert.False(refill.CanBuy());
				Assert.False(await refill.Buy(null));
				Assert.Equal(80, shortfall);
				Assert.Equal(10, economy.GetBalance(CurrencyType.Gold));
			}
			finally
			{
				events.UI_ShowIAP -= showIap;
			}
		}

		[Fact]
		public void MixedRewardsGoToTheirManagersAndSpendingNeedsTheBalance()
		{
			var economy = Global<Economy>();
			var rewards = Global<RewardFacade>();
			SetBalance(CurrencyType.Gold, 0);
			SetBalance(CurrencyType.ActionPoint, 0);
			rewards.Add("Gold", 40);
			rewards.Add("ActionPoint", 2);
			Assert.Equal(40, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal(2, economy.GetBalance(CurrencyType.ActionPoint));
			Assert.False(economy.Spend(CurrencyType.ActionPoint, 3));
			Assert.True(economy.Spend(CurrencyType.ActionPoint, 2));
			Assert.Equal(0, economy.GetBalance(CurrencyType.ActionPoint));
		}
	}
}
