/*
 * Clears whole clusters that belong to one tag group inside the skill's area. GetAffectedTiles
 * groups the area's tiles by the tags each tag can connect with in TileConnectionDataTable. It
 * ranks the groups by size, picks the group at skillData.RemoveRank, and expands each picked tile
 * into its full cluster through the Clusterizer. The board is not frozen, every placement scores
 * the same, and tiles end with the configured EndingAction.
 */
using Game.Components;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.DataTables.Skills;
using Game.DataTables;

namespace Game.Scripts.CharacterSkills
{
	public class ColorClearSkill : AreaSkill
	{
		protected override bool FreezeBoard { get => false; }

		public EndingAction EndingAction { get; set; } = EndingAction.Collect;

		private Clusterizer clusterizer;

		public override void OnPostStart()
		{
			clusterizer = World.GetGlobalComponent<Clusterizer>();
		}

		/// <summary>
		/// Default data used until SetData supplies data.
		/// </summary>
		private ColorClearSkillData skillData = new ColorClearSkillData();

		public override void SetData(SkillData data)
		{
			// The cast throws InvalidCastException for any other SkillData type.
			skillData = (ColorClearSkillData) data;
		}

		public override IEnumerable<Tile> GetAffectedTiles()
		{
			List<Tile> affectedTilesOfAllClusters = new List<Tile>();

			if (AreaOfEffect == null)
				return affectedTilesOfAllClusters;

			IEnumerable<Tile> affectedTiles = AreaOfEffect.AffectedTiles;
		
			if (affectedTiles.Any())
			{
				Dictionary<string, IEnumerable<Tile>> tileGroups = new Dictionary<string, IEnumerable<Tile>>();
				TileConnectionDataTable tableManager = World.GetGlobalComponent<TileConnectionDataTable>();

				foreach (Tile candidateTile in affectedTiles)
				{
					// Tiles already in some group are skipped, so only tags not yet covered start
					// a new group.
					if (tileGroups.Any(tile => tile.Value.Contains(candidateTile)))
						continue;

					if (tableManager.TileConnections.TryGetValue(candidateTile.Tag, out TileConnection tagConnections))
					{
						IEnumerable<Tile> tagGroup = affectedTiles.Where(tile => tagConnections.CanConnectWith.Contains(tile.Tag));
						tileGroups.Add(candidateTile.Tag, tagGroup);
					}
				}

				if (tileGroups.Any())
				{
					var tagGroupsOrdered = tileGroups.OrderByDescending(group => group.Value.Count());
					// RemoveRank is 1-based: with groups of 8, 5 and 3 tiles, rank 2 picks the
					// 5-tile group; with fewer groups than the rank, the last group in dictionary
					// order is used.
					var tilesToPick = tileGroups.Count < skillData.RemoveRank
						? tileGroups.Values.Last()
						: tagGroupsOrdered.ElementAt(skillData.RemoveRank - 1).Value;

					foreach (var candidateTile in tilesToPick)
					{
						var cluster = clusterizer.GetTargetCluster(candidateTile);

						if (cluster != null)
						{
							// Tiles marked ExcludedInCharacterSkill are kept out even when their
							// cluster is chosen.
							affectedTilesOfAllClusters.AddRange(cluster.TilesInCluster.Where(tileInCluster => !tileInCluster.ExcludedInCharacterSkill));
						}
					}
				}
			}

			return affectedTilesOfAllClusters;
		}

		public override EndingAction GetActionOnEnd(Tile tile) => EndingAction;

		protected override IEnumerable<Tile> CollectAvailableTiles() => Level.AvailableBallsForSkill;

		protected override float CalculatePlacementScore(Cluster tiles)
		{
			return 1.0f;
		}
	}
}
