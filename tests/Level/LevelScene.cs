using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Game.BoardEffects;
using Game.Boosters;
using Game.Scripts.Powerups;
using Game.Components;
using Game.CharacterSkills;
using Game.DataTables;
using Game.Levels;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Game.Scripts.Shuffling;
using Game.Scripts.Shuffling.ShuffleMethods;
using Game.Scripts.Spawning;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Tests.Level
{
	// A level as its (absent) scene joins it: the level's components on one object under the world's level root, its goal
	// and fail conditions, a stage, the camera rig and the tiles as Box2D bodies; the tables come from the design workbooks.
	public class LevelScene : IDisposable
	{
		const int kTouchBegan = 1, kTouchEnded = 3;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeHost_Touch(int type, ulong id, float x, float y);

		static ulong touchId = 1000;



		System.Threading.SynchronizationContext testContext;
		Ixtarex.Engine.UI.Controls.Menu menuBelowLevel;
		public World World;
		public global::Game.Scripts.Level Level;
		public GameLogic Logic;
		public TileCollectionCondition Goal;
		public CameraComponent Camera;
		public List<Tile> Tiles = new List<Tile>();

		public EventManager Events => World.GetGlobalComponent<EventManager>();
		public InputHandler Input => World.GetGlobalComponent<InputHandler>();

		// Loads the next main level of the workbook (its scene is absent) and joins the level to the emptied level root.
		public static LevelScene Load(int moves, string goalTag, int goalAmount, params (string Tag, float X, float Y)[] tiles) =>
			Load(moves, goalTag, goalAmount, null, tiles);

		public static LevelScene Load(int moves, string goalTag, int goalAmount, Action<GameObject> joinTile, params (string Tag, float X, float Y)[] tiles) =>
			Load(null, null, null, moves, goalTag, goalAmount, joinTile, tiles);

		// The same after the given number of main levels completed (boosters and characters unlock by level), with the player's
		// selected character (its skill's template served by the test), entered as `enter` loads it (the level line's next
		// main level when null).
		public static LevelScene Load(int? levelsCompleted, string character, Func<Task> enter, int moves, string goalTag, int goalAmount, Action<GameObject> joinTile,
			params (string Tag, float X, float Y)[] tiles)
		{
			var world = TestApp.Start().World;
			// The level is started from the running game: the UI is up first, as at launch.
			for (int i = 0; i < 60 && UserInterface.Root.Instance?.Stage == null; i++)
				TestApp.Tick();
			// The test's thread is the game's thread: the game's awaits resume on its frames.
			var testContext = System.Threading.SynchronizationContext.Current;
			System.Threading.SynchronizationContext.SetSynchronizationContext(world.Context);
			world.GetGlobalComponent<PlayerSaveStorage>();
			world.GetGlobalComponent<LevelDataTable>().Reload();
			var line = world.GetGlobalComponent<LevelManager>().MainLevelLine;
			line.LevelsCompleted = levelsCompleted ?? line.LevelsCompleted;
			world.GetGlobalComponent<global::Game.Characters.CharacterManager>().SaveData.SelectedCharacter = character;
			var scene = new LevelScene { World = world, testContext = testContext, moves = moves, goalTag = goalTag, goalAmount = goalAmount, joinTile = joinTile, tileSpecs = tiles };
			UserInterface.Root.Instance.MenuStack.StackChanged += scene.MenuPushed;
			ReadTemplates();
			scene.JoinOnLoad();
			var load = enter?.Invoke() ?? world.GetGlobalComponent<LevelManager>().LoadNextLevel(LevelType.Main);
			Assert.True(TestApp.TickUntil(() => load.IsCompleted), "the level did not load");
			Assert.True(load.IsCompletedSuccessfully, load.Exception?.ToString());
			TestApp.Tick(2);
			return scene;
		}

		readonly List<Ixtarex.Engine.UI.Controls.Menu> menusPushed = new List<Ixtarex.Engine.UI.Controls.Menu>();

		void MenuPushed(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs args)
		{
			if (args.Action == Ixtarex.Engine.UI.Controls.StackAction.Push)
				menusPushed.Add(args.Menu);
		}

		int moves, goalAmount;
		string goalTag;
		Action<GameObject> joinTile;
		(string Tag, float X, float Y)[] tileSpecs;

		// The level joins the world's level root when its (absent) scene is loaded, as the scene's objects would.
		void JoinOnLoad()
		{
			EventHandler<World.LoadingEventArgs> join = null;
			join = (sender, args) =>
			{
				World.LoadedScene -= join;
				// The menu the level is entered from: leaving the level returns the stack to it.
				menuBelowLevel = UserInterface.Root.Instance.MenuStack.Top;
				Join();
			};
			World.LoadedScene += join;
		}

		// The same level's scene loaded again, as a retry reloads it: a level of its own, joined the same way.
		public LevelScene JoinNextLoad()
		{
			var scene = (LevelScene)MemberwiseClone();
			scene.Tiles = new List<Tile>();
			scene.JoinOnLoad();
			return scene;
		}

		void Join()
		{
			var world = World;
			var root = world.LevelComponents;
			var rig = root.AddGameObject(name: "CameraRig", position: new Vector3(0, 0, -20));
			rig.AddComponent<StagedCamera>();
			// The level-end slide moves the camera's great-grandparent, the rig.
			Camera = rig.AddGameObject(name: "CameraMover").AddGameObject(name: "CameraHolder").AddGameObject(name: "Camera").AddComponent<CameraComponent>();
			Camera.IsOrthogonal = true;
			Camera.Magnification = 10;
			world.MainCamera = Camera;
			// The board edges fade under the camera: two screen strips and their materials.
			var edges = Camera.GameObject.AddGameObject(name: "BoardEdgeFade", options: CreateOptions.SuspendCreate);
			var edgeFade = edges.AddComponent<BoardEdgeFade>();
			edgeFade.UpperMesh = edges.AddGameObject(name: "Upper").AddComponent<ScreenMesh>();
			edgeFade.LowerMesh = edges.AddGameObject(name: "Lower").AddComponent<ScreenMesh>();
			edgeFade.UpperMaterial = edgeFade.UpperMesh.GameObject.AddComponent<MaterialComponent>();
			edgeFade.LowerMaterial = edgeFade.LowerMesh.GameObject.AddComponent<MaterialComponent>();
			edgeFade.UpperMaterial.Material = new Material();
			edgeFade.LowerMaterial.Material = new Material();
			root.AddGameObject(name: "TopScene");

			var victory = root.AddGameObject(name: "Victory", options: CreateOptions.SuspendCreate);
			var victoryHandler = victory.AddComponent<ConditionHandler>();
			Goal = victory.AddComponent<TileCollectionCondition>();
			Goal.TileTypeToCollect = goalTag;
			Goal.TargetAmount = goalAmount;
			var fail = root.AddGameObject(name: "Fail", options: CreateOptions.SuspendCreate);
			var failHandler = fail.AddComponent<ConditionHandler>();

			var floor = root.AddGameObject(name: "Floor", position: new Vector3(0, -1, 0));
			floor.AddComponent<RigidBody2D>().BodyType = RigidBodyType2D.Static;
			floor.AddComponent<BoxCollider2D>().Size = new Vector2(60, 1);
			var safeArea = root.AddGameObject(name: "SafeTileArea");
			safeArea.AddGameObject(name: "Min", position: new Vector3(-30, -30, 0));
			safeArea.AddGameObject(name: "Max", position: new Vector3(30, 30, 0));
			var radialFade = root.AddGameObject(name: "BackgroundRadialFade");
			radialFade.AddComponent<MaterialComponent>().Material = new Material();

			var levelObject = root.AddGameObject(name: "Level", options: CreateOptions.SuspendCreate);
			// The board effects and the level's boosters and helpers come with each level's scene.
			foreach (var type in new[] { typeof(BoardEffectManager), typeof(BoardFader), typeof(TileHighlightManager), typeof(TapHint), typeof(PowerupCombinator),
				typeof(SkillChargeBooster), typeof(SkillCharge), typeof(RowClearerBooster), typeof(ColumnClearerBooster), typeof(CollectibleSpawnHandler),
				typeof(LevelEdgeMeshGenerator), Type.GetType("Game.Scripts.Stages.StageClearer, Game") })
				levelObject.AddComponent(type);
			// The rearrange booster with the ordered shuffle it reorders the board by and its shuffle animation.
			var rearrange = levelObject.AddGameObject(name: "BoardRearrangeBooster");
			rearrange.AddComponent<BoardRearrangeBooster>();
			rearrange.AddComponent<OrderedShuffle>();
			rearrange.AddComponent<MarchingShuffleAnimator>();
			// Where the character stands on the board.
			levelObject.AddGameObject(name: "character_node");
			var boosters = levelObject.AddComponent<BoosterGenerator>();
			boosters.PrelevelBoosterParent = root.AddGameObject(name: "PrelevelBoosters");
			boosters.PreLevelBoosterSlots = Enumerable.Range(1, 3).Select(i => boosters.PrelevelBoosterParent.AddGameObject(name: "Slot" + i)).ToList();
			boosters.PreLevelBoosterBlocker = root.AddGameObject(name: "PreLevelBoosterBlocker");
			boosters.EventCharacterNode = root.AddGameObject(name: "EventCharacter");
			// The merge effect the scene names: the one the VFX table pools.
			levelObject.GetComponent<PowerupCombinator>().MergeVfxTemplateFilename = "Templates/FX/fx_powerup_merge.tx";
			var fader = levelObject.AddComponent(Type.GetType("Game.BoardEffects.RadialFader, Game"));
			fader.GetType().GetProperty("BackgroundRadialFade").SetValue(fader, radialFade);
			var movement = levelObject.AddComponent<TileMovementEffect>();
			movement.EffectCurve.Add(0, 0);
			movement.EffectCurve.Add(0.5f, 1);
			Level = levelObject.AddComponent<global::Game.Scripts.Level>();
			Level.Moves = moves;
			Level.SafeTileArea = safeArea;
			Level.SkillBlockerAreas = root.AddGameObject(name: "SkillBlockerAreas");
			Logic = levelObject.AddComponent<GameLogic>();
			Logic.VictoryCondition = victoryHandler;
			Logic.FailCondition = failHandler;
			// The character carousel, off until the level intro shows it: its entries are laid out from its root along its child node.
			var carousel = levelObject.AddGameObject(name: "CharacterSelector", options: CreateOptions.SuspendCreate);
			carousel.Enabled = false;
			var selector = carousel.AddComponent<global::Game.Characters.CharacterSelector>();
			selector.CollectionSettings = carousel.AddComponent<Collection.Settings>();
			selector.CollectionSettings.Root = carousel.AddGameObject(name: "Collection");
			selector.CollectionSettings.ChildNode = selector.CollectionSettings.Root.AddGameObject(name: "ChildNode", position: new Vector3(4, 0, 0));
			selector.Camera = Camera;
			selector.CameraTarget = selector.CameraLevelEndTarget = root.AddGameObject(name: "CameraLevelEndTarget");
			Logic.CharacterSelector = selector;
			levelObject.AddComponent<Clusterizer>();
			levelObject.AddComponent<FreeBlastTapLogic>();
			levelObject.AddComponent<TileSpawner>();
			levelObject.AddComponent<RandomValidShuffle>();
			levelObject.AddComponent<MarchingShuffleAnimator>();
			levelObject.AddComponent<FailSafe>();
			levelObject.AddComponent<Rewarding>();
			levelObject.AddComponent<StagedLevel>();
			levelObject.AddGameObject(name: "Stage1").AddComponent<Stage>();

			foreach (var (tag, x, y) in tileSpecs)
			{
				var tile = root.AddGameObject(name: tag, position: new Vector3(x, y, 0), options: CreateOptions.SuspendCreate);
				tile.AddComponent<RigidBody2D>().BodyType = RigidBodyType2D.Dynamic;
				tile.AddComponent<CircleCollider2D>().Radius = 0.5f;
				tile.AddComponent<Tag>().TagName = tag;
				tile.AddGameObject(name: "Mesh");
				Tiles.Add(tile.AddComponent<Tile>());
				joinTile?.Invoke(tile);
			}

			victory.FinishCreate();
			fail.FinishCreate();
			levelObject.FinishCreate();
			carousel.FinishCreate();
			edges.FinishCreate();
			foreach (var tile in Tiles)
				tile.GameObject.FinishCreate();
		}

		static readonly Dictionary<string, byte[]> templates = new Dictionary<string, byte[]>();

		// A level template (absent) that the code loads by name: made in code of the components the template gives it and
		// read through the template loader under that name.
		public static void Serve(string path, Action<GameObject> build)
		{
			var world = TestApp.Start().World;
			var template = world.CreateObject(name: Path.GetFileNameWithoutExtension(path), options: CreateOptions.SuspendCreate);
			build(template);
			var stream = new MemoryStream();
			using (var writer = TemplateWriter.FromStream(stream, Path.GetFileName(path)))
				writer.WriteDefaultTemplate(TObject.FromObject(template), null);
			template.Destroy();
			ReadTemplates();
			templates[path] = stream.ToArray();
		}

		static bool reading;

		// The template loader reads the templates served here, and a level's scene (absent; the main scene is the
		// stand-in's) as an empty one that the level joins.
		static void ReadTemplates()
		{
			if (reading)
				return;
			reading = true;
			var openFile = TemplateManager.Default.OpenFile;
			TemplateManager.Default.OpenFile = file => templates.TryGetValue(file, out var served) ? new MemoryStream(served)
				: file.EndsWith(".level") && file != "Levels/MainMenu.level" ? new MemoryStream(System.Text.Encoding.UTF8.GetBytes("{ \"@type\": \"Ixtarex.Engine.GameObject\" }"))
				: openFile(file);
		}

		// The HUD shows the level's requirements and, once they are in place, the stages are shown and the first one set.
		public void Start(int frames = 600)
		{
			for (int i = 0; i < frames && !(Logic.IsLevelStarted && !Input.InputBlocked); i++)
				TestApp.Tick();
		}

		// A finger on the board at a world position, through the host's touch screen.
		public void Tap(Vector3 position, int holdFrames = 2)
		{
			var cam = Camera.GameObject.WorldPosition;
			float width = Math.Max(1, PlatformInfo.ScreenPixelWidth), height = Math.Max(1, PlatformInfo.ScreenPixelHeight);
			float x = (0.5f + (position.X - cam.X) / (2 * Camera.AspectRatio * Camera.Magnification)) * width;
			float y = (0.5f - (position.Y - cam.Y) / (2 * Camera.Magnification)) * height;
			var id = ++touchId;
			NativeHost_Touch(kTouchBegan, id, x, y);
			TestApp.Tick(holdFrames);
			NativeHost_Touch(kTouchEnded, id, x, y);
			TestApp.Tick();
		}

		public void Settle(int frames = 240) => TestApp.Tick(frames);

		// Back to the map, as leaving the level does: the main menu's scene pops the level's screens (HUD, level end) down
		// to the map's screen, so the next level pushes a HUD of its own, joined to that level's logic.
		public void Dispose()
		{
			// A scene load the level started (a retry's reload) ends first.
			TestApp.TickUntil(() => !global::Game.Scripts.MainMenuLogic.IsLoading);
			// The levels' tiles are under the "Tiles" objects they made at the world's root, which the world stand-in keeps
			// across level loads (a new level would collect them): they go with the level.
			foreach (var tiles in World.Root.Children.Where(child => child.Name == "Tiles").ToList())
				tiles.Destroy();
			var load = World.GetGlobalComponent<LevelManager>().LoadMainMenu();
			for (int i = 0; i < 600 && !load.IsCompleted; i++)
				TestApp.Tick();
			var menus = UserInterface.Root.Instance.MenuStack;
			if (menuBelowLevel != null)
				menus.PopAllAbove(menuBelowLevel);
			else
				menus.PopAll();
			// The engine's stack disposes the menus it pops (the HUD releases its move and skill handlers then); its
			// stand-in keeps them, so the level's popped screens are disposed here.
			menus.StackChanged -= MenuPushed;
			foreach (var menu in menusPushed.Where(menu => !menus.Contains(menu)))
				menu.Dispose();
			World.GetGlobalComponent<global::Game.Characters.CharacterManager>().SaveData.SelectedCharacter = null;
			System.Threading.SynchronizationContext.SetSynchronizationContext(testContext);
		}
	}
}
