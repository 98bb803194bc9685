/*
 * Looks up the item data for TileTagToSpawn in the world's global ItemDataTable. If it is found, a
 * RussianDollSpawner is built from the spawn points, count, delay and speed. Init must run before
 * Spawn. When the lookup fails, the spawner stays null and Spawn does nothing.
 */
using System.Collections.Generic;
using Game.DataTables;
using Ixtarex.Engine;
using Time = Ixtarex.Engine.Time;

namespace Game.Scripts.RaspberryBush
{
    public class Spawner
    {
        private RussianDollSpawner russianDollSpawner;

        public List<GameObject> SpawnPoints { get; set; }
        public string TileTagToSpawn { get; set; }
        /// <summary>
        /// Defaults to 4. RaspberryBush also uses this as the hit interval between spawns, so a
        /// zero here makes its modulo check throw DivideByZeroException.
        /// </summary>
        public int SpawnCount { get; set; } = 4;
        public Time FlyerDelay { get; set; }
        public float FlyerSpeed { get; set; }

        public void Init()
        {
            var itemToSpawnData = CreateItemToSpawnData();
            if (itemToSpawnData != null)
            {
                russianDollSpawner = CreateRussianDollSpawner(itemToSpawnData);
            }
        }

        public void Spawn()
        {
            // The null-conditional call covers both a failed lookup in Init and a Spawn that comes
            // before Init.
            russianDollSpawner?.SpawnContent();
        }

        private ItemData CreateItemToSpawnData()
        {
            var world = GameApplication.Instance.World;
            var itemDataTable = world.GetGlobalComponent<ItemDataTable>();

            // On a missing tag, TryGetValue leaves itemToSpawnData null, which Init checks before
            // building the spawner.
            bool success = itemDataTable.Items.TryGetValue(TileTagToSpawn, out ItemData itemToSpawnData);
            if (!success)
            {
                LogErrorCreateItemToSpawnData();
            }

            return itemToSpawnData;
        }

        private void LogErrorCreateItemToSpawnData()
        {
            const string where = nameof(RaspberryBush) + "." + nameof(Spawner);
            var reason = $"Could not find item data for {TileTagToSpawn}!";
        }

        private RussianDollSpawner CreateRussianDollSpawner(ItemData itemToSpawnData)
        {
            // SpawnPoints is copied into an array here, so later edits to the list do not reach
            // the built spawner.
            return new RussianDollSpawner
            {
                FlyerStartPoints = SpawnPoints.ToArray(),
                NumOfSpawn = SpawnCount,
                ItemToSpawnData = itemToSpawnData,
                WaitBeforeFly = FlyerDelay,
                FlyerSpeed = FlyerSpeed,
            };
        }
    }
}
