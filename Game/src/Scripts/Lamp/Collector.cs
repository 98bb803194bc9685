/*
 * Finds the enabled lamps on the stage's safe-area tiles. Only when every one is turned on does it
 * disable each lamp, remove its DestructibleItem, and schedule the Level to collect its tile after
 * a short random delay.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Destructible;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Scripts.Lamp
{
    public class Collector
    {
        /// <summary>
        /// X and Y are the minimum and maximum delay in seconds, so each lamp waits between 0.3 and
        /// 0.31 s.
        /// </summary>
        private readonly Vector2 DestroyDelayInterval = new Vector2(0.3f, 0.31f);
        
        private Level Level => GameApplication.Instance.World.GetGlobalComponent<Level>();
        
        public void TryCollectLamps()
        {
            IEnumerable<Lamp> activeLamps = FindActiveLampsOnCurrentStage();
            // All returns true for an empty sequence; with no active lamps, Collect receives an
            // empty array and does nothing.
            bool allLampsAreOn = activeLamps.All(Lamp => Lamp.IsTurnedOn);
            if (allLampsAreOn)
            {
                // ToArray materialises the lazy query first. The query filters on Enabled, which
                // Collect clears, so re-enumerating it during collection would skip lamps.
                Collect(activeLamps.ToArray());
            }
        }

        private IEnumerable<Lamp> FindActiveLampsOnCurrentStage()
        {
            Level level = GameApplication.Instance.World.GetGlobalComponent<Level>();
            IEnumerable<Lamp> lamps = level.TilesOnStageInSafeArea
                .Select(tile => tile.GetComponentInChildren<Lamp>())
                .Where(lamp => lamp != null && lamp.Enabled);
            return lamps;
        }

        private void Collect(Lamp[] lamps)
        {
            for (int i = 0; i < lamps.Length; i++)
            {
                Collect(lamps[i]);
            }
        }
        
        private void Collect(Lamp lamp)
        {
            // Disabling first keeps this lamp out of later FindActiveLampsOnCurrentStage results,
            // so a repeated trigger does not collect it twice.
            lamp.Enabled = false;
            
            RemoveDestructibleItem(lamp);
            
            Level level = GameApplication.Instance.World.GetGlobalComponent<Level>();
            Tile tile = lamp.GetComponent<Tile>();
            Time delay = GenerateCollectDelay();
            // The same random delay is used for the timer and is also passed to CollectTile.
            DelayedAction.AddComponent(lamp.GameObject, delay, () => level.CollectTile(tile, delay, ClusterProviderType.User));
        }
        
        private void RemoveDestructibleItem(Lamp lamp)
        {
            DestructibleItem destructibleItem = lamp.Destructible;
            GameObject go = destructibleItem.GameObject;
            go.RemoveComponent(destructibleItem);
        }
        
        private Time GenerateCollectDelay() => 
            Time.FromSeconds(Random.Range(DestroyDelayInterval.X, DestroyDelayInterval.Y));
    }
}
