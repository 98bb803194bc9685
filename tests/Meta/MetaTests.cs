using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.DataTables;
using Game.Rewards;
using Game.Characters;
using Game.Inventories;
using Game.Narrative;
using Game.Scripts.Events;
using Game.Scripts.Quests;
using Game.Store;
using Game.Tutorials;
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
			// the start button reloads the level table before the map (Splash.StartGame)
			if (world.GetGlobalComponent<LevelDataTable>().Levels == null)
				world.GetGlobalComponent<LevelDataTable>().Reload();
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
			Assert.True(lives.Add(new LifeManager.InfiniteLivesItemTimeData { Id = "InfiniteLives", Minutes = 30, Type = CurrencyType.Life }));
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

		static void GainCharacter(string id)
		{
			var character = Global<CharacterDataTable>().Characters[id];
			if (!character.IsUnlockedIn(Global<Inventory>()))
				Global<Inventory>().AddItem(character, 1);
		}

		[Fact]
		public void QuestChainStartsCountsItsEventAndClaimStartsTheNextQuest()
		{
			var quests = Global<QuestManager>();
			var economy = Global<Economy>();
			Global<TutorialManager>().SetTutorialFinished("QuestsTutorial");
			// quests come after the first levels (Config QuestUnlockLevel)
			Global<global::Game.Levels.LevelManager>().MainLevelLine.LevelsCompleted = 3;
			GainCharacter("C_Mickey");
			quests.SaveData.FinishedQuests.Remove("C_Mickey");
			if (quests.OngoingQuests.TryGetValue("C_Mickey", out var old))
				quests.FinishQuest(old);
			quests.SaveData.FinishedQuests.Remove("C_Mickey");

			quests.TryToStartQuests();
			var quest = quests.OngoingQuests["C_Mickey"];
			Assert.Equal("Q_Mickey_Win1", quest.QuestId);
			Assert.False(quest.Fulfilled);
			Assert.Null(quests.TryToStartQuests("C_Mickey"));

			// A win with the character counts only inside a level (the quest checks the character loaded there); the
			// progress it saves is checked again when the manager starts with the save.
			((WinLevelsUsingCharacterQuest)quest).WinAmount = 1;
			TestApp.Tick();
			Assert.True(Global<PlayerSaveStorage>().SerializeAll());
			quests.GameObject.RemoveComponent(quests);
			quests = Global<QuestManager>();
			quest = quests.OngoingQuests["C_Mickey"];
			Assert.True(quest.Fulfilled);

			// the task list's claim
			var gold = economy.GetBalance(CurrencyType.Gold);
			Global<RewardFacade>().Add(quest.QuestData.Reward, quest.QuestData.RewardAmount);
			quests.FinishQuest(quest);
			var next = quests.TryToStartQuests("C_Mickey");
			Assert.Equal(gold + 50, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal("Q_Mickey_Skill1", next.QuestId);
			Assert.Equal(1, quests.FinishedQuests["C_Mickey"]);
			// a claimed quest is no longer ongoing: it cannot be claimed in its character's place again
			Assert.NotSame(quest, quests.OngoingQuests["C_Mickey"]);
		}
	}
}
