/*
 * Regenerates one health point at the end of a move in which no counted cluster contained this
 * item's tile. OnStart subscribes to move and cluster events. A move hooks OnMoveEnded, which
 * unhooks itself, heals if needed and resets the hit flag for the next move.
 */
using System;
using System.Linq;
using Ixtarex.Engine;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Util;

namespace Game.Scripts.Destructible
{
    public class RegenerativeAnimChangingDestructibleItem : AnimChangingDestructibleItem
    {
        /// <summary>
        /// Accumulates over all clusters collected during the current move; cleared in OnMoveEnded.
        /// </summary>
        private bool gotHit;
        private EventManager EventManager => World.GetGlobalComponent<EventManager>();
        private GameLogic GameLogic => World.GetGlobalComponent<GameLogic>();
        private Tile Tile => GetComponent<Tile>();
        
        public override void OnStart()
        {
            base.OnStart();
            EventManager.OnMoved += OnMoved;
            EventManager.BeforeClusterCollectionStarted += OnBeforeClusterCollectionStarted;
        }
        
        public override void OnStop()
        {
            base.OnStop();
            EventManager.OnMoved -= OnMoved;
            GameLogic.OnMoveEnded -= OnMoveEnded;
            EventManager.BeforeClusterCollectionStarted -= OnBeforeClusterCollectionStarted;
        }

        private void OnMoved(Tile obj)
        {
            GameLogic.OnMoveEnded += OnMoveEnded;
        }

        private void OnBeforeClusterCollectionStarted(Cluster cluster, bool hasFollowUp)
        {
            var providerType = cluster.ProviderType;
            var wasDirectlyHit = cluster.TilesInCluster.Contains(Tile);
            // Clusters from explosive boosters or skills are not counted as hits, so they do not
            // block regeneration.
            wasDirectlyHit = wasDirectlyHit && providerType != ClusterProviderType.ExplosiveBooster &&
                             providerType != ClusterProviderType.Skill;
            // ORed so that one counted hit among several clusters in the same move still blocks
            // healing.
            gotHit = wasDirectlyHit || gotHit;
        }

        private void OnMoveEnded()
        {
            GameLogic.OnMoveEnded -= OnMoveEnded;
            // Zero health means destroyed and full health has nothing to restore; for example, 2
            // of 3 with no hit becomes 3.
            if (CurrentHealth != 0 && CurrentHealth != MaximumHealth && !gotHit)
            {
                IsHealing = true;
                CurrentHealth++;
            }

            gotHit = false;
        }
    }
}
