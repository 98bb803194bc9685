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
using Game.Scripts.Stages;
using Ixtarex.Engine;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.Store;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Game.Levels;
using Game.LevelEnd;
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
			Assert.True(TestApp.TickUntil(() => level.Logic.VictoryCondition.Fulfilled), "the goal is not reached");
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
			if (tile.Name == "PowerupBomb")
				MakeBomb(tile);
		}

		static void MakeBomb(GameObject tile)
		{
			var area = tile.AddComponent<CircleCollider2D>();
			area.Radius = 1.5f;
			area.IsTrigger = true;
			tile.AddComponent<Explosive>().ExplosionAreaTriggers = new List<Collider2D> { area };
		}

		[Fact]
		public void LongChainsEarnPowerupsAndTwoAdjacentPowerupsMergeOnATap()
		{
			ServePowerupBomb();
			ServeTile("Tiles/Powerups/PowerupMegaBomb.tx", "PowerupMegaBomb", MakeBomb);
			using var level = LevelScene.Load(5, "BallRed", 10, JoinBomb,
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

			// The chain of seven leaves a bomb where it was tapped.
			level.Tap(reds[3].GameObject.WorldPosition);
			Assert.True(TestApp.TickUntil(() => reds.All(red => red.Destroyed) && !level.Input.InputBlocked), "the chain was not collected");
			var earned = Assert.Single(level.Level.AllTiles, tile => !level.Tiles.Contains(tile));
			Assert.Equal("PowerupBomb", earned.Tag);

			var combinator = level.World.GetGlobalComponent<PowerupCombinator>();
			var bombs = level.Tiles.Skip(7).ToList();
			Assert.Equal(("PowerupMegaBomb", 3), (combinator.FindComboData(bombs[0], bombs[1]).Item1.Result, combinator.FindComboData(bombs[1], bombs[0]).Item2));
			Tile combo = null;
			level.Events.OnComboSpawned += tile => combo = tile;
			level.Tap(bombs[0].GameObject.WorldPosition);
			// The merge effect's end puts the combo in their place, which goes off at once.
			Assert.True(TestApp.TickUntil(() => combo != null && !combinator.IsMerging && !level.Input.InputBlocked), "the merge did not end");
			Assert.Equal("PowerupMegaBomb", combo?.Tag);
			Assert.All(bombs, bomb => Assert.DoesNotContain(bomb, level.Level.AllTiles));
			Assert.Equal(2, (int)level.Logic.MoveCounter);
		}
	
		[Fact]
		public void ABombSparesTheTileInAWallsShadowAndClearsTheOneBesideIt()
		{
			// The tiles hold their places; the blue wall's shadow from the bomb is as wide as the whole round tile.
			using var level = LevelScene.Load(5, "BallRed", 10, tile =>
			{
				tile.GetComponent<RigidBody2D>().BodyType = RigidBodyType2D.Static;
				if (tile.Name == "PowerupBomb")
				{
					MakeBomb(tile);
					((CircleCollider2D)tile.GetComponent<Explosive>().ExplosionAreaTriggers[0]).Radius = 3;
				}
				tile.GetComponent<Tile>().IsBlockingExplosion = tile.Name == "BallBlue";
			}, ("PowerupBomb", 0, 0), ("BallBlue", 1, 0), ("BallGreen", 2, 1), ("BallYellow", 0, 2));
			level.Start();
			var (shadowed, beside) = (level.Tiles[2], level.Tiles[3]);

			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			Assert.True(TestApp.TickUntil(() => !level.Level.AllTiles.Contains(beside) && !level.Input.InputBlocked), "the bomb did not go off");
			Assert.Contains(shadowed, level.Level.AllTiles);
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

		// The server's remote config as the login delivers it (Data/Server/hestia_config.json): the offline store's items.
		static void ApplyServerConfig()
		{
			var config = File.ReadAllText(Path.Combine(TestApp.DataPath, "Server", "hestia_config.json"));
			Tests.Save.SaveTests.Deliver(ENetworkMessageType.HESTIA_CONFIG, new JObject { ["config"] = config, ["slot"] = 0, ["forced"] = true });
			TestApp.Start().World.GetGlobalComponent<EasyOnlineComponent>().ApplyHestiaConfig(true);
			TestApp.Tick(3);
		}

		static void SetBalance(Economy economy, CurrencyType currency, long amount) => economy.Gain(currency, amount - economy.GetBalance(currency));

		// A finger on a control, as the host's `tap` gives it: down, up, tap.
		static void Tap(InteractiveObject button)
		{
			button.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true, 0, true));
			button.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, 0, true));
			button.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true, 0, true));
		}

		// Three columns of two pairs each: every tap on a pair is a move, and the goal's red balls are never there.
		static readonly (string, float, float)[] Pairs = new[] { -4.5f, 0f, 4.5f }.SelectMany((x, i) => new[] { "BallBlue", "BallBlue", "BallGreen", "BallGreen" }
			.Select((tag, row) => (i == 1 && tag == "BallBlue" ? "BallYellow" : tag, x, (float)row))).ToArray();

		static T WaitForMenu<T>() where T : class
		{
			Assert.True(TestApp.TickUntil(() => UserInterface.Root.Instance.MenuStack.Top is T), typeof(T).Name + " not shown");
			return UserInterface.Root.Instance.MenuStack.Top as T;
		}

		[Fact]
		public void OutOfMovesGoldBuysTheStoresFiveMovesAndTheNextOfferWithoutEnoughGoldIsSentToTheShop()
		{
			ApplyServerConfig();
			using var level = LoadWithCharacter(1, Pairs);
			var economy = level.World.GetGlobalComponent<Economy>();
			SetBalance(economy, CurrencyType.Gold, 100);
			level.Start();

			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			var offer = WaitForMenu<OutOfMoves>();
			Assert.True(level.Logic.FailCondition.Fulfilled);
			// The first offer is the store's FiveMoves1: five moves for 90 gold.
			Tap(offer.btnBuy);
			level.Settle(60);
			Assert.Equal(10, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal(1, level.Logic.MoveCounterCondition.MovePurchaseCounter);
			Assert.Equal(5, level.Logic.MoveCounterCondition.GetRemaining());
			Assert.False(level.Logic.FailCondition.Fulfilled);
			Assert.Null(UserInterface.Root.Instance.MenuStack.GetMenuByType<OutOfMoves>());
			Assert.False(level.Input.InputBlocked);

			foreach (var pair in new[] { 4, 8, 2, 6, 10 })
			{
				int moves = level.Logic.MoveCounter;
				Assert.True(TestApp.TickUntil(() => !level.Input.InputBlocked));
				level.Tap(level.Tiles[pair].GameObject.WorldPosition);
				Assert.True(TestApp.TickUntil(() => level.Logic.MoveCounter == moves + 1), "no move");
			}
			// The next offer (FiveMoves2, 150 gold) is refused: the shop is asked for the 140 gold missing.
			offer = WaitForMenu<OutOfMoves>();
			var showShop = level.Events.UI_ShowIAP;
			long missing = 0;
			level.Events.UI_ShowIAP = (completion, amount) => { missing = amount; completion.SetResult(false); };
			try
			{
				Tap(offer.btnBuy);
				level.Settle(30);
			}
			finally
			{
				level.Events.UI_ShowIAP = showShop;
			}
			Assert.Equal(140, missing);
			Assert.Equal(10, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal(1, level.Logic.MoveCounterCondition.MovePurchaseCounter);
			Assert.Same(offer, UserInterface.Root.Instance.MenuStack.Top);
		}

		// The hammer's fake tile as its (absent) template holds it: a tile held in place with its strike area, under the name
		// the hammer asks for.
		static void ServeHammerBlast() => LevelScene.Serve("Templates/Tiles/HammerBlast.tx", tile =>
		{
			tile.AddComponent<RigidBody2D>().BodyType = RigidBodyType2D.Kinematic;
			var area = tile.AddComponent<CircleCollider2D>();
			area.Radius = 0.3f;
			area.IsTrigger = true;
			tile.AddComponent<Tag>().TagName = "HammerBlast";
			tile.AddComponent<HammerBlast>();
			tile.AddComponent<Tile>();
			tile.AddGameObject(name: "Mesh");
		});

		// A tile as its (absent) template holds it, under the name the item table gives it.
		static void ServeTile(string path, string tag, Action<GameObject> join) => LevelScene.Serve(path, tile =>
		{
			tile.AddComponent<RigidBody2D>().BodyType = RigidBodyType2D.Dynamic;
			tile.AddComponent<CircleCollider2D>().Radius = 0.5f;
			tile.AddComponent<Tag>().TagName = tag;
			tile.AddGameObject(name: "Mesh");
			tile.AddComponent<Tile>();
			join?.Invoke(tile);
		});

		static void ServePowerupBomb() => ServeTile("Tiles/Powerups/PowerupBomb.tx", "PowerupBomb", MakeBomb);

		// The map's screen as the splash's start button shows it, over the main scene's map.
		static MainMenu ShowTheMap()
		{
			var logic = TestApp.Start().World.GetGlobalComponent<MainMenuLogic>();
			Assert.True(TestApp.TickUntil(() => logic.Map?.Destroyed == false), "no map");
			var menus = UserInterface.Root.Instance.MenuStack;
			menus.PopAllAbove(typeof(Splash));
			var map = (MainMenu)menus.Switch(new MainMenu { Visible = false });
			Assert.True(TestApp.TickUntil(() => menus.Top == map && map.Visible && map.MouseEnabled && logic.Map.CurrentLocation != null), "the map's screen is not shown");
			return map;
		}

		// The map's start button: the level line's next level loads, done once every reaction to the load has run.
		static Task TapStart(MainMenu map)
		{
			var loaded = new TaskCompletionSource<bool>();
			var world = TestApp.Start().World;
			world.GetGlobalComponent<LevelManager>().SceneLoaded += (sender, args) => world.Context.Post(_ => loaded.TrySetResult(args.LevelInfo != null), null);
			Tap(map.btnStart);
			// Once, the first start reminds of the postponed events' content: the player cancels it and starts again.
			var menus = UserInterface.Root.Instance.MenuStack;
			if (TestApp.TickUntil(() => loaded.Task.IsCompleted || menus.Top is DownloadContent, 5) && menus.Top is DownloadContent reminder)
			{
				Tap(reminder.panel.btnCancel);
				Assert.True(TestApp.TickUntil(() => menus.Top == map && map.MouseEnabled), "the reminder did not close");
				Tap(map.btnStart);
			}
			return loaded.Task;
		}

		[Fact]
		public void TheMapsStartButtonEntersTheNextLevelWhosePreLevelScreenPlacesTheChosenBoosterOnTheBoard()
		{
			ServePowerupBomb();
			LevelScene.Serve("Templates/Skills/GenerateTileSkill.tx", skill => skill.AddComponent<GenerateTileSkill>());
			Inventory inventory = null;
			Task enter()
			{
				var map = ShowTheMap();
				// The player has the first character and holds a bomb.
				var world = TestApp.Start().World;
				inventory = world.GetGlobalComponent<Inventory>();
				inventory.AddItem(world.GetGlobalComponent<CharacterDataTable>().Characters["C_Mickey"], 1);
				inventory.AddItem(new BoosterBomb(), 1);
				return TapStart(map);
			}
			using (var level = LevelScene.Load(2, "C_Mickey", enter, 5, "BallRed", 10, null, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0), ("BallGreen", 6, 0)))
			{
				var menus = UserInterface.Root.Instance.MenuStack;
				Assert.Equal("Levels/Level_003", level.World.GetGlobalComponent<LevelManager>().CurrentLevel.Data.Id);
				Assert.True(TestApp.TickUntil(() => menus.Top is LevelIntro, 5), "no pre-level screen");
				var intro = (LevelIntro)menus.Top;
				level.Settle(120);
				Tap(intro.boosterBomb);
				Assert.Equal(new[] { BoosterType.BoosterBomb }, level.World.GetGlobalComponent<PlayerSave>().PreLevelBoosters);
				Tap(intro.btnStart);
				level.Start();
				Assert.True(level.Logic.IsLevelStarted);
				Assert.Null(menus.GetMenuByType<LevelIntro>());
				Assert.Single(level.Level.AllTiles, tile => tile.Tag == "PowerupBomb");
				Assert.Equal(0, inventory.GetKeyValuePair("BoosterBomb").Value);
				Assert.Empty(level.World.GetGlobalComponent<PlayerSave>().PreLevelBoosters);
			}
			UserInterface.Root.Instance.MenuStack.Remove(typeof(MainMenu));
		}

		[Fact]
		public void TheHammerClearsTheTileItStrikesAndIsSpentAndWithoutOneIsOfferedInTheStore()
		{
			// The hammer unlocks at the third level.
			using var level = LevelScene.Load(2, null, null, 5, "BallRed", 10, null, ("BallRed", 0, 0), ("BallBlue", 1, 0), ("BallRed", 2, 0), ("BallGreen", 6, 0));
			var inventory = level.World.GetGlobalComponent<Inventory>();
			inventory.AddItem(new BoosterHammer(), 1);
			ServeHammerBlast();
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

			// Out of hammers, the button offers one in the store.
			Tap(hud.btnHammer);
			level.Settle(30);
			Assert.False(hammer.IsActive);
			Assert.Equal(BoosterType.BoosterHammer, menus.GetMenuByType<BuyBooster>().BoosterType);
		}

		[Fact]
		public void TheRearrangeBoosterFromTheHudReordersTheBoardWhereTheFingerIsAndIsSpent()
		{
			// The rearrange booster unlocks at the third level.
			using var level = LevelScene.Load(2, null, null, 5, "BallRed", 10, null,
				("BallRed", 0, 0), ("BallBlue", 1, 0), ("BallRed", 2, 0), ("BallBlue", 3, 0), ("BallGreen", 4, 0), ("BallRed", 5, 0));
			var inventory = level.World.GetGlobalComponent<Inventory>();
			inventory.AddItem(new BoosterRearrange(), 1);
			level.Start();
			var before = level.Tiles.Select(tile => Math.Round(tile.GameObject.WorldPosition.X)).ToList();

			Tap(UserInterface.Root.Instance.MenuStack.GetMenuByType<IngameHUD>().btnBoardRearrange);
			WaitForMenu<BoardRearrangeHelper>();
			level.Tap(level.Tiles[2].GameObject.WorldPosition);
			// The wand's animation (blank art) ends the rearrangement; the tiles march to their new places.
			Assert.True(TestApp.TickUntil(() => !level.Level.GameObject.GetChildByName("BoardRearrangeBooster").GetComponent<BoardRearrangeBooster>().IsActive && !level.Input.InputBlocked), "the board was not rearranged");
			level.Settle();
			Assert.Equal(0, inventory.GetKeyValuePair("BoosterRearrange").Value);
			Assert.Equal(0, (int)level.Logic.MoveCounter);
			Assert.Equal(6, level.Level.AllTiles.Count);
			// The same places, other balls in them.
			var after = level.Tiles.Select(tile => Math.Round(tile.GameObject.WorldPosition.X)).ToList();
			Assert.Equal(before.OrderBy(x => x), after.OrderBy(x => x));
			Assert.NotEqual(before, after);
			Assert.Null(UserInterface.Root.Instance.MenuStack.GetMenuByType<BoardRearrangeHelper>());
		}

		// The level with the player's character (C_Mickey) and its skill, whose (absent) template holds the skill's component.
		static LevelScene LoadWithCharacter(int moves, params (string Tag, float X, float Y)[] tiles) => LoadWithCharacter(null, moves, 10, tiles);

		static LevelScene LoadWithCharacter(int? levelsCompleted, int moves, int reds, params (string Tag, float X, float Y)[] tiles)
		{
			LevelScene.Serve("Templates/Skills/GenerateTileSkill.tx", skill => skill.AddComponent<GenerateTileSkill>());
			return LevelScene.Load(levelsCompleted, "C_Mickey", null, moves, "BallRed", reds, null, tiles);
		}

		[Fact]
		public void GivingUpOutOfMovesLosesALifeAndTheLevelIsLoadedAgainForARetry()
		{
			using var level = LoadWithCharacter(1, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0), ("BallBlue", 5, 0));
			var economy = level.World.GetGlobalComponent<Economy>();
			SetBalance(economy, CurrencyType.Life, 5);
			level.Start();
			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			var screen = WaitForMenu<OutOfMoves>();

			var path = level.World.CurrentLevelPath;
			var retry = level.JoinNextLoad();
			Tap(screen.btnClose);
			Assert.True(TestApp.TickUntil(() => retry.Level != null), "the level was not loaded again");
			Assert.True(level.Logic.IsLevelEnded);
			Assert.True(TestApp.TickUntil(() => economy.GetBalance(CurrencyType.Life) == 4), "no life lost");
			Assert.Equal(path, level.World.CurrentLevelPath);
			// The reloaded level knows it is a retry; it starts again with its moves.
			Assert.True(TestApp.TickUntil(() => !MainMenuLogic.IsLoading));
			Assert.True(retry.Logic.Retrying);
			retry.Start();
			Assert.True(retry.Logic.IsLevelStarted);
			Assert.Equal(1, retry.Logic.MoveCounterCondition.GetRemaining());
		}

		[Fact]
		public void CollectedBallsChargeTheSkillWhichReplacesBallsOnTheBoard()
		{
			using var level = LoadWithCharacter(5, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0), ("BallGreen", 6, 0), ("BallYellow", 8, 0));
			// C_Mickey's skill places the rockets its skill row names.
			var rockets = new[] { "PowerupRocket", "PowerupRocketHorizontal" };
			foreach (var rocket in rockets)
				ServeTile($"Tiles/Powerups/{rocket}.tx", rocket, null);
			// The level's charge target (a scene value), scaled by the character's charge speed.
			level.Level.GetComponent<SkillCharge>().NumTilesToChargeSkillAnyBall = 2;
			level.Start();
			var skill = level.World.GetGlobalComponent<CharacterManager>().Character.Skill;
			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			level.Settle();
			Assert.Equal(2, skill.SkillScore);

			// The HUD's skill button, revealed once charged; the character's skill clip (blank art) prepares the skill and its end
			// gives input back.
			var display = UserInterface.Root.Instance.MenuStack.GetMenuByType<IngameHUD>().skillDisplay;
			Assert.True(TestApp.TickUntil(() => display.Visible && display.btnSkill.Visible), "the skill button is not shown");
			Tap(display.btnSkill);
			Assert.True(TestApp.TickUntil(() => skill.SkillScore == 0 && skill.State == CharacterSkill.CharacterSkillState.Idle && !level.Input.InputBlocked), "the skill did not run to its end");
			level.Settle();
			// The skill (two rockets for C_Mickey) replaced two of the three balls left.
			Assert.Single(level.Level.AllTiles.Where(level.Tiles.Contains));
			Assert.Equal(rockets, level.Level.AllTiles.Where(tile => !level.Tiles.Contains(tile)).Select(tile => tile.GetComponent<Tag>().TagName).OrderBy(tag => tag));
		}

		// The level-end bombing as its (absent) template holds it: a bomb for every three moves left, the rest rockets, each
		// flown in on the blank flyer.
		static void ServeLevelEndBombing() => LevelScene.Serve("Templates/LevelEndBombing.tx", bombing =>
		{
			var component = bombing.AddComponent<LevelEndBombing>();
			component.BombMoveCost = 3;
			component.FlyerTemplateName = "Templates/Flyers/Flyer_Blank.tx";
			component.BombTemplateName = "Tiles/Powerups/PowerupBomb.tx";
			component.RocketTemplateName = "Tiles/Powerups/PowerupRocket.tx";
			component.DispenseTimeOffset = component.ExplodeTimeOffset = Time.FromSeconds(0.1f);
			component.FlyDuration = Time.FromSeconds(0.3f);
		});

		[Fact]
		public void WinningRunsTheLevelEndToTheCompletedScreenWithTheLevelAndItsRewardsSaved()
		{
			ServeLevelEndBombing();
			ServePowerupBomb();
			// The second main level, two red balls to collect.
			using var level = LoadWithCharacter(1, 5, 2, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0));
			var world = level.World;
			var economy = world.GetGlobalComponent<Economy>();
			var levels = world.GetGlobalComponent<LevelManager>();
			var save = world.GetGlobalComponent<PlayerSave>();
			int completed = levels.LevelsCompleted;
			int poolGold = world.GetGlobalComponent<LevelDataTable>().RewardPools[levels.CurrentLevel.Data].Single(r => r.Id == "Gold").Amount;
			SetBalance(economy, CurrencyType.Gold, 0);
			SetBalance(economy, CurrencyType.Life, 5);
			bool rewardsShown = false;
			level.Events.OnShowRewardsAnimationCompleted += () => rewardsShown = true;
			level.Start();
			level.Tap(level.Tiles[0].GameObject.WorldPosition);

			var screen = WaitForMenu<LevelCompleted>();
			Assert.True(level.Logic.VictoryCondition.Fulfilled);
			Assert.True(TestApp.TickUntil(() => levels.LevelsCompleted == completed + 1), "the level is not completed");
			Assert.Equal(completed + 1, (int)save.SaveData.LevelsCompleted[LevelType.Main]);
			Assert.Equal(poolGold, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal(5, economy.GetBalance(CurrencyType.Life));
			// Of the four moves left, the level-end bombing spent three on a bomb for the one ball left.
			Assert.Equal(1, level.Logic.MoveCounterCondition.GetRemaining());
			// Once the rewards are shown, the player taps back to the map.
			Assert.True(TestApp.TickUntil(() => rewardsShown), "the rewards were not shown");
			Tap(screen);
			Assert.True(TestApp.TickUntil(() => levels.IsInMainMenu), "the completed screen did not lead back to the map");

		}

		[Fact]
		public void GivingUpFromThePauseMenuCostsALife()
		{
			using var level = LoadWithCharacter(5, ("BallRed", 0, 0), ("BallRed", 1, 0));
			var economy = level.World.GetGlobalComponent<Economy>();
			var levels = level.World.GetGlobalComponent<LevelManager>();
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

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeHost_AppEvent(int which);

		[Fact]
		public void AWonLevelLeftForTheBackgroundAndResumedLeavesNoSessionToReportAgain()
		{
			ServeLevelEndBombing();
			ServePowerupBomb();
			using var level = LoadWithCharacter(1, 5, 2, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 4, 0));
			var storage = level.World.GetLocalStorage();
			bool rewardsShown = false;
			level.Events.OnShowRewardsAnimationCompleted += () => rewardsShown = true;
			level.Start();
			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			var screen = WaitForMenu<LevelCompleted>();
			Assert.True(TestApp.TickUntil(() => rewardsShown), "the rewards were not shown");
			// The won level's session was reported and its record removed; on the completed screen the player leaves the app and comes back.
			Assert.False(storage.HasMember("LevelTrackingData"));
			foreach (var appEvent in new[] { 0, 1 })
			{
				NativeHost_AppEvent(appEvent);
				TestApp.Tick(2);
			}
			Assert.False(storage.HasMember("LevelTrackingData"));
			Tap(screen);
			Assert.True(TestApp.TickUntil(() => level.World.GetGlobalComponent<LevelManager>().IsInMainMenu), "the completed screen did not lead back to the map");
		}

		[Fact]
		public void ARepaintWithNoBallLeftToRepaintLeavesTheBoardPlayable()
		{
			using var level = LevelScene.Load(5, "BallRed", 3, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallRed", 2, 0));
			level.Start();
			// The level's colour mixer repaints balls red, and every ball on the board is red already.
			var repainter = level.Level.GameObject.AddComponent<global::Game.Scripts.ColorMixerLevelMechanic.Repainter>();
			repainter.BallColor = global::Game.Utils.BallColorUtils.BallColor.Red;
			repainter.TargetBallCount = 2;
			repainter.Repaint();
			level.Settle(30);
			Assert.False(level.Input.InputBlocked);
		}

		[Fact]
		public void ALevelWhoseStagesAreNotPreviewedStartsAtItsFirstStage()
		{
			using var level = LevelScene.Load(5, "BallRed", 3, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallRed", 2, 0));
			var staged = level.World.GetGlobalComponent<StagedLevel>();
			foreach (var stage in staged.Stages)
				stage.ShowOnPreview = false;
			level.Start();
			Assert.True(level.Logic.IsLevelStarted && !level.Input.InputBlocked, "the level did not start");
			Assert.Same(staged.Stages[0], staged.CurrentStage);
			Assert.False(level.Level.Frozen);
		}

		[Fact]
		public void ABasketTellsItsListenersWhenTilesStartFlyingToALidAndWhenTheyHaveLanded()
		{
			global::Game.Scripts.BasketWithBerriesMechanic.BasketWithBerries basket = null;
			// The basket's tile with its two lids' conditions, as its (absent) template joins them: red balls for the left lid,
			// a yellow one for the right.
			using var level = LevelScene.Load(5, "BallBlue", 1, tile =>
			{
				if (tile.Name != "BallBlue")
					return;
				var left = tile.AddComponent<global::Game.Scripts.Conditions.TileCollectionCondition>();
				(left.TileTypeToCollect, left.TargetAmount) = ("BallRed", 2);
				var right = tile.AddComponent<global::Game.Scripts.Conditions.TileCollectionCondition>();
				(right.TileTypeToCollect, right.TargetAmount) = ("BallYellow", 1);
				basket = tile.AddComponent<global::Game.Scripts.BasketWithBerriesMechanic.BasketWithBerries>();
				basket.FulfillObserver = new global::Game.Scripts.BasketWithBerriesMechanic.BasketWithBerriesComponents.FulfillObserver { LeftCondition = left, RightCondition = right };
				basket.Collector = new global::Game.Scripts.BasketWithBerriesMechanic.BasketWithBerriesComponents.Collector { Tile = tile.GetComponent<Tile>() };
				basket.AnimationController = new global::Game.Scripts.BasketWithBerriesMechanic.BasketWithBerriesComponents.AnimationController();
			}, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallBlue", 6, 0));
			level.Start();
			var heard = new List<bool>();
			((global::Game.BoardElements.IBoardActivity)basket).OnExecutingChanged += (sender, args) => heard.Add(basket.IsExecuting);

			level.Tap(level.Tiles[0].GameObject.WorldPosition);
			Assert.True(TestApp.TickUntil(() => basket.FulfillObserver.LeftCondition.Fulfilled && !basket.IsExecuting), "the red balls did not reach the lid");
			level.Settle(2);
			Assert.Equal(new[] { true, false }, heard);
		}

		[Fact]
		public void AnObstacleHeldStillForItsHitEffectFallsAgainWhenTheEffectsClipEnds()
		{
			global::Game.Scripts.Destructible.DestructibleItem obstacle = null;
			// An obstacle of two hits as its (absent) template holds it, waiting for its hit effect.
			using var level = LevelScene.Load(5, "BallRed", 3, tile =>
			{
				if (tile.Name != "BallBlue")
					return;
				obstacle = (global::Game.Scripts.Destructible.DestructibleItem)tile.AddComponent(Type.GetType("Game.Scripts.Destructible.MeshChangingDestructibleItem, Game"));
				obstacle.CurrentHealth = 2;
				obstacle.WaitForHitVfx = true;
			}, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallRed", 2, 0), ("BallBlue", 6, 0));
			level.Start();
			var body = obstacle.GetComponent<Tile>().RigidBody;

			// The hit effect as the tile's collecting hands it over: its clip raises its own events before the clip's end.
			var effect = level.World.LevelComponents.AddGameObject(name: "HitVfx");
			effect.AddComponent<EmbeddedAnimatorComponent>();
			obstacle.ChangeBodyForVfxDuration(effect);
			Assert.Equal(RigidBodyType2D.Static, body.BodyType);
			level.Settle(5);
			Assert.Equal(RigidBodyType2D.Dynamic, body.BodyType);
		}

		[Fact]
		public void ASpecialSpawnerWithoutItsIconMeshIsTurnedOff()
		{
			using var level = LevelScene.Load(5, "BallRed", 3, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallRed", 2, 0));
			// A special spawner as the level's (absent) scene holds it, with its icon mesh left unset.
			var node = level.World.LevelComponents.AddGameObject(name: "SpecialSpawner", position: new Vector3(0, 8, 0), options: CreateOptions.SuspendCreate);
			var point = node.AddComponent<global::Game.Scripts.Spawning.SpawningPoint>();
			point.Collider = node.AddComponent<BoxCollider2D>();
			point.Collider.IsTrigger = true;
			var spawner = node.AddComponent<global::Game.Scripts.Spawning.SpecialSpawner>();
			spawner.MeshController = new global::Game.Scripts.Spawning.SpecialSpawnerSubComponents.MeshController
			{
				NameProvider = node, SpawningPoint = point, RotateMesh = node.AddGameObject(name: "Rotate"),
				LabelTile = node.AddComponent<global::Game.Labels.LabelTile>()
			};
			spawner.AnimationController = new global::Game.Scripts.Spawning.SpecialSpawnerSubComponents.AnimationController { Animator = node.AddComponent<EmbeddedAnimatorComponent>() };
			spawner.Observer = new global::Game.Scripts.Spawning.SpecialSpawnerSubComponents.Observer { SpawningPoint = point };
			node.FinishCreate();
			Assert.False(spawner.Enabled);
		}

		[Fact]
		public void ACritterWhoseNextStumpVanishesDuringTheHopGoesWithItAndItsOldStumpIsDestroyed()
		{
			var stubs = new List<global::Game.Scripts.Beaver.Stub>();
			// Two stumps as their (absent) templates hold them, the first carrying the critter.
			using var level = LevelScene.Load(5, "BallRed", 3, tile =>
			{
				if (tile.Name != "BallBlue")
					return;
				var stub = tile.AddComponent<global::Game.Scripts.Beaver.Stub>();
				stub.Number = stubs.Count;
				stubs.Add(stub);
				tile.AddComponent<EmbeddedAnimatorComponent>();
				tile.AddComponent<global::Game.Scripts.AnimationActivator>().ActivationTable["destroy"] = "destroy";
			}, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallRed", 2, 0), ("BallBlue", 4, 0), ("BallBlue", 6, 0));
			level.Start();
			var critter = level.World.LevelComponents.AddGameObject(name: "Beaver", options: CreateOptions.SuspendCreate);
			critter.AddComponent<global::Game.Scripts.Beaver.BeaverAnimator>().Animator = critter.AddComponent<EmbeddedAnimatorComponent>();
			var beaver = critter.AddComponent<global::Game.Scripts.Beaver.Beaver>();
			(beaver.JumpDelay, beaver.JumpTime) = (100, 100);
			critter.FinishCreate();
			beaver.CurrentStubGameObject = stubs[0].GameObject;
			stubs[0].Tile.Attach(beaver);
			var (oldStump, target) = (stubs[0].Tile, stubs[1].Tile);
			var discarded = new List<Tile>();
			level.Events.OnTileDiscarded += discarded.Add;

			// The first stump is hit as its tile's collecting hits it, and the hop's target goes during the hop's delay.
			stubs[0].Hit(default);
			level.Level.SilentDiscardTile(target);
			// The delay runs in real time, over frames.
			int failed = 0;
			for (int i = 0; i < 60; i++, System.Threading.Thread.Sleep(5))
				failed += TestApp.Tick();
			Assert.Equal(0, failed);
			Assert.True(critter.IsDisposed());
			Assert.Equal(new[] { target, oldStump }, discarded);
		}
	}
}
