using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Game.Characters;
using Game.Boosters;
using Game.Inventories;
using System.IO;
using Ixtarex.Templates;
using Game.Scripts.CharacterSkills;
using Game.CharacterSkills;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.Store;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Game.Levels;
using Game.Scripts.Events;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Screens;
using Xunit;

namespace Tests.Level
{
	public class LevelTests
	{
		[Fact]
		public void ATapOnAClusterIsAMoveThatCollectsItAndASingleTileIsNone()
		{
			using var level = LevelScene.Load(5, "BallRed", 3, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallRed", 2, 0), ("BallBlue", 6, 0));
			level.Start();
			Assert.True(level.Logic.IsLevelStarted);
			var collected = new List<Cluster>();
			level.Events.OnClusterCollected += collected.Add;

			var blue = level.Tiles[3];
			level.Tap(blue.GameObject.WorldPosition);
			level.Settle(30);
			Assert.Equal(0, (int)level.Logic.MoveCounter);
			Assert.Contains(blue, level.Level.AllTiles);

			level.Tap(level.Tiles[1].GameObject.WorldPosition);
			level.Settle();
			Assert.Equal(1, (int)level.Logic.MoveCounter);
			Assert.Equal(4, level.Logic.MoveCounterCondition.GetRemaining());
			var cluster = Assert.Single(collected);
			Assert.Equal(ClusterProviderType.User, cluster.ProviderType);
			Assert.Equal(new[] { blue }, level.Level.AllTiles);
			Assert.Equal(3, level.Goal.Progress);
			Assert.True(level.Logic.VictoryCondition.Fulfilled);
		}

		// A bomb as its (absent) template joins it: the explosive and its blast area.
		static void JoinBomb(GameObject tile)
		{
			if (tile.Name != "PowerupBomb")
				return;
			var area = tile.AddComponent<CircleCollider2D>();
			area.Radius = 1.5f;
			area.IsTrigger = true;
			tile.AddComponent<Explosive>().ExplosionAreaTriggers = new List<Collider2D> { area };
		}

		[Fact]
		public void LongChainsEarnPowerupsAndTwoAdjacentPowerupsMergeOnATap()
		{
			using var level = LevelScene.Load(5, "BallRed", 3, JoinBomb,
				("BallRed", 0, 0), ("BallRed", 1, 0), ("BallRed", 2, 0), ("BallRed", 3, 0), ("BallRed", 4, 0), ("BallRed", 5, 0), ("BallRed", 6, 0),
				("PowerupBomb", 9, 0), ("PowerupBomb", 10, 0));
			level.Start();
			var rewarding = level.Level.GetComponent<Rewarding>();
			var reds = level.Tiles.Take(7).ToList();

			var tbl = level.World.GetGlobalComponent<global::Game.DataTables.TileConnectionDataTable>().ChainLengthRewardData;
			Assert.Equal("5 PowerupRocket,7 PowerupBomb,9 PowerupDiscoBall", string.Join(",", tbl.Select(r => r.ChainLength + " " + r.Reward)));
			Assert.Equal(4, Rewarding.CountRewardableTiles(reds.Take(4)));
			Assert.Equal(6, Rewarding.CountRewardableTiles(reds.Take(6)));
			Assert.Null(rewarding.GetChainRewardForTiles(reds.Take(4)));
			Assert.Equal("PowerupRocket", rewarding.GetChainRewardForTiles(reds.Take(6)).Reward);
			Assert.Equal("PowerupBomb", rewarding.GetChainRewardForTiles(reds).Reward);
			reds[6].IsSensitive = true;
			Assert.Equal("PowerupRocket", rewarding.GetChainRewardForTiles(reds).Reward);
			reds.ForEach(red => red.IsTiedUp = true);
			Assert.Null(rewarding.GetChainRewardForTiles(reds));
			reds.ForEach(red => (red.IsTiedUp, red.IsSensitive) = (false, false));

			var combinator = level.World.GetGlobalComponent<PowerupCombinator>();
			var bombs = level.Tiles.Skip(7).ToList();
			Assert.Equal(("PowerupMegaBomb", 3), (combinator.FindComboData(bombs[0], bombs[1]).Item1.Result, combinator.FindComboData(bombs[1], bombs[0]).Item2));
			level.Tap(bombs[0].GameObject.WorldPosition);
			level.Settle(30);
			Assert.True(combinator.IsMerging);
			Assert.All(bombs, bomb => Assert.True(bomb.GetComponent<Powerup>().IsMerging));
			Assert.True(level.Input.InputBlocked);
			Assert.Equal(1, (int)level.Logic.MoveCounter);
			// The merge effect's animation (absent art) would end the merge and give input back.
			level.Input.ClearInputBlocks();
		}
	
		[Fact]
		public void ABoardWithNoClusterLeftIsShuffledIntoOne()
		{
			using var level = LevelScene.Load(5, "BallRed", 3, ("BallRed", 0, 0), ("BallBlue", 1, 0), ("BallGreen", 2, 0), ("BallYellow", 3, 0),
				("BallRed", 4, 0), ("BallBlue", 5, 0), ("BallGreen", 6, 0), ("BallYellow", 7, 0));
			level.Start();
			var tapLogic = level.Level.GetComponent<FreeBlastTapLogic>();
			Assert.True(tapLogic.IsStuck());

			for (int i = 0; i < 1200 && tapLogic.IsStuck(); i++)
				TestApp.Tick();
			Assert.False(tapLogic.IsStuck());
			level.Settle(120);
			Assert.Equal(8, level.Level.AllTiles.Count);
			Assert.False(level.Input.InputBlocked);
			Assert.Equal(0, (int)level.Logic.MoveCounter);
		}

		// An extra-moves offer of the store, as the server's offline store lists it.
		static StoreItem Offer(string name, int gold) => new StoreItem(new OfflineStoreItem(JObject.Parse(
			$"{{ item: '{name}', quantity: 1, billing_methods: [ {{ name: 'offline', type: 'offline', price: [ {{ currency: 'Gold', price: {gold} }} ], replaced_price: [] }} ] }}")));

		static void SetBalance(Economy economy, CurrencyType currency, long amount) => economy.Gain(currency, amount - economy.GetBalance(currency));

		static void Tap(InteractiveObject button) => button.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, false));

		[Fact]
		public void RunningOutOfMovesOffersMovesThatGoldBuysAndLeavingLosesALife()
		{
			using var level = LevelScene.Load(1, "BallRed", 10, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0), ("BallBlue", 5, 0));
			var economy = level.World.GetGlobalComponent<Economy>();
			level.World.GetGlobalComponent<LifeManager>();
			SetBalance(economy, CurrencyType.Gold, 100);
			SetBalance(economy, CurrencyType.Life, 5);
			var offers = new List<OutOfMovesEventArgs>();
			level.Events.OnOutOfMoves += offers.Add;
			long missing = 0;
			Action<TaskCompletionSource<bool>, long> showIap = (completion, amount) => { missing = amount; completion.SetResult(false); };
			level.Events.UI_ShowIAP += showIap;
			level.Start();

			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			level.Settle(120);
			Assert.True(level.Logic.FailCondition.Fulfilled);
			var offer = Assert.Single(offers);
			Assert.Equal(0, offer.MovePurchaseCounter);
			Assert.True(level.Input.InputBlocked);

			// Bought with gold: five more moves and the level goes on.
			Assert.True(Offer("FiveMoves1", 60).Buy(null).Result);
			offer.OnBuy();
			offer.OnClose();
			level.Settle(30);
			Assert.Equal(40, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal(1, level.Logic.MoveCounterCondition.MovePurchaseCounter);
			Assert.Equal(5, level.Logic.MoveCounterCondition.GetRemaining());
			Assert.False(level.Logic.FailCondition.Fulfilled);
			Assert.False(level.Input.InputBlocked);

			// Without enough gold the next offer is refused and the shortfall offered in the shop.
			Assert.False(Offer("FiveMoves2", 90).Buy(null).Result);
			Assert.Equal(50, missing);
			Assert.Equal(40, economy.GetBalance(CurrencyType.Gold));

			// Out of moves again, the player leaves: the level is lost and so is a life.
			level.Logic.MoveCounterCondition.AddMoves(-5);
			level.Tap(level.Tiles[2].GameObject.WorldPosition);
			level.Settle(120);
			Assert.Equal(2, offers.Count);
			Assert.Equal(1, offers[1].MovePurchaseCounter);
			long lives = economy.GetBalance(CurrencyType.Life);
			offers[1].OnLeave();
			offers[1].OnClose();
			level.Settle(30);
			Assert.Equal(lives - 1, economy.GetBalance(CurrencyType.Life));
			level.Events.UI_ShowIAP -= showIap;
		}

		// The hammer's fake tile as its (absent) template holds it, made of the components a template gives it: a tile held
		// in place with its strike area, read through the template loader under the name the hammer asks for.
		static byte[] HammerBlastTemplate(World world)
		{
			var tile = world.CreateObject(name: "HammerBlast", options: CreateOptions.SuspendCreate);
			tile.AddComponent<RigidBody2D>().BodyType = RigidBodyType2D.Kinematic;
			var area = tile.AddComponent<CircleCollider2D>();
			area.Radius = 0.3f;
			area.IsTrigger = true;
			tile.AddComponent<Tag>().TagName = "HammerBlast";
			tile.AddComponent<HammerBlast>();
			tile.AddComponent<Tile>();
			tile.AddGameObject(name: "Mesh");
			var stream = new MemoryStream();
			using (var writer = TemplateWriter.FromStream(stream, "HammerBlast.tx"))
				writer.WriteDefaultTemplate(TObject.FromObject(tile), null);
			tile.Destroy();
			return stream.ToArray();
		}

		[Fact]
		public void TheHammerClearsTheTileItStrikesAndIsSpentAndWithoutOneIsOfferedInTheStore()
		{
			// The hammer unlocks at the third level.
			using var level = LevelScene.Load(2, null, 5, "BallRed", 10, null, ("BallRed", 0, 0), ("BallBlue", 1, 0), ("BallRed", 2, 0), ("BallGreen", 6, 0));
			var inventory = level.World.GetGlobalComponent<Inventory>();
			inventory.AddItem(new BoosterHammer(), 1);
			var template = HammerBlastTemplate(level.World);
			var openFile = TemplateManager.Default.OpenFile;
			TemplateManager.Default.OpenFile = path => path == "Templates/Tiles/HammerBlast.tx" ? new MemoryStream(template) : openFile(path);
			level.Start();
			var menus = UserInterface.Root.Instance.MenuStack;
			var hud = menus.GetMenuByType<IngameHUD>();

			Tap(hud.btnHammer);
			level.Settle(2);
			var hammer = level.Logic.HammerSkill;
			Assert.True(hammer.IsActive);
			Assert.NotNull(menus.GetMenuByType<HammerHelper>());
			// The template's reference from the blast to its strike area.
			hammer.FakeTile.GetComponent<HammerBlast>().ExplosionAreaTriggers = new List<Collider2D> { hammer.FakeTileObject.GetComponent<CircleCollider2D>() };
			var blue = level.Tiles[1];
			level.Tap(blue.GameObject.WorldPosition);
			level.Settle();
			Assert.DoesNotContain(blue, level.Level.AllTiles);
			Assert.Equal(3, level.Level.AllTiles.Count(t => !t.IsFakeTile));
			Assert.Equal(0, inventory.GetKeyValuePair("BoosterHammer").Value);
			Assert.Equal(0, (int)level.Logic.MoveCounter);
			TemplateManager.Default.OpenFile = openFile;

			// Out of hammers, the button offers one in the store.
			Tap(hud.btnHammer);
			level.Settle(30);
			Assert.False(hammer.IsActive);
			Assert.Equal(BoosterType.BoosterHammer, menus.GetMenuByType<BuyBooster>().BoosterType);
		}

		// A skill's (absent) template, made of the component a template gives it.
		static byte[] SkillTemplate<TSkill>(World world) where TSkill : Component
		{
			var skill = world.CreateObject(name: typeof(TSkill).Name, options: CreateOptions.SuspendCreate);
			skill.AddComponent<TSkill>();
			var stream = new MemoryStream();
			using (var writer = TemplateWriter.FromStream(stream, typeof(TSkill).Name + ".tx"))
				writer.WriteDefaultTemplate(TObject.FromObject(skill), null);
			skill.Destroy();
			return stream.ToArray();
		}

		// The level with the player's character (C_Mickey) and its skill, whose template the test gives.
		static LevelScene LoadWithCharacter(int moves, params (string Tag, float X, float Y)[] tiles)
		{
			var template = SkillTemplate<GenerateTileSkill>(TestApp.Start().World);
			var openFile = TemplateManager.Default.OpenFile;
			TemplateManager.Default.OpenFile = path => path == "Templates/Skills/GenerateTileSkill.tx" ? new MemoryStream(template) : openFile(path);
			try
			{
				return LevelScene.Load(null, "C_Mickey", moves, "BallRed", 10, null, tiles);
			}
			finally
			{
				TemplateManager.Default.OpenFile = openFile;
			}
		}

		[Fact]
		public void OutOfMovesTheScreenShowsAndGivingUpThereLosesALife()
		{
			using var level = LoadWithCharacter(1, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0), ("BallBlue", 5, 0));
			var economy = level.World.GetGlobalComponent<Economy>();
			SetBalance(economy, CurrencyType.Life, 5);
			level.Start();
			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			level.Settle(120);
			var screen = UserInterface.Root.Instance.MenuStack.GetMenuByType<OutOfMoves>();
			Assert.NotNull(screen);

			Tap(screen.btnClose);
			level.Settle(120);
			Assert.Null(UserInterface.Root.Instance.MenuStack.GetMenuByType<OutOfMoves>());
			Assert.True(level.Logic.IsLevelEnded);
			Assert.Equal(4, economy.GetBalance(CurrencyType.Life));
		}

		// A powerup tile's (absent) template: a tile of its tag, made of the components a template gives it.
		static byte[] TileTemplate(World world, string tag)
		{
			var tile = world.CreateObject(name: tag, options: CreateOptions.SuspendCreate);
			tile.AddComponent<RigidBody2D>().BodyType = RigidBodyType2D.Dynamic;
			tile.AddComponent<CircleCollider2D>().Radius = 0.5f;
			tile.AddComponent<Tag>().TagName = tag;
			tile.AddComponent<Tile>();
			tile.AddGameObject(name: "Mesh");
			var stream = new MemoryStream();
			using (var writer = TemplateWriter.FromStream(stream, tag + ".tx"))
				writer.WriteDefaultTemplate(TObject.FromObject(tile), null);
			tile.Destroy();
			return stream.ToArray();
		}

		[Fact]
		public void CollectedBallsChargeTheSkillWhichReplacesBallsOnTheBoard()
		{
			using var level = LoadWithCharacter(5, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0), ("BallGreen", 6, 0), ("BallYellow", 8, 0));
			// C_Mickey's skill places the rockets its skill row names.
			var rockets = new[] { "PowerupRocket", "PowerupRocketHorizontal" }.ToDictionary(tag => tag, tag => TileTemplate(level.World, tag));
			var openFile = TemplateManager.Default.OpenFile;
			TemplateManager.Default.OpenFile = path => rockets.TryGetValue(path, out var template) ? new MemoryStream(template) : openFile(path);
			// The level's charge target (a scene value), scaled by the character's charge speed.
			level.Level.GetComponent<SkillCharge>().NumTilesToChargeSkillAnyBall = 2;
			level.Start();
			var skill = level.World.GetGlobalComponent<CharacterManager>().Character.Skill;
			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			level.Settle();
			Assert.Equal(2, skill.SkillScore);
			Assert.True(skill.CanActivate());

			// What the skill button does once its (absent) charge animation has revealed it and the board has darkened.
			skill.Prepare();
			level.Settle();
			TemplateManager.Default.OpenFile = openFile;
			Assert.Equal(0, skill.SkillScore);
			// The skill (two rockets for C_Mickey) replaced two of the three balls left.
			Assert.Single(level.Level.AllTiles.Where(level.Tiles.Contains));
			Assert.Equal(rockets.Keys, level.Level.AllTiles.Where(tile => !level.Tiles.Contains(tile)).Select(tile => tile.GetComponent<Tag>().TagName).OrderBy(tag => tag));
			// The character's skill animation (absent art) ends the skill and gives input back.
			level.Events.OnSkillOver();
			Assert.Equal(CharacterSkill.CharacterSkillState.Idle, skill.State);
			Assert.False(level.Input.InputBlocked);
			// The rockets (blank art) sit under the world's root, which the world stand-in keeps after the level: they go with it.
			level.Level.AllTiles.Where(tile => !level.Tiles.Contains(tile)).ToList().ForEach(tile => tile.GameObject.Destroy());
		}

		[Fact]
		public void WinningCompletesTheLevelInTheSaveWithItsRewardsAndGivingUpFromThePauseMenuCostsALife()
		{
			Economy economy;
			LevelManager levels;
			using (var level = LevelScene.Load(1, "BallRed", 2, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0)))
			{
				var world = level.World;
				economy = world.GetGlobalComponent<Economy>();
				levels = world.GetGlobalComponent<LevelManager>();
				var save = world.GetGlobalComponent<PlayerSave>();
				int completed = levels.LevelsCompleted;
				var data = levels.CurrentLevel.Data;
				int poolGold = world.GetGlobalComponent<LevelDataTable>().RewardPools[data].Single(r => r.Id == "Gold").Amount;
				SetBalance(economy, CurrencyType.Gold, 0);
				SetBalance(economy, CurrencyType.Life, 5);
				level.Start();
				long lives = economy.GetBalance(CurrencyType.Life);
				level.Tap(level.Tiles[0].GameObject.WorldPosition);
				for (int i = 0; i < 300 && !level.Logic.VictoryCondition.Fulfilled; i++)
					TestApp.Tick();
				Assert.Equal(2, level.Goal.Progress);
				Assert.True(level.Logic.VictoryCondition.Fulfilled);
				// The player taps through the celebration.
				level.Logic.LevelEndSequence.Skip();
				level.Settle(300);
				Assert.Equal(completed + 1, levels.LevelsCompleted);
				Assert.Equal(completed + 1, (int)save.SaveData.LevelsCompleted[LevelType.Main]);
				Assert.Equal(poolGold, economy.GetBalance(CurrencyType.Gold));
				Assert.Equal(lives, economy.GetBalance(CurrencyType.Life));
				Assert.NotNull(UserInterface.Root.Instance.MenuStack.GetMenuByType<LevelCompleted>());
			}

			using (var level = LoadWithCharacter(5, ("BallRed", 0, 0), ("BallRed", 1, 0)))
			{
				int completed = levels.LevelsCompleted;
				level.Start();
				long lives = economy.GetBalance(CurrencyType.Life);
				// Paused from the HUD, the player leaves and confirms on the quit screen (it shows the player's character).
				var menus = UserInterface.Root.Instance.MenuStack;
				Tap(menus.GetMenuByType<IngameHUD>().btnPause);
				level.Settle(60);
				Tap(menus.GetMenuByType<PauseMenu>().btnLeave);
				level.Settle(60);
				Tap(menus.GetMenuByType<QuitLevel>().btnQuit);
				level.Settle(120);
				Assert.Null(menus.GetMenuByType<QuitLevel>());
				Assert.True(level.Logic.IsLevelEnded);
				Assert.Equal(lives - 1, economy.GetBalance(CurrencyType.Life));
				Assert.Equal(completed, levels.LevelsCompleted);
			}
		}
	}
}
