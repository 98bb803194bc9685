using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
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
			Assert.False(level.Input.InputBlocked);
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
		}
	}
}
