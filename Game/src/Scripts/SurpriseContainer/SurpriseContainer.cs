/*
 * Spawns surprise items when the AnimChangingDestructibleItem on the same object reports its
 * health reached zero. With input blocked, it picks one random SurpriseSettings entry and looks up
 * its ItemData. When no stage transition is running, it sends flyers from this object to random
 * replaceable tiles and gathers them into one cluster. Any part of Count not placed on the board
 * goes to the CollectibleSpawnHandler queue, and the cluster is then collected by the level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.Scripts.Destructible;
using Game.Scripts.Spawning;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Time = Ixtarex.Engine.Time;

namespace Game.Scripts.SurpriseContainer
{
    [Component("Scripts/SurpriseContainer")]
    public class SurpriseContainer : Component
    {
        /// <summary>
        /// Set in OnStart and used again in OnStop to remove the same handler.
        /// </summary>
        private AnimChangingDestructibleItem destructible;

        public float FlyerSpeed { get; set; }

        public float WaitBeforeFly { get; set; }

        /// <summary>
        /// Pool of settings that SpawnSurprises picks one entry from at random.
        /// </summary>
        [AllowNull]
        public List<SurpriseSettings> TileTypes { get; set; } = new List<SurpriseSettings>();

        public override void OnStart()
        {
            base.OnStart();

            destructible = GetComponent<AnimChangingDestructibleItem>();
            destructible.OnHealthReachedZero += OnDestructibleHealthReachedZero;
        }

        public override void OnStop()
        {
            base.OnStop();

            destructible.OnHealthReachedZero -= OnDestructibleHealthReachedZero;
        }

        private void OnDestructibleHealthReachedZero()
        {
            // The block scope is disposed when SpawnSurprises returns, including its early
            // returns.
            using (World.GetGlobalComponent<InputHandler>().BlockInput(nameof(SurpriseContainer)))
            {
                SpawnSurprises();
            }
        }

        private void SpawnSurprises()
        {
            var level = World.GetGlobalComponent<Level>();
            var stagedLevel = World.GetGlobalComponent<StagedLevel>();
            var totalCount = 0;
            var randomTiles = new List<Tile>();
            var finalCluster = new Cluster(Time.Zero, ClusterProviderType.Skill);
            var typeToSpawn = TileTypes.RandomElement();
            ItemData itemToSpawnData = null;
            // Nothing spawns when no entry is picked or its TileType is not a key in
            // ItemDataTable.Items.
            if (typeToSpawn == null
                || !World.GetGlobalComponent<ItemDataTable>().Items.TryGetValue(typeToSpawn.TileType, out itemToSpawnData))
            {
                return;
            }

            // During a stage transition no tiles are targeted, so randomTiles stays empty and the
            // whole Count is queued.
            if (!stagedLevel.IsInTransition)
            {
                randomTiles = level.GetRandomReplaceableTiles(typeToSpawn.Count);
                foreach (var tile in randomTiles)
                {
                    var clusterElement = level.CreateFlyerTo(GameObject, tile, itemToSpawnData, Time.FromSeconds(WaitBeforeFly), FlyerSpeed);
                    finalCluster.AddElement(clusterElement);
                }

            }
            // Covers tiles the level did not return: with Count 3 and 2 tiles returned, 1 item is
            // queued; during a transition all 3 are.
            totalCount = typeToSpawn.Count - randomTiles.Count;
            AddToSpawnQueue(totalCount, itemToSpawnData);
            // Called even when no flyers were added, so an empty cluster is collected in that
            // case.
            level.CollectCluster(finalCluster);
        }

        private void AddToSpawnQueue(int count, ItemData itemToSpawnData)
        {
            var spawnHandler = World.GetGlobalComponent<CollectibleSpawnHandler>();
            // Adds one queue entry per unit, so zero or a negative count adds nothing.
            for (int i = 0; i < count; i++)
            {
                spawnHandler.AddToSpawnQueue(itemToSpawnData);
            }
        }

        /// <summary>
        /// TileType is the key into ItemDataTable.Items and Count is how many items to spawn,
        /// defaulting to 1.
        /// </summary>
        public class SurpriseSettings
        {
            [Choice("Tags")]
            public string TileType { get; set; }

            public int Count { get; set; } = 1;

            private Dictionary<string, string> Tags => GameApplication.Instance.World.GetGlobalComponent<ItemDataTable>().TagsDict;
        }
    }
}
