/*
 * Attaches one collection tile action component to each cluster element's tile, choosing its kind
 * from the public flags. Callers set the flags, cluster, callbacks and board conditions before
 * calling CollectClusterElement. The skill-over path uses only the element's collection delay, and
 * the delayed path adds the powerup callback and provider type. Swoop and default both go through
 * the full TileCollecting initialization. Every path except skill-over reads Cluster, so it must
 * be set before those paths run.
 */
using System;
using Game.Scripts.Conditions;
using Game.Scripts.TapLogic;
using Game.Scripts.TileActions.TileSwoop;
using Ixtarex.Engine;

namespace Game.Scripts.TileActions
{
    /// <summary>
    /// Picks one tile action per cluster element; the flags are checked in order skill-over,
    /// delayed, swoop, default, so only the first set flag applies.
    /// </summary>
    public class TileCollectingFactory
    {
        public Cluster Cluster;
        public TileCollectionCondition[] BoardConditions;
        public bool IsSkillOverCollection = false;
        public bool IsDelayedCollection = false;
        public bool IsSwoopCollecting = false;
        /// <summary>
        /// Only swoop and default collecting receive this flag, so skill-over and delayed
        /// collection never make objective flyers from here.
        /// </summary>
        public bool IsObjectiveFlyerEnabled;
        
        public Action<Tile> OnPowerupTileDelayedActivation;
        public Action<Tile> OnTileCollected;
        public Action<string> OnTileCollectionAnimationComplete;
        
        public void CollectClusterElement(IClusterElement clusterElement)
        {
            AssertHasNoTileAction(clusterElement);

            if (IsSkillOverCollection)
            {
                AddTilePostSkillCollection(clusterElement);
            }
            else if (IsDelayedCollection)
            {
                AddTileDelayedCollecting(clusterElement);
            }
            else if (IsSwoopCollecting)
            {
                AddTileSwoopCollecting(clusterElement);
            }
            else
            {
                AddTileDefaultCollecting(clusterElement);
            }
        }

        /// <summary>
        /// The result is computed but never stops collection.
        /// </summary>
        private bool AssertHasNoTileAction(IClusterElement clusterElement)
        {
            var result = !clusterElement.Tile.HasAction;
            var msg = $"{nameof(clusterElement)} {clusterElement} " +
                      "already have TileAction";

            return result;
        }

        private void AddTilePostSkillCollection(IClusterElement clusterElement)
        {
            TileSkillOverCollecting tileCollecting = clusterElement.Tile.GameObject.AddComponent<TileSkillOverCollecting>();
            // Only the delay is passed, so the tile starts with no collected callback and a User
            // provider; the Skill provider applies later, when the skill ends.
            tileCollecting.Init(clusterElement.CollectionDelay);
        }
        
		private void AddTileDelayedCollecting(IClusterElement clusterElement)
		{
			TileDelayedCollecting tileCollecting = clusterElement.Tile.GameObject.AddComponent<TileDelayedCollecting>();
			// Delayed collecting gets the powerup delayed-activation callback instead of
			// OnTileCollected.
			tileCollecting.Init(clusterElement.CollectionDelay, OnPowerupTileDelayedActivation, Cluster.ProviderType);
		}

		private void AddTileSwoopCollecting(IClusterElement clusterElement)
		{
			TileSwoopCollecting tileCollecting = clusterElement.Tile.GameObject.AddComponent<TileSwoopCollecting>();
			// Swoop collecting is initialized exactly like the default path.
			FullyInitTileCollecting(tileCollecting, clusterElement.CollectionDelay);
			// Swooping pieces follow the cluster's first tile, so the cluster must have one.
			tileCollecting.FollowTarget = Cluster.FirstTile.GameObject;
		}
		
        private void AddTileDefaultCollecting(IClusterElement clusterElement)
        {
            TileCollecting tileCollecting = clusterElement.Tile.GameObject.AddComponent<TileCollecting>();
            FullyInitTileCollecting(tileCollecting, clusterElement.CollectionDelay);
        }

        /// <summary>
        /// BoardConditions may be null; TileCollecting then sends a single flyer targeted by the
        /// tile tag.
        /// </summary>
        private void FullyInitTileCollecting(TileCollecting tileCollecting, Time? collectionDelay) 
	        => tileCollecting.Init(collectionDelay, OnTileCollected, IsObjectiveFlyerEnabled, 
		        OnTileCollectionAnimationComplete, Cluster.ProviderType, BoardConditions);
    }
}
