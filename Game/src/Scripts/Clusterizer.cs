/*
 * Works out, for each tile, the cluster of tiles that tapping it would collect, and caches these
 * alongside clusters for the active character skill, the level-end bombing and powerup combos.
 * Every public property calls UpdateClustersIfNeeded, which does work at most once per frame once
 * the level has started. With a per-frame budget of zero or less it rebuilds everything; otherwise
 * it explores a few uncached tiles and refreshes the oldest cached clusters, spreading the cost
 * over frames. Ball clusters grow in breadth-first layers over neighbouring tiles whose tags the
 * connection table links, while powerups take their best-scoring comboable neighbour or fall back
 * to their provider's affected tiles. Callers can patch the shared cache between updates through
 * OverrideTileCluster, RemoveClusterFromCache and NotifyTileRemoved.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Game;
using Game.Components;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Aspects.Impl;
using Game.DataTables;
using Game.CharacterSkills;
using Game.Characters;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Ixtarex.Engine;
using Ixtarex.Util;


namespace Game.Scripts
{
    [AspectComponent]
	public class Clusterizer : Component, IFastAccess
	{
		/// <summary>
		/// Each of these references is also assigned explicitly from World in OnStart.
		/// </summary>
		[UsesGlobalComponent]
		private GameLogic gameLogic;
		
		[UsesGlobalComponent]
		private Level level;

		[UsesGlobalComponent]
		private GameSettings gameSettings;
		
		[UsesGlobalComponent]
		private PowerupCombinator powerupCombinator;

		[UsesGlobalComponent]
		private FreeBlastTapLogic freeBlastTapLogic;

		[UsesGlobalComponent]
		private CharacterManager characterManager;
		
		private List<AreaBase> areas;

		/// <summary>
		/// Reset to null on every update and filled only when the level-end sequence has a
		/// LevelEndBombing.
		/// </summary>
		private Cluster levelEndBombingCluster;

		/// <summary>
		/// Lazy, so the global connection table is fetched on the first IsAffectedBy or CanConnect
		/// call rather than when the component is built.
		/// </summary>
		private Lazy<TileConnectionDataTable> TileConnectionDataTable =
			new Lazy<TileConnectionDataTable>(
				() => GameApplication.Instance.World.GetGlobalComponent<TileConnectionDataTable>());

		/// <summary>
		/// Several tiles map to the same Cluster instance. This is the live cache, so later updates
		/// and in-place trimming by GetTargetCluster are visible through it.
		/// </summary>
		public Dictionary<Tile, Cluster> AllClusters
		{
			get {
				UpdateClustersIfNeeded();
				return allClusters;
			}
		}
		
		/// <summary>
		/// Holds one entry per cached group whose first tile is not a powerup.
		/// </summary>
		public List<Cluster> UniqueBallClusters
		{
			get {
				UpdateClustersIfNeeded();
				return uniqueBallClusters;
			}
		}
		
		public Dictionary<CharacterSkillBase, Cluster> SkillClusters
		{
			get {
				UpdateClustersIfNeeded();
				return skillClusters;
			}
		}
		
		public Cluster LevelEndBombingCluster
		{
			get {
				UpdateClustersIfNeeded();
				return levelEndBombingCluster;
			}
		}
		
		public List<Cluster> PowerupComboClusters
		{
			get {
				UpdateClustersIfNeeded();
				return powerupComboClusters;
			}
		}

		/// <summary>
		/// Bounds how many tiles are explored plus cache entries refreshed per incremental update;
		/// a value of zero or less switches UpdateClustersIfNeeded to a full rebuild.
		/// </summary>
		private readonly int numOfClusterUpdatesPerFrame = 7;
		/// <summary>
		/// Starts at -1 so that an access on frame 0 still passes the greater-than check.
		/// </summary>
		private int lastUpdateFrame = -1;
		private Dictionary<Tile, Cluster> allClusters = new Dictionary<Tile, Cluster>();
		private List<Cluster> uniqueBallClusters = new List<Cluster>();
		private Dictionary<CharacterSkillBase, Cluster> skillClusters = new Dictionary<CharacterSkillBase, Cluster>();
		private List<Cluster> powerupComboClusters = new List<Cluster>();
		/// <summary>
		/// True between the stage transition start and end events. While it is set,
		/// FindComboClusterForPowerup returns null, so powerups fall back to provider clusters.
		/// </summary>
		private bool stageTransitionHappening = false;
		
		/// <summary>
		/// A user cluster needs at least two tappable, non-sensitive tiles, so a lone ball plus one
		/// sensitive neighbour counts 1 and is rejected. Skill clusters pass at any size, and every
		/// other provider type returns false.
		/// </summary>
		public bool IsValidSelectionCluster(Cluster cluster)
		{
			if (cluster == null)
			{
				return false;
			}
			
			var isMatchSelectionCluster = cluster.ProviderType == ClusterProviderType.User;
			var isSkillSelectionCluster = cluster.ProviderType == ClusterProviderType.SkillClusterizer || cluster.ProviderType == ClusterProviderType.Skill;
			return
				(isMatchSelectionCluster && cluster.TilesInCluster.Count(tile => 
					tile.IsTappable && !tile.IsSensitive) >= 2) ||
				(isSkillSelectionCluster);
		}

		public override void OnStart()
		{
			gameLogic =			World.GetGlobalComponent<GameLogic>();
			level = 			World.GetGlobalComponent<Level>();
			gameSettings = 		World.GetGlobalComponent<GameSettings>();
			powerupCombinator =	World.GetGlobalComponent<PowerupCombinator>();
			freeBlastTapLogic = World.GetGlobalComponent<FreeBlastTapLogic>();
			characterManager = 	World.GetGlobalComponent<CharacterManager>();

			areas = World.EnumerateActiveComponents<AreaBase>().ToList();

			World.GetGlobalComponent<EventManager>().OnStageTransitionStarted += OnStageTransitionStart;
			World.GetGlobalComponent<EventManager>().OnStageTransitionFinished += OnStageTransitionEnd;
		}

		/// <summary>
		/// Removes the same handlers that OnStart added, so the event manager keeps no reference to
		/// this component.
		/// </summary>
		public override void OnStop()
		{
			World.GetGlobalComponent<EventManager>().OnStageTransitionStarted -= OnStageTransitionStart;
			World.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= OnStageTransitionEnd;
		}

		private void OnStageTransitionStart(Stage obj)
		{
			stageTransitionHappening = true;
		}

		private void OnStageTransitionEnd(Stage obj)
		{
			stageTransitionHappening = false;
		}

		/// <summary>
		/// The full path clears every cache before collecting. The incremental path keeps
		/// allClusters, and only recomputes the skill and level-end clusters from scratch.
		/// </summary>
		private void UpdateClustersIfNeeded()
		{
			if (gameLogic.IsLevelStarted && World.TotalFrames > lastUpdateFrame)
			{
				if (numOfClusterUpdatesPerFrame <= 0)
				{
					lastUpdateFrame = World.TotalFrames;
					allClusters.Clear();
					uniqueBallClusters.Clear();
					skillClusters.Clear();
					levelEndBombingCluster = null;
					powerupComboClusters.Clear();
					CollectTileClusters();
					CollectSkillClusters();
					CollectLevelEndBombingCluster();
				}
				else if (!level.IsCollecting)
				{
					// Skipped while the level is collecting, and lastUpdateFrame is left
					// unchanged, so a later read in the same frame tries again and meanwhile gets
					// the cached clusters as they are.
					lastUpdateFrame = World.TotalFrames;
					skillClusters.Clear();
					levelEndBombingCluster = null;
					CollectTileClustersIncrementally();
					CollectSkillClusters();
					CollectLevelEndBombingCluster();
				}
			}
		}

		/// <summary>
		/// Powerup tiles are always re-collected at once rather than waiting for the incremental
		/// budget. Unless firstTileOnly is set, the trimming below mutates the cached cluster that
		/// is shared with other tiles.
		/// </summary>
		public Cluster GetTargetCluster(Tile tile, bool firstTileOnly = false, bool clusterForNextStagePowerup = false, bool forceUpdate = false)
		{
			if (tile.IsPowerup) 
			{
				CollectClusterForPowerup(tile); 
			}
			else
			{
				UpdateClustersIfNeeded();
			}
			
			allClusters.TryGetValue(tile, out var cluster);
			// When nothing is cached and the caller asks for a next-stage or forced cluster, the
			// provider cluster is built directly and cached, skipping the combo search.
			if (cluster == null && (clusterForNextStagePowerup || forceUpdate) && tile.IsPowerup)
			{
				var powerup = tile.GameObject.GetComponent<Powerup>();
				var providerCluster = FindClusterForProvider(powerup);
				allClusters[tile] = providerCluster;
				cluster = providerCluster;
			}

			if (cluster != null)
			{
				if (firstTileOnly)
				{
					// Copy holding only the requested tile, so the cached cluster is left unmodified.
					cluster = new Cluster(cluster.ClusterDelay, cluster.ProviderType, tile);
				}
				
				// Remove tile from cluster if not in level.AvailableTiles (i.e. deferred, protected, timed)
				var tilesToRemove = cluster.TilesInCluster.Except(level.AvailableTiles).ToList();
				// The first tile is never removed, so the cluster keeps its origin. Removed tiles
				// also leave the cache, so a later incremental update explores them again.
				foreach (var tileToRemove in tilesToRemove)
				{
					if (tileToRemove != cluster.FirstTile)
					{
						cluster.RemoveTileFromCluster(tileToRemove);
						allClusters.Remove(tileToRemove);
					}
				}

				// A second pass catches deferred or timed tiles that AvailableTiles still lists.
				var deferredOrTriggeredTilesToRemove = cluster.TilesInCluster.Where(t => freeBlastTapLogic.IsDeferred(t) || freeBlastTapLogic.IsTimed(t)).ToList();
				foreach (var tileToRemove in deferredOrTriggeredTilesToRemove)
				{
					if (tileToRemove != cluster.FirstTile)
					{
						cluster.RemoveTileFromCluster(tileToRemove);
						allClusters.Remove(tileToRemove);
					}
				}

				// if cluster no longer contains our tile, return null;
				if (!cluster.TilesInCluster.Contains(tile)) 
				{
					// Reached when the requested tile was trimmed because it is not the first
					// tile, e.g. cluster {A, B} started from A and B is unavailable: tapping B
					// yields null.
					return null;
				}
			}
			
			return cluster;
		}

		/// <summary>
		/// Passing null drops the entry, so the next incremental update treats the tile as uncached
		/// and explores it.
		/// </summary>
		public void OverrideTileCluster(Tile tile, Cluster cluster)
		{
			if (cluster == null)
			{
				allClusters.Remove(tile);
			}
			else
			{
				allClusters[tile] = cluster;
			}
		}

		/// <summary>
		/// Re-runs the layered search from the same first tile but only over the tiles the cluster
		/// already holds, so the result can only shrink. Powerup-led clusters give null.
		/// </summary>
		public Cluster RegenerateTileCluster(Cluster cluster)
		{
			return cluster.FirstTile.IsPowerup ? null : FindClusterForTile(cluster.FirstTile, cluster.TilesInCluster);
		}

		private void CollectTileClusters()
		{
			// Only tappable, non-sensitive tiles that are not being collected or merging are used
			// as starting points.
			var tilesToExplore = new HashSet<Tile>(level.TilesOnStageInSafeArea.Where(t =>
				t.IsTappable && !t.IsSensitive && !t.IsBeingCollected && (t.GetComponent<Powerup>()?.IsMerging != true)));

			while (tilesToExplore.Any())
			{
				var currentTile = tilesToExplore.First();

				// SpecialCase power ups can have more than one cluster. We have dedicated it a new list called (powerupClusters)
				if (currentTile.IsPowerup)
				{
					var powerup = currentTile.GameObject.GetComponent<Powerup>();
					var comboCluster = FindComboClusterForPowerup(powerup, 
						level.TilesOnStageInSafeArea.Where(tileOnStage => 
							!freeBlastTapLogic.IsDeferred(tileOnStage) && !freeBlastTapLogic.IsTimed(tileOnStage)).ToList());
					// A timed-tap powerup, or one without a combo partner, gets its provider's
					// cluster instead.
					if (powerup.IsTimedTapSet || comboCluster == null)
					{
						var cluster = FindClusterForProvider(powerup);
						allClusters[currentTile] = cluster;
					}
					else
					{
						allClusters[currentTile] = comboCluster;
						powerupComboClusters.Add(comboCluster);
					}

					tilesToExplore.Remove(currentTile);
				}
				else
				{
					// Only tappable, non-sensitive members become cache keys. Sensitive tiles
					// pulled into the group are still removed from exploration but map to nothing.
					var cluster = FindClusterForTile(currentTile, level.TilesOnStageInSafeArea);
					uniqueBallClusters.Add(cluster);

					foreach (var clusterTile in cluster.TilesInCluster.Where(t =>
						t.IsTappable && !t.IsSensitive && !t.IsBeingCollected))
					{
						allClusters[clusterTile] = cluster;
					}
					tilesToExplore.ExceptWith(cluster.TilesInCluster);
				}
			}
		}
		
		/// <summary>
		/// Unlike the full rebuild, protected tiles are also explored here, and tiles already in
		/// the cache are skipped.
		/// </summary>
		private void CollectTileClustersIncrementally()
		{
			var shouldRecalculateUniqueClusters = false;
			var shouldRecalculatePowerupClusters = false;
			
			var tilesToExplore = new HashSet<Tile>(level.TilesOnStageInSafeArea.Where(t =>
				(t.IsTappable || t.IsProtected) && !t.IsSensitive && !t.IsBeingCollected 
			                                                                             && (t.GetComponent<Powerup>()?.IsMerging != true) 
			                                                                             && !allClusters.ContainsKey(t)));

			var loopIdx = 0;
			// loopIdx ends as the number of tiles explored, capped by the budget.
			for (; tilesToExplore.Any() && loopIdx < numOfClusterUpdatesPerFrame; loopIdx++)
			{
				var currentTile = tilesToExplore.First();

				// SpecialCase power ups can have more than one cluster. We have dedicated it a new list called (powerupClusters)
				if (currentTile.IsPowerup)
				{
					shouldRecalculatePowerupClusters = true;
					CollectClusterForPowerup(currentTile);
					tilesToExplore.Remove(currentTile);
				}
				else
				{
					var cluster = FindClusterForTile(currentTile, level.TilesOnStageInSafeArea);
					shouldRecalculateUniqueClusters = true;
					foreach (var clusterTile in cluster.TilesInCluster.Where(t =>
						(t.IsTappable || t.IsProtected) && !t.IsSensitive && !t.IsBeingCollected))
					{
						allClusters[clusterTile] = cluster;
					}
					tilesToExplore.ExceptWith(cluster.TilesInCluster);
				}
			}

			// Leftover budget refreshes the oldest entries by CreatedAt. For example, 3 tiles
			// explored leaves 7 - 3 = 4 entries. Take counts tiles, not clusters, and tiles of one
			// cluster share a CreatedAt.
			if (loopIdx < numOfClusterUpdatesPerFrame)
			{
				var tilesToUpdate = allClusters. 
					OrderBy(kv => kv.Value.CreatedAt).
					Take(numOfClusterUpdatesPerFrame - loopIdx).ToList();

				foreach (var tileToCluster in tilesToUpdate)
				{
					var currentTile = tileToCluster.Key;
					// SpecialCase power ups can have more than one cluster. We have dedicated it a new list called (powerupClusters)
					if (currentTile.IsPowerup)
					{
						shouldRecalculatePowerupClusters = true;
						CollectClusterForPowerup(currentTile);
					}
					else
					{
						// remove from cache
						var cluster = FindClusterForTile(currentTile, level.TilesOnStageInSafeArea);
						shouldRecalculateUniqueClusters = true;
						// The old cluster's tiles leave the cache before the new one is stored, so
						// tiles that dropped out of the group become uncached and are explored on
						// a later update.
						foreach (var clusterTile in tileToCluster.Value.TilesInCluster)
						{
							allClusters.Remove(clusterTile);
						}

						// add to cache
						foreach (var clusterTile in cluster.TilesInCluster.Where(t =>
							t.IsTappable && !t.IsSensitive && !t.IsBeingCollected))
						{
							allClusters[clusterTile] = cluster;
						}
					}
				}
			}

			// The derived lists are rebuilt from the distinct cached values only when this update
			// touched that kind of cluster.
			if (shouldRecalculatePowerupClusters)
			{
				powerupComboClusters.Clear();
				powerupComboClusters.AddRange(allClusters.Values.Distinct().Where(c => c.ProviderType == ClusterProviderType.PowerupCombinator));
			}

			if (shouldRecalculateUniqueClusters)
			{
				uniqueBallClusters.Clear();
				uniqueBallClusters.AddRange(allClusters.Values.Distinct().Where(c => !c.FirstTile.IsPowerup));
			}
		}
		
		/// <summary>
		/// Tiles without a Powerup component are left as they are. This does not add to
		/// powerupComboClusters; the incremental update rebuilds that list from the cache
		/// afterwards.
		/// </summary>
		public void CollectClusterForPowerup(Tile tile)
		{
			Powerup powerup = tile.GameObject.GetComponent<Powerup>();
			if (powerup == null) 
			{
				return;
			}

			var comboCluster = FindComboClusterForPowerup(powerup, 
				level.TilesOnStageInSafeArea.Where(tileOnStage => 
					!freeBlastTapLogic.IsDeferred(tileOnStage) && !freeBlastTapLogic.IsTimed(tileOnStage)).ToList());
			if (powerup.IsTimedTapSet || comboCluster == null)
			{
				// No combo possible -> single cluster
				var cluster = FindClusterForProvider(powerup);
				allClusters[tile] = cluster;
			}
			else
			{
				allClusters[tile] = comboCluster;
			}
		}
		
		private void CollectSkillClusters()
		{
			// The null-conditional chain leaves skillClusters empty when there is no character or
			// skill, and a skill outside the Clusterize state adds nothing.
			var skill = characterManager?.Character?.Skill;
			var clusterForSkill = skill?.State == CharacterSkill.CharacterSkillState.Clusterize ? FindClusterForProvider(skill) : null;
			if (clusterForSkill != null)
			{
				skillClusters[skill] = clusterForSkill;
			}
		}
		
		private void CollectLevelEndBombingCluster()
		{
			var levelEndBombing = gameLogic.LevelEndSequence?.LevelEndBombing;
			if(levelEndBombing != null)
				levelEndBombingCluster = FindClusterForProvider(levelEndBombing);
		}
		
		/// <summary>
		/// Breadth-first growth: each pass collects unchecked tiles that neighbour any tile of the
		/// current layer and either connect by tag or are sensitive tiles that a ball affects.
		/// Added tiles are removed from the unchecked list so each joins only once, and the loop
		/// stops when a layer adds nothing.
		/// </summary>
		private Cluster FindClusterForTile(Tile tile, IEnumerable<Tile> fromTiles)
		{
			var uncheckedTiles = fromTiles.Where(t => !t.IsBeingCollected).ToList();
			var cluster = new Cluster(gameSettings.TileCollectionDelay, ClusterProviderType.User, tile);
			uncheckedTiles.Remove(tile);

			var newConnectionsLayer = new List<Tile>{ tile };
			do
			{
				var indexOfTileInLayer = 0;
				var extendingTilesLayer = new List<Tile>();
				foreach (var tileInLayer in newConnectionsLayer)
				{
					var isAffectingTile = tileInLayer.IsBall;

					foreach (var uncheckedTile in uncheckedTiles)
					{
						// && binds tighter than ||, so the sensitive-tile rule and the tag rule
						// are alternatives, both gated by the protected checks.
						var shouldCluster = !uncheckedTile.IsProtected && !tileInLayer.IsProtected && (isAffectingTile && uncheckedTile.IsSensitive && IsAffectedBy(tileInLayer, uncheckedTile) || CanConnect(tileInLayer, uncheckedTile));
						if (shouldCluster && !tileInLayer.GameObject.IsDisposed() && level.AreNeighbours(tileInLayer, uncheckedTile))
						{
							extendingTilesLayer.Add(uncheckedTile);
						}
					}
					
					// The index carries over between tiles of the same layer, so only tiles added
					// since the last tile are removed. Removal happens here because the inner
					// foreach is still enumerating uncheckedTiles.
					for (; indexOfTileInLayer < extendingTilesLayer.Count; indexOfTileInLayer++)
					{
						uncheckedTiles.Remove(extendingTilesLayer[indexOfTileInLayer]);
					}
				}
				cluster.AddEachToNewLayer(extendingTilesLayer, ShouldBeHighlighted);
				newConnectionsLayer = extendingTilesLayer;
			}
			while (newConnectionsLayer.Count > 0);

			var clusterElements = cluster.TilesInCluster.ToList();
			// If every ball in the group is tied up, or the group has no balls at all (All over an
			// empty sequence is true), the cluster shrinks to its first tile; e.g. two tied-up
			// balls leave only the first one.
			if (clusterElements.Count > 1 && clusterElements.Where(t=>t.IsBall).All(t => t.IsTiedUp))
			{
				clusterElements.Except(new[] { cluster.FirstTile }).ForEach(t => cluster.RemoveTileFromCluster(t));
			}
			
			return cluster;
		}
		
		private bool ShouldBeHighlighted(Tile tile) 
		{
			return tile.IsBall || tile.IsPowerup;
		}

		/// <summary>
		/// Affected tiles are filtered and intersected with the stage tiles in the safe area. The
		/// provider's own tile, if any, goes first with Collect, and each delay comes from
		/// CalcDelay with the filtered count.
		/// </summary>
		private Cluster FindClusterForProvider(ClusterProviderBase provider)
		{
			var tiles = provider.GetAffectedTiles().Where(tile => !tile.IsBeingCollected
				&& tile.GetComponent<Powerup>()?.IsTimedTapSet != true
				&& tile.GetComponent<Powerup>()?.IsMerging != true).Intersect(level.TilesOnStageInSafeArea).ToList();
			
			var cluster = new Cluster(provider.ClusterDelay, provider.ProviderType);
			var providerAbstractTile = provider.GetComponent<Tile>();
			if (providerAbstractTile != null)
			{
				cluster.AddElement(new ClusterElement
				{
					CollectionDelay = provider.CalcDelay(providerAbstractTile, tiles.Count),
					Tile = providerAbstractTile,
					ReplaceTo = provider.GetReplaceTilesTo(providerAbstractTile),
					ActionOnEnd = EndingAction.Collect
				});
			}
			
			foreach (var tile in tiles)
			{
				cluster.AddElement(new ClusterElement
				{
					CollectionDelay = provider.CalcDelay(tile, tiles.Count),
					Tile = tile,
					ReplaceTo = provider.GetReplaceTilesTo(tile),
					ActionOnEnd = provider.GetActionOnEnd(tile)
				});	
			}

			// When nothing qualified, the first raw affected tile is added with EndingAction.None
			// rather than the provider's own action. With no provider tile and no affected tiles,
			// the cluster stays empty.
			if (!cluster.Any())
			{
				var firstTile = provider.GetAffectedTiles().FirstOrDefault();
				if (firstTile != null)
				{
					cluster.AddElement(new ClusterElement
					{
						CollectionDelay = provider.CalcDelay(firstTile, tiles.Count),
						Tile = firstTile,
						ReplaceTo = provider.GetReplaceTilesTo(firstTile),
						ActionOnEnd = EndingAction.None
					});	
				}
			}

			cluster.OnElementReplaced = provider.OnTileReplaced;

			return cluster;
		}

		private Cluster FindComboClusterForPowerup(Powerup powerup, ICollection<Tile> fromTiles)
		{
			var comboPowerupTile = powerup.GetComponent<Tile>();
			
			Cluster comboCluster = null;
			// Returns null during stage transitions, for non-comboable powerups, and for powerups
			// whose tile is deferred or timed.
			if (!stageTransitionHappening && powerup.Comboable && !freeBlastTapLogic.IsDeferred(comboPowerupTile) && !freeBlastTapLogic.IsTimed(comboPowerupTile))
			{
				// find the most effective combo for our powerup from the existing energy pils (fromTiles)
				Tile comboEnergyPillTile = null;
				Powerup comboEnergyPillPowerup = null;
				int comboTechScore = 0;
				
				var potentialCombinables = fromTiles.Where(t => t != comboPowerupTile && !t.IsBeingCollected);
				foreach (var otherPowerupTile in potentialCombinables)
				{
					var otherPowerup = otherPowerupTile.GetComponent<Powerup>();
					var canComboWith = (otherPowerup?.Comboable ?? false)
						&& !comboPowerupTile.IsProtected && !otherPowerupTile.IsProtected
						&& level.AreNeighbours(comboPowerupTile, otherPowerupTile)
						&& level.AreBothAvailable(comboPowerupTile, otherPowerupTile);
					
					if (canComboWith)
					{
						var (combo, score)  = powerupCombinator.FindComboData(comboPowerupTile, otherPowerupTile);
						if (combo != null)
						{
							// Strict comparison: the partner must score above 0, and on a tie the
							// first candidate found is kept.
							if (score > comboTechScore)
							{
								comboEnergyPillTile = otherPowerupTile;
								comboEnergyPillPowerup = otherPowerupTile.GetComponent<Powerup>();
								comboTechScore = score;
							}
						}
					}
				}

				// build a combo cluster from the powerup and its best partner
				if (comboEnergyPillTile != null)
				{
					// The combo cluster has zero delay and holds only the two tiles. The powerups
					// are linked only when neither is already connected to the other.
					comboCluster = new Cluster(Time.Zero, ClusterProviderType.PowerupCombinator);
					comboCluster.AddElement(new ClusterElement { Tile = comboPowerupTile });
					comboCluster.AddElement(new ClusterElement { Tile = comboEnergyPillTile });
					if (!powerup.IsPowerupConnected(comboEnergyPillPowerup) && !comboEnergyPillPowerup.IsPowerupConnected(powerup))
					{
						powerup.ConnectPowerup(comboEnergyPillPowerup);
					}
				}
			}

			return comboCluster;
		}

		/// <summary>
		/// A sensitive tag with no entry in the table is affected by any tile.
		/// </summary>
		public bool IsAffectedBy(Tile affectingTile, Tile sensitiveTile)
		{
			if (TileConnectionDataTable.Value.SensitiveItemAffections.TryGetValue(sensitiveTile.Tag, out var affection))
			{
				return affection.AffectedBy.Contains(affectingTile.Tag);
			}

			return true;
		}

		public bool CanConnect(Tile tile1, Tile tile2)
		{
			if (tile1.IsProtected || tile2.IsProtected) 
			{
				return false;
			}

			return CanConnect(tile1.Tag, tile2.Tag);
		}

		/// <summary>
		/// Only tag1's entry is consulted, so the check is one-way: if A lists B but B does not
		/// list A, CanConnect(A, B) is true and CanConnect(B, A) is false. A null CanConnectWith
		/// gives false.
		/// </summary>
		public bool CanConnect(string tag1, string tag2)
		{
			if (TileConnectionDataTable.Value.TileConnections.TryGetValue(tag1, out var connection))
			{
				if (connection.CanConnectWith?.Contains(tag2) == true)
				{
					return true;
				}
			}

			return false;
		}

		public void RemoveClusterFromCache(Cluster cluster)
		{
			// Does nothing in full-rebuild mode, where each update clears the cache anyway.
			if (numOfClusterUpdatesPerFrame <= 0)
				return;

			foreach (var tile in cluster.TilesInCluster)
			{
				allClusters.Remove(tile);
			}
			uniqueBallClusters.Remove(cluster);
			powerupComboClusters.Remove(cluster);
		}
		
		/// <summary>
		/// Mutates the shared cluster in place. An emptied cluster also leaves the derived lists,
		/// and if the removed tile was the first tile, another member is promoted.
		/// </summary>
		public void NotifyTileRemoved(Tile tile)
		{
			if (tile != null && allClusters != null && allClusters.TryGetValue(tile, out var cluster))
			{
				// Remove it from cluster and from allClusters to reflect the new cluster state
				cluster.RemoveTileFromCluster(tile);
				allClusters.Remove(tile);
				if (cluster.Count == 0)
				{
					uniqueBallClusters.Remove(cluster);
					powerupComboClusters.Remove(cluster);
				}
				// pick a new first tile
				else if (cluster.FirstTile == null)
				{
					cluster.FirstTile = cluster.TilesInCluster.FirstOrDefault();
				}
			}
		}
	}
}
