/*
 * Tests game behaviour on a started test app: the systems it creates, cluster selection rules,
 * level lines, reward routing, input events, transitions, the grayout eraser and position easing.
 * Most tests call TestApp.Start, then build objects in its world, assert, and destroy what they
 * made so later tests don't find it. Input tests take the global InputHandler after two frames and
 * remove their handlers in finally blocks.
 */
using System.Collections.Generic;
using Game;
using Game.Components;
using Game.Levels;
using Game.Rewards;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Game.Systems;
using Game.Utils;
using Game.Utils.Transitioning;
using Ixtarex.Engine;
using Xunit;

namespace Tests.Game
{
	public class GameTests
	{
		[Fact]
		public void StartCreatesTheGameSystems()
		{
			var app = TestApp.Start();
			Assert.Contains(ComponentAssemblies.GameAssemblies, a => a == typeof(DlcManager).Assembly);
			Assert.NotNull(app.GetSystem<VersionManager>());
			Assert.NotNull(app.GetSystem<PointcutManager>());
			Assert.NotNull(app.GetSystem<DlcManager>());
		}

		[Fact]
		public void OnlyTappedClustersOfTwoTilesOrSkillClustersAreSelections()
		{
			var world = TestApp.Start().World;
			var tiles = new[] { world.CreateObject(name: "tile1").AddComponent<Tile>(), world.CreateObject(name: "tile2").AddComponent<Tile>() };
			// Builds a cluster of the given provider type from the first count tiles, so count
			// must stay between 0 and 2, the length of tiles.
			Cluster Of(ClusterProviderType type, int count)
			{
				var cluster = new Cluster(Time.Zero, type);
				for (int i = 0; i < count; i++)
					cluster.AddElement(new ClusterElement { Tile = tiles[i] });
				return cluster;
			}
			var clusterizer = new Clusterizer();

			// A user cluster is a selection only with two tiles, a powerup cluster never is, and a
			// skill-clusterizer cluster is one even when empty.
			Assert.True(clusterizer.IsValidSelectionCluster(Of(ClusterProviderType.User, 2)));
			Assert.False(clusterizer.IsValidSelectionCluster(Of(ClusterProviderType.User, 1)));
			Assert.False(clusterizer.IsValidSelectionCluster(Of(ClusterProviderType.Powerup, 2)));
			Assert.True(clusterizer.IsValidSelectionCluster(Of(ClusterProviderType.SkillClusterizer, 0)));
			// One sensitive tile is enough to make the same user pair invalid.
			tiles[1].IsSensitive = true;
			Assert.False(clusterizer.IsValidSelectionCluster(Of(ClusterProviderType.User, 2)));
			// The tiles are destroyed so they don't stay in the world for later tests.
			foreach (var tile in tiles)
				tile.GameObject.Destroy();
		}

		[Fact]
		public void LevelTypesWithoutALineHaveNoLevels()
		{
			var levels = TestApp.Start().World.GetGlobalComponent<LevelManager>();
			// Bonus has no level line: the count is 0 and asking for its next level throws instead
			// of returning null.
			Assert.Equal(0, levels.AvailableLevelCount(LevelType.Bonus));
			Assert.Throws<KeyNotFoundException>(() => levels.GetNextLevelData(LevelType.Bonus));
		}

		record Sticker(string Id) : IReward;

		/// <summary>
		/// A reward manager placed in the world for the facade to find. Parse claims only names
		/// starting with "Sticker", and Add counts per id, returning false for any other reward
		/// type.
		/// </summary>
		class Stickers : Component, IRewardManager
		{
			public readonly Dictionary<string, int> Amounts = new Dictionary<string, int>();
			public IReward Parse(string rewardName) => rewardName.StartsWith("Sticker") ? new Sticker(rewardName) : null;
			public bool Add(IReward reward, int amount = 1)
			{
				if (!(reward is Sticker))
					return false;
				// GetValueOrDefault gives 0 on the first add, so adding "StickerCat" with 3 stores
				// 3.
				Amounts[reward.Id] = Amounts.GetValueOrDefault(reward.Id) + amount;
				return true;
			}
		}

		[Fact]
		public void RewardFacadeRoutesRewardsToTheGameRewardManagers()
		{
			var world = TestApp.Start().World;
			var stickers = world.CreateObject(name: "stickers").AddComponent<Stickers>();
			var rewards = world.CreateObject(name: "rewards").AddComponent<RewardFacade>();

			Assert.Equal("StickerCat", rewards.Parse("StickerCatTutorial").Id);
			// No manager parses this name, so the facade returns null.
			Assert.Null(rewards.Parse("NoSuchReward"));
			rewards.Add("StickerCat", 3);
			Assert.Equal(3, stickers.Amounts["StickerCat"]);
			stickers.GameObject.Destroy();
			rewards.GameObject.Destroy();
		}

		// Input as the host dispatches it through InputManager to the game's InputHandler.
		static InputHandler StartedInputHandler()
		{
			var input = TestApp.Start().World.GetGlobalComponent<InputHandler>();
			// Two frames run after start before the handler is returned, and input is dispatched
			// only after them.
			TestApp.Tick(2);
			return input;
		}

		[Fact]
		public void OnlyTheBackKeyNotALeftClickRaisesTheBackKeyEvent()
		{
			var input = StartedInputHandler();
			int backs = 0;
			System.Action onBack = () => backs++;
			input.OnBackKeyReleased += onBack;
			try
			{
				// A left-button press alone must leave the count at 0.
				InputManager.Dispatch(new MouseEvent { type = InputManager.InputEventType.IET_MOUSE_BUTTON_DOWN, button = InputManager.MouseButton.MOUSE_LEFT_BUTTON });
				Assert.Equal(0, backs);
				// The event is raised on release, so one down and one up give exactly 1.
				InputManager.Dispatch(new KeyboardEvent { type = InputManager.InputEventType.IET_BUTTON_DOWN, key = InputManager.Key.KEY_BACK });
				InputManager.Dispatch(new KeyboardEvent { type = InputManager.InputEventType.IET_BUTTON_UP, key = InputManager.Key.KEY_BACK });
				Assert.Equal(1, backs);
			}
			finally
			{
				// Removed in finally so a failed assert leaves no handler on the shared
				// InputHandler.
				input.OnBackKeyReleased -= onBack;
			}
		}

		[Fact]
		public void AHandlerAddedAfterTheStartHearsThatInputIsAvailableAgain()
		{
			var input = StartedInputHandler();
			int available = 0;
			System.Action onAvailable = () => available++;
			input.OnInputAvailable += onAvailable;
			try
			{
				// Disposing the block unblocks input and raises OnInputAvailable once, even for a
				// handler added after the start.
				using (input.BlockInput())
					Assert.True(input.InputBlocked);
				Assert.False(input.InputBlocked);
				Assert.Equal(1, available);
			}
			finally
			{
				input.OnInputAvailable -= onAvailable;
			}
		}

		[Fact]
		public void TransitioningEndsOnTheUpdateAfterReachingItsTarget()
		{
			// Goes from 0 to 1 over one second. After 0.5 s the value is 0.5, and a further 1 s
			// update stops it at 1. IsTransitioning stays true until one more update.
			ITransitioning<float> fade = new LinearFloatTransitioning(0f, 1f, Time.FromSeconds(1));
			fade.Update(Time.FromSeconds(0.5f));
			Assert.Equal(0.5f, fade.Current, 3);
			fade.Update(Time.FromSeconds(1));
			Assert.Equal(1f, fade.Current);
			Assert.True(fade.IsTransitioning);
			fade.Update(Time.FromSeconds(1));
			Assert.False(fade.IsTransitioning);
		}

		[Fact]
		public void TheGrayoutEraserLiftsReflectionMeshesAlreadyInTheWorld()
		{
			var world = TestApp.Start().World;
			var water = world.CreateObject(name: "water");
			water.AddComponent<MeshComponent>().AddPart<Vector3>(PrimitiveType.TriangleList, 0, 0, Material.FromFile("Shaders/WaterReflection.bdae"));
			// Suspended so that Map is set before FinishCreate starts the eraser; the water mesh,
			// made first, is already in the world.
			var eraser = world.CreateObject(name: "eraser", options: CreateOptions.SuspendCreate);
			eraser.AddComponent<global::Game.Grayout.GrayoutEraser>().Map = world.GetGlobalComponent<global::Game.Scripts.MainMenuLogic>().Map;
			eraser.FinishCreate();
			Assert.Equal($"{World.RenderLayer.ThreeDeeAboveUI}", water.RenderLayers);
			eraser.Destroy();
			water.Destroy();
		}

		[Fact]
		public void APositionTransitionEasesInTheDirectionItIsGiven()
		{
			var mover = TestApp.Start().World.CreateObject(name: "mover");
			global::Game.Transitions.Transitioning.Builder.Position(mover)
				.From(Vector3.Zero).To(new Vector3(10f, 0f, 0f))
				.Duration(Time.FromSeconds(1))
				.Ease(EaseHelper.BaseFunction.Quadratic, EaseHelper.Direction.In)
				.Build();
			// With quadratic ease-in, x is 10·t² for the fraction t of the second, so t = 0.5
			// gives 2.5. That is below the linear 5, and the range 2 to 3.2 allows t from about
			// 0.45 to 0.57.
			TestApp.Tick(31);
			Assert.InRange(mover.LocalPosition.X, 2f, 3.2f);
			mover.Destroy();
		}
	}
}
