/*
 * Picks tiles at random, weighted by a per-table list of item ids and weights. Init loads the list
 * for a table name and enables the component only when that list has entries. The pick methods
 * return an id, GetTileData maps the id to ItemData through the item table, and Generate
 * instantiates that data's template at a random point in the spawn area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Scripts.TileGenerators
{
    [Component("Scripts/Tile generators/WeightedTileGenerator", false)]
    public class WeightedTileGenerator : TileGenerator
    {
        ItemDataTable itemDataTable;

        [TemplateIgnore(true)]
        public IReadOnlyList<WeightedElement<string>> Data { get; set; }

        public string RandomizeItemId()
        {
            // Each id's weight is found by its first matching entry, so a repeated id uses the
            // weight of its earliest entry.
            var itemId = Random.WeightedPick(Data.Select(x => x.Id), (id) => Data.First(x => x.Id == id).Weight, null, RandomType.TileGenerator);
            return itemId;
        }

        public string RandomizeItemIdAboveWeight(int minWeight)
        {
            // Same pick, but only ids whose weight is at least minWeight can be chosen.
            var itemId = Random.WeightedPick(Data.Select(x => x.Id), (id) => Data.First(x => x.Id == id).Weight,
                id => Data.First(x => x.Id == id).Weight >= minWeight, RandomType.TileGenerator);
            return itemId;
        }

        internal string RandomizeItemIdExcept(List<string> invalidIds)
        {
            // Same pick, but ids listed in invalidIds can never be chosen.
            var itemId = Random.WeightedPick(Data.Select(x => x.Id), (id) => Data.First(x => x.Id == id).Weight, (id) => invalidIds.Contains(Data.First(x => x.Id == id).Id) == false, RandomType.TileGenerator);
            return itemId;
        }

        public override GameObject Generate(BoxCollider2D spawnArea = null)
        {
            var tileFile = GenerateTileData()?.TemplateFilename;
            if (string.IsNullOrEmpty(tileFile))
            {
                return null;
            }

            return World.CreateObjectFromFile(tileFile, position: RandomizePosition(spawnArea));
        }

        /// <summary>
        /// Returns null both when no id is picked and when the picked id has no entry in the item
        /// table.
        /// </summary>
        public override ItemData GenerateTileData()
        {
            var itemId = RandomizeItemId();
            if (string.IsNullOrEmpty(itemId))
            {
                return null;
            }

            return GetTileData(itemId);
        }

        public ItemData GetTileData(string itemId)
        {
            ItemData itemData = null;
            itemDataTable.Items.TryGetValue(itemId, out itemData);
            return itemData;
        }

        public override void Init(string tableName)
        {
            itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            Data = World.GetGlobalComponent<TileGenerationWeightDataTable>().GetTileWeights(tableName);
            Enabled = Data.Any();
        }

        /// <summary>
        /// Init with the option to remove tiles incompatible with containers
        /// </summary>
        /// <param name="tableName"></param>
        public void Init(string tableName, bool isContainer)
        {
            Init(tableName);

            if (isContainer)
            {
                // The container filter runs after Init, so it only narrows the list Init loaded.
                Data = Data.Where(x=>x.EnabledInContainer).ToList();
            }
        }

        /// <summary>
        /// Initializes only when the weight table has a key with this name; otherwise it returns
        /// false and leaves Data and Enabled untouched.
        /// </summary>
        public bool TryInit(string templateOrTableName)
        {
            TileGenerationWeightDataTable table = World.GetGlobalComponent<TileGenerationWeightDataTable>();
            if (table != null && table.Table_Values.ContainsKey(templateOrTableName))
            {
                Init(templateOrTableName);
                return true;
            }

            return false;
        }

    }
}
