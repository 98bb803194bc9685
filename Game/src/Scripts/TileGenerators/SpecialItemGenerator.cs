/*
 * Decides when special items spawn, based on how many balls the player has popped. Each Data entry
 * has a counter, set to a random value between its MinBall and MaxBall, that counts down as
 * clusters are collected. Concurrent generators all count down together. Sequential generators
 * take turns, and pops spill over from one to the next. GenerateTileData hands out an item once a
 * counter reaches zero, or whenever board-count limits demand one. Init must run before collection
 * events or generation.
 */
using System.Collections.Generic;
using Game.DataTables;
using Game.Scripts.Conditions;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System.Linq;
using Game.Scripts.TapLogic;

namespace Game.Scripts.TileGenerators
{
    [Component("Scripts/Tile generators/SpecialItemGenerator", false)]
    public class SpecialItemGenerator : TileGenerator
    {
        ItemDataTable itemDataTable;

        /// <summary>
        /// One counter per Data entry, at the same index. A value of zero or less means that entry
        /// is ready to spawn.
        /// </summary>
        int[] ballCounters;

        /// <summary>
        /// popCount holds pops that sequential counters have not yet absorbed. The two indices are
        /// the round-robin start points for concurrent and sequential entries.
        /// </summary>
        int popCount = 0;
        int nextSequencialIdx = 0;
        int nextConcurrentIdx = 0;

        /// <summary>
        /// Entries in this set are skipped by EnumerateIndices: finite sequential entries after
        /// they spawn once, and smart entries once a matching tile condition fires.
        /// </summary>
        HashSet<SpecialItemGeneratorData> disabledGenerators;

        [TemplateIgnore(true)]
        public IReadOnlyList<SpecialItemGeneratorData> Data { get; set; }

        public override void OnStart()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected += OnClusterCollected;
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected -= OnClusterCollected;
        }

        public override GameObject Generate(BoxCollider2D spawnArea = null)
        {
            var itemData = GenerateTileData();
            if (itemData != null)
            {
                return World.CreateObjectFromFile(itemData.TemplateFilename,position: RandomizePosition(spawnArea));
            }

            return null;
        }

        public override void Init(string tableName)
        {
            itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            Data = World.GetGlobalComponent<SpecialItemGeneratorDataTable>().GetData(tableName);

            // With empty data the generator is disabled, and the counters and disabled set stay
            // unallocated.
            if (Data.Any())
            {
                Enabled = true;

                ballCounters = new int[Data.Count];
                for (int i = 0; i < Data.Count; i++)
                {
                    ResetCounter(i);
                }

                disabledGenerators = new HashSet<SpecialItemGeneratorData>();
            }
            else
            {
                Enabled = false;
            }
        }

        /// <summary>
        /// Attached to TileConditionFulfilled through AddCondition. It turns off every Smart entry
        /// whose ItemID equals the fulfilled tag.
        /// </summary>
        void CheckGenerationRules(string tag)
        {
            foreach (var generatorData in Data)
            {
                if (generatorData.GenerationRule == ItemGenerationRule.Smart && generatorData.ItemID == tag && !disabledGenerators.Contains(generatorData))
                {
                    disabledGenerators.Add(generatorData);
                }
            }
        }

        /// <summary>
        /// Example: with sequential counters [5, 8] starting at index 0 and a cluster of 7, index 0
        /// absorbs 5 and drops to 0, then index 1 takes the remaining 2 and drops to 6, and
        /// popCount ends at 0.
        /// </summary>
        public void OnClusterCollected(Cluster cluster)
        {
            foreach (var idx in EnumerateIndices(0, ItemGenerationOrder.Concurrent))
            {
                ballCounters[idx] -= cluster.Count;
            }

            popCount += cluster.Count;

            foreach (var idx in EnumerateIndices(nextSequencialIdx, ItemGenerationOrder.SequentialEndless, ItemGenerationOrder.SequentialFinite))
            {
                if (ballCounters[idx] <= popCount)
                {
                    popCount -= ballCounters[idx];
                    ballCounters[idx] = 0;
                }
                else 
                {
                    ballCounters[idx] -= popCount;
                    popCount = 0;
                    break;
                }
            }
        }

        public override ItemData GenerateTileData()
        {
            ItemData result = null;

            // Concurrent entries are tried round-robin, and the first one ready wins. Its index
            // plus one becomes the next start, and the modulo in EnumerateIndices wraps it past
            // the end.
            foreach (var idx in EnumerateIndices(nextConcurrentIdx, ItemGenerationOrder.Concurrent))
            {
                if (IsSpawnConditionFulfilled(idx))
                {
                    result = SpawnItemDataOnly(idx);
                    nextConcurrentIdx = idx + 1;
                    break;
                }
            }

            if (result == null)
            {
                // Only the first active sequential entry is tested. The break runs whether or not
                // it spawned, so later entries wait until this one produces.
                foreach (var idx in EnumerateIndices(nextSequencialIdx, ItemGenerationOrder.SequentialEndless, ItemGenerationOrder.SequentialFinite))
                {
                    if (IsSpawnConditionFulfilled(idx))
                    {
                        result = SpawnItemDataOnly(idx);
                        nextSequencialIdx = idx + 1;
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Walks every index once, starting at startIdx and wrapping around. Example: with 4
        /// entries and startIdx 3, it visits 3, 0, 1, 2, skipping disabled entries and entries
        /// whose order is not listed.
        /// </summary>
        IEnumerable<int> EnumerateIndices(int startIdx, params ItemGenerationOrder[] orders)
        {
            for (int i = 0; i < Data.Count; i++)
            {
                var idx = (startIdx + i) % Data.Count;
                var generatorData = Data[idx];

                if (disabledGenerators.Contains(generatorData))
                    continue;

                if (!orders.Contains(generatorData.GenerationOrder))
                    continue;

                yield return idx;
            }
        }

        internal void AddCondition(TileCollectionCondition tileCondition)
        {
            tileCondition.TileConditionFulfilled += CheckGenerationRules;
        }

        private void ResetCounter(int i)
        {
            var counter = Data[i];
            // The random amount is added rather than assigned, so a counter that overshot below
            // zero carries its surplus into the next interval.
            ballCounters[i] += Random.Range(counter.MinBall, counter.MaxBall, RandomType.TileGenerator);
        }


        ItemData SpawnItemDataOnly(int idx)
        {
            ResetCounter(idx);

            var generatorData = Data[idx];

            if (generatorData.GenerationOrder == ItemGenerationOrder.SequentialFinite)
            {
                disabledGenerators.Add(generatorData);
            }

            itemDataTable.Items.TryGetValue(generatorData.ItemID, out var itemData);
            return itemData;
        }

        bool IsSpawnConditionFulfilled(int idx)
        {
            // The board is counted only when a limit is set. The value -1 makes "under max" true
            // against a MaxOnBoard of 0, so an unlimited entry depends on its counter alone.
            var currentOnBoard = -1;

            if (Data[idx].MinOnBoard > 0 || Data[idx].MaxOnBoard > 0)
            {
                currentOnBoard = CountItemOnBoard(Data[idx].ItemID);
            }

            var belowMinOnBoard = Data[idx].MinOnBoard > 0 && currentOnBoard < Data[idx].MinOnBoard;
            var underMaxOnBoard = currentOnBoard < Data[idx].MaxOnBoard;

            // Being below MinOnBoard forces a spawn regardless of the counter. Example: with
            // MinOnBoard 2 and one such tile on the board, it spawns; with MaxOnBoard 3 and three
            // on the board, a finished counter is not enough.
            var canGenerateItem = belowMinOnBoard || (ballCounters[idx] <= 0 && underMaxOnBoard);
            return canGenerateItem;
        }

        int CountItemOnBoard(string tag)
        {
            return World.GetGlobalComponent<Level>().AllTiles.Count(x => x.Tag == tag);
        }
    }
}
