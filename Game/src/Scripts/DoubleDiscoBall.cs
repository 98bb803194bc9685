/*
 * When the AnimChangingDestructibleItem on this object runs out of health, a coroutine waits
 * ClearDelay milliseconds of world time. It then spawns the BoardClearTemplate object at this
 * position and has Level collect a Powerup cluster. The cluster holds that tile plus each tile its
 * Powerup reports as affected, except tiles sharing its tag. OnStop cancels a pending coroutine.
 */
using Game.Scripts;
using Game.Scripts.Destructible;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts
{
    public class DoubleDiscoBall: Component
    {
        public string BoardClearTemplate { get; set; }
        public int ClearDelay { get; set; }

        AnimChangingDestructibleItem destructible;
        private Coroutine coroutine = null;

        public override void OnStart()
        {
            base.OnStart();
            destructible = GetComponent<AnimChangingDestructibleItem>();
            destructible.OnHealthReachedZero += OnDestructibleHealthReachedZero;
        }

        public override void OnStop()
        {
            base.OnStop();
            if(coroutine != null)
            {
                coroutine.Cancel(false);
            }
        }

        void OnDestructibleHealthReachedZero()
        {
            coroutine = GameObject.AddComponent<Coroutine>(ClearBoard());
        }

        IEnumerator ClearBoard()
        {
            var world = GameApplication.Instance.World;
            // With ClearDelay 500, the loop yields once per frame until world time reaches 500 ms
            // past the start; a value of 0 or less skips the wait.
            var endTime = world.TotalTime + Time.FromMilliseconds(ClearDelay);
            while (world.TotalTime < endTime)
            {
                yield return null;
            }

            Cluster cluster = new Cluster(Time.Zero, ClusterProviderType.Powerup, null);
            var go = World.Root.AddGameObjectFromFile(BoardClearTemplate, position: GameObject.WorldPosition);
            var boardClearTile = go.GetComponent<Tile>();
            cluster.AddElement(new ClusterElement() { Tile = boardClearTile });

            // Affected tiles with the spawned tile's own tag are left out, and each remaining tile
            // goes into its own new cluster layer.
            var affectedTiles = go.GetComponent<Powerup>().GetAffectedTiles().Where(t => t.Tag != boardClearTile.Tag);

            cluster.AddEachToNewLayer(affectedTiles, null);
            World.GetGlobalComponent<Level>().CollectCluster(cluster, false);
        }

    }
}
