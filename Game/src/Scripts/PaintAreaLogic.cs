/*
 * Tracks which paint areas a cluster of tiles will affect and drives those areas through the
 * cluster's collection. When the event manager announces that a cluster is about to be collected,
 * each area's overlap with the cluster's tiles is turned into a tile-to-areas map. Each area is
 * told which tile affects it, and the map is kept in a field. As each tile is then reported
 * collected, the areas mapped to it apply their state. ShouldAlterCollectionOrder runs the same
 * computation to pick a different first tile when an activated carpet is touched.
 */
using Game.Scripts.Events;
using Game.Scripts.PaintArea;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts
{
    public class PaintAreaLogic : Component
    {
        private Level level;
        /// <summary>
        /// Result of the last CollectAffectedAreas run, read by OnTileCollected and replaced
        /// wholesale by the next cluster; starting empty makes collection events before any cluster
        /// do nothing.
        /// </summary>
        private Dictionary<Tile, List<PaintAreaBase>> affectedAreas = new Dictionary<Tile, List<PaintAreaBase>>();

        /// <summary>
        /// Must be set before any cluster event arrives, because CollectAffectedAreas enumerates it
        /// directly.
        /// </summary>
        public PaintAreaBase[] PaintAreas { get; set; }

        public override void OnStart()
        {
            // Resolved before subscribing because CollectAffectedAreas reads level.AllTiles.
            level = World.GetGlobalComponent<Level>();

            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.BeforeClusterCollectionStarted += ClusterWillBeCollected;
            eventManager.OnTileCollected += OnTileCollected;
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            // Removes exactly the handlers added in OnStart, so collection events no longer reach
            // this component.
            eventManager.BeforeClusterCollectionStarted -= ClusterWillBeCollected;
            eventManager.OnTileCollected -= OnTileCollected;
        }

        public bool ShouldAlterCollectionOrder(Cluster cluster, out Tile newFirstTile)
        {
            var affectedAreasBycluster = CollectAffectedAreas(cluster);
            // An activated carpet touched by any cluster tile asks for a new first tile, unless
            // the current first tile already maps to an activated area of any kind. Example: if
            // first tile A lies under an inactive carpet and tile B under an activated one, the
            // result is true with B; if A also lay under an activated area, it is false.
            var shouldAlter = affectedAreasBycluster.Any(pair => pair.Value.Any(affectedArea => affectedArea is PaintAreaCarpet && affectedArea.State == PaintAreaBase.PaintAreaState.Activated));

            if (affectedAreasBycluster.ContainsKey(cluster.FirstTile) && affectedAreasBycluster[cluster.FirstTile].Any(area => area.State == PaintAreaBase.PaintAreaState.Activated))
            {
                shouldAlter = false;
            }

            if (shouldAlter)
            {
                // The key of the first entry holding an activated carpet becomes the new first
                // tile, in the dictionary's enumeration order.
                newFirstTile = affectedAreasBycluster.First(pair => pair.Value.Any(paintarea => paintarea is PaintAreaCarpet && paintarea.State == PaintAreaBase.PaintAreaState.Activated)).Key;
                return true;
            }
            else
            {
                newFirstTile = null;
                return false;
            }
        }

        private Dictionary<Tile, List<PaintAreaBase>> CollectAffectedAreas(Cluster cluster)
        {
            var affectedPaintAreas = new Dictionary<Tile, List<PaintAreaBase>>();
            var affectedCarpets = new Dictionary<Tile, List<PaintAreaBase>>();

            var overlappingTilesPerArea = new Dictionary<PaintAreaBase, IEnumerable<Tile>>();
            foreach (var area in PaintAreas)
            {
                // The query is deferred, so physics is queried again each time the stored sequence
                // is enumerated below; trigger colliders and objects without a Tile are dropped.
                var tilesOverlapping = ((ICollisionHandler)World.GetPhysics()).CollideWithCollider(area.Area)
                    .Where(c => !((Collider2D)c).IsTrigger)
                    .Select(c => c.GameObject.GetComponent<Tile>()).Where(t => t != null);

                overlappingTilesPerArea.Add(area, tilesOverlapping);
            }

            // A powerup first tile that lies inside an already activated area counts as a chain
            // reaction; a powerup cluster outside one contributes no carpets.
            var powerup = cluster.FirstTile.GetComponent<Powerup>();
            var isPowerupCluster = powerup != null;
            // ignore new carpets when a powerup is triggered; we will collect the caused chain reaction instead
            var isChainReaction = overlappingTilesPerArea.Any(pair => pair.Key.State == PaintAreaBase.PaintAreaState.Activated && pair.Value.Contains(cluster.FirstTile));

            // affectedPaintAreas
            foreach (var area in PaintAreas)
            {
                IEnumerable<Tile> tilesCollidedWithArea = overlappingTilesPerArea[area];

                // Carpet areas are gathered in affectedPaintAreas and every other area in
                // affectedCarpets; only the latter always reach the result.
                if (area is PaintAreaCarpet)
                {
                    if (isPowerupCluster)
                    {
                        if (isChainReaction)
                        {
                            var affectingTiles = new List<Tile>();

                            // actual powerup tiles that have triggered the chain reaction
                            affectingTiles.AddRange(tilesCollidedWithArea.Intersect(cluster.TilesInCluster));

                            if (powerup is Explosive)
                            {
                                // other tiles that have been caught in the chain reaction
                                var otherTilesCaughtByChainReaction =
                                    level.AllTiles.Where(tile => tile.IsBeingCollected && tile.GetComponent<Explosive>() != null && tilesCollidedWithArea.Contains(tile));

                                // Only explosives being collected inside this carpet that also
                                // belong to the cluster are kept.
                                affectingTiles.AddRange(otherTilesCaughtByChainReaction.Intersect(cluster.TilesInCluster));
                            }

                            foreach (var affectingTile in affectingTiles)
                            {
                                if (area.CanBeActivatedWith(affectingTile))
                                {
                                    AddAffectedArea(ref affectedPaintAreas, affectingTile, area);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var collectedTile in tilesCollidedWithArea.Intersect(cluster.TilesInCluster))
                        {
                            if (area.CanBeActivatedWith(collectedTile))
                            {
                                AddAffectedArea(ref affectedPaintAreas, collectedTile, area);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var collectedTile in tilesCollidedWithArea.Intersect(cluster.TilesInCluster))
                    {
                        if (area.CanBeActivatedWith(collectedTile))
                        {
                            AddAffectedArea(ref affectedCarpets, collectedTile, area);
                        }
                    }
                }
            }

            var affected = new Dictionary<Tile, List<PaintAreaBase>>();
            // Every non-carpet entry goes in, since each list is created holding one area.
            affectedCarpets.Where(pair => pair.Value.Count > 0).ForEach(pair => affected.Add(pair.Key, pair.Value));

            var canBeAffected = affectedCarpets.Any(pairs => pairs.Value.Any(area => area.CanBeActivatedWith(pairs.Key)));
            var hasActivatedAreas = affectedPaintAreas.Values.Any(areas => areas.Any(area => area.State == PaintAreaBase.PaintAreaState.Activated));

            // Carpet entries are merged only when some non-carpet area can be activated or a
            // gathered carpet is already activated; a cluster touching just an inactive carpet
            // yields an empty map. Merging appends to the list of a tile that is already present.
            if (canBeAffected | hasActivatedAreas)
            {
                affectedPaintAreas.ForEach(pair => pair.Value.ForEach(area => AddAffectedArea(ref affected, pair.Key, area)));
            }

            return affected;
        }

        private void ClusterWillBeCollected(Cluster cluster, bool hasFollowUp)
        {
            affectedAreas = CollectAffectedAreas(cluster);

            // Each area is told which tile affects it now; its state is applied later, tile by
            // tile, in OnTileCollected.
            affectedAreas.ForEach(pair => pair.Value.ForEach(area => area.AffectWith(pair.Key)));
        }

        private void AddAffectedArea(ref Dictionary<Tile, List<PaintAreaBase>> affectedPaintAreas, Tile affectingTile, PaintAreaBase paintArea)
        {
            // Creates the list on a tile's first appearance and appends otherwise, so one tile can
            // map to several areas.
            if (affectedPaintAreas.ContainsKey(affectingTile))
            {
                affectedPaintAreas[affectingTile].Add(paintArea);
            }
            else
            {
                affectedPaintAreas[affectingTile] = new List<PaintAreaBase>() { paintArea };
            }
        }

        private bool AreNeighbours(PaintAreaBase paintArea1, PaintAreaBase paintArea2)
        {
            return paintArea1.GetAreaGlobalVerts().Any(globalVert => Vector3.Distance(globalVert, paintArea2.GetClosestPointTo(globalVert)) < 1);
        }

        #region Events
        private void OnTileCollected(Tile collectedTile, bool replaced)
        {
            // Tiles outside the last cluster's map, or collected before any cluster event, are
            // ignored.
            if (affectedAreas.ContainsKey(collectedTile))
            {
                foreach (var affectedArea in affectedAreas[collectedTile])
                {
                    affectedArea.ApplyState(false);
                }
            }
        }
        #endregion
    }
}
