/*
 * Removes tiles, obstacles, garlands and magnetic fields from a stage the player has left,
 * according to the stage's two clear flags. HandleStageClear filters the stage's tiles, lets
 * obstacles release their content, and then discards the remaining qualifying tiles. Tiles
 * released along the way are collected in a shared list so they survive the discard, and that list
 * is emptied after every call.
 */
using Game.Scripts.BoardElements;
using Game.Scripts.BrokenHeartMechanic;
using Game.Scripts.Garland;
using Game.Scripts.MarkMechanic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Linq;
using System.Collections.Generic;

namespace Game.Scripts.Stages
{
	[FastAspect]
	class StageClearer : Component
	{
	    private Clusterizer clusterizer;

		private Stage stage;
		private Level level;

		/// <summary>
		/// Tiles returned by ReleaseTileContent during the current HandleStageClear call; the final
		/// discard skips them, and the list is cleared at the end of each call.
		/// </summary>
		private List<Tile> exceptions = new List<Tile>();

		public override void OnStart()
		{
		    clusterizer = World.GetGlobalComponent<Clusterizer>();

			level = World.GetGlobalComponent<Level>();
		}

		public void HandleStageClear(Stage stage)
		{
			this.stage = stage;

			if (stage.ClearTilesAfterLeave || stage.ClearObstaclesAfterLeave)
			{
				// Broken hearts whose tag the victory condition still needs are kept out of every
				// later step, so they are neither released nor discarded.
				var tilesOnStage = stage.GetTilesOnStage(level.AllTiles, stage)
					.Where(t => !IsTileVictoryBrokenHeart(t))
					.ToList();

				HandleGarlandClear();

				// Removable tiles are dropped before the release step, so locked containers, fake
				// tiles, roped tiles and marked balls keep their content and are not discarded
				// here.
				tilesOnStage.RemoveAll(IsRemovable);

				if (stage.ClearObstaclesAfterLeave)
				    tilesOnStage.ForEach(ReleaseTileContent);
			    
				tilesOnStage.ForEach(HandleMagneticClear);

				// This runs after all releases, so content freed from an obstacle is not discarded
				// in the same pass, even if it matches a clear rule.
				tilesOnStage.Except(exceptions)
					.Where(IsClearableTile)
					.ForEach(ClearTile);
			}

			exceptions.Clear();
		}

		private bool IsTileVictoryBrokenHeart(Tile tile)
		{
			var brokenHeart = tile.GameObject.GetComponent<BrokenHeart>();
			if (brokenHeart != null)
			{
				// Only a positive remaining count protects the tile; a count of zero lets it be
				// cleared.
				var remainingNeeded = World.GetGlobalComponent<GameLogic>().VictoryCondition.RemainingNumberOfTilesNeeded(brokenHeart.FlyerObjectTag);
				if (remainingNeeded > 0)
				    return true;
			}
			return false;
		}

		private void HandleGarlandClear()
		{
			var garlands = World.EnumerateActiveComponents<GarlandMaster>();
			// A garland counts as on the stage by its first part's position alone.
			var stageGarlands = garlands.Where(g => stage.IsPointOnStage(g.GarlandParts.First().GameObject.WorldPosition.ToVector2()));
			stageGarlands.ForEach(g => g.GameObject.Destroy());
		}

		private bool IsClearableTile(Tile tile)
		{
			bool isTileUnderCollection = level.IsUnderCollection(tile);

			// Example: on a stage with only ClearObstaclesAfterLeave set, an obstacle tile
			// qualifies, while a tile with only DestroyAfterStageLeave does not.
			bool matchesStageClearRule = (stage.ClearTilesAfterLeave && tile.DestroyAfterStageLeave) || (stage.ClearObstaclesAfterLeave && tile.IsObstacle);

			return !isTileUnderCollection && matchesStageClearRule;
		}

		private bool IsRemovable(Tile tile)
		{
		    return tile.GetComponent<LockedContainer>() != null 
		           || tile.IsFakeTile
		           || (tile.Attachments.Any(a => a is RopeItem)) 
		           || (tile.IsBall && tile.Attachments.Any(a => a is Mark));
		}

		private void ClearTile(Tile tile)
		{
		    clusterizer.NotifyTileRemoved(tile);
			level.SilentDiscardTile(tile);
		}

		private void ReleaseTileContent(Tile tile)
		{
			IReleaseable[] components = tile.GameObject.Components.OfType<IReleaseable>().ToArray();

			foreach (var comp in components)
			{
				if(comp.ForceReleaseContentEnabled)
				{
					var obj = comp.ReleaseContent();
					if (obj != null)
					{
						exceptions.Add(obj as Tile);
					}
				}
			}
		}

		private void HandleMagneticClear(Tile tile)
		{
			MagneticSwitch magneticSwitch;
			if ((magneticSwitch = tile.GetComponent<MagneticSwitch>())!=null)
			{
				magneticSwitch.DestroyFields();
			}
		}
	}
}
