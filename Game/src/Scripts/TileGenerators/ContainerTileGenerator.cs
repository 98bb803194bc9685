/*
 * Draws container contents from a weighted id list without replacement, so each unit of weight is
 * one draw. Init loads the item table and, given a table name, the weights. Registrate, called
 * once per container, pads the list with an empty-id entry so total weight keeps up with the
 * container count. GenerateTileData picks an entry, spends one unit of its weight and maps its id
 * to item data, and Generate builds an object from it. The empty entry, or an id missing from the
 * item table, yields null and no object.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.DataTables;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.TileGenerators
{
    [Component("Scripts/Tile generators/ContainerTileGenerator", false)]
    public class ContainerTileGenerator : TileGenerator, IFastAccess
    {
        private ItemDataTable itemDataTable;
        private TileGenerationWeightDataTable DataTable { get; set; } = new TileGenerationWeightDataTable();
        /// <summary>
        /// Number of Registrate calls so far; it only grows.
        /// </summary>
        private int containerCount = 0;

        [TemplateIgnore(true)]
        public List<WeightedElement<string>> Data { get; set; }

        public void Registrate(Container container)
        {
            ++containerCount;
            // The sum uses current weights, which picks have already spent. Example: weights
            // summing to 3 and a fourth container give 4 - 3 = 1, so the empty entry gains 1; a
            // fifth gives 5 - 4 = 1 and it gains another.
            var possibleNumberOfItems = containerCount - Data.Sum(x => x.Weight);
            if (possibleNumberOfItems > 0)
            {
                var emptyItem = EnsureEmptyItem();
                emptyItem.Weight += 1;
            }
        }

        private WeightedElement<string> EnsureEmptyItem()
        {
            var emptyItem = Data.FirstOrDefault(x => x.Id == string.Empty);
            if (emptyItem == null)
            {
                emptyItem = new WeightedElement<string>
                {
                    Id = string.Empty,
                    Weight = 0
                };
                Data.Add(emptyItem);
            }

            return emptyItem;
        }

        public override GameObject Generate(BoxCollider2D spawnArea = null)
        {
            var itemData = GenerateTileData();
            if (itemData != null)
            {
                return World.CreateObjectFromFile(itemData.TemplateFilename, null, TileGenerator.RandomizePosition(spawnArea));
            }

            return null;
        }

        public override ItemData GenerateTileData()
        {
            // The weight is spent on every pick, the empty entry included, so later draws see
            // fewer of that id.
            var randomItemId = Random.WeightedPick(Data, id => id.Weight, null, RandomType.TileGenerator);
            if (randomItemId != null)
            {
                randomItemId.Weight -= 1;
            }
            
            if (randomItemId == null || string.IsNullOrEmpty(randomItemId.Id))
            {
                return null;
            }

            ItemData itemData = null;
            // An id absent from the item table leaves itemData null, like the empty entry, though
            // its weight is already spent.
            itemDataTable.Items.TryGetValue(randomItemId.Id, out itemData);
            return itemData;
        }

        public override void Init(string tableName)
        {
            itemDataTable = World.GetGlobalComponent<ItemDataTable>();

            if (tableName != null)
            {
                // The list is refilled in place rather than replaced. Enabled turns false when the
                // table holds no weights for this name.
                Data.Clear();
                Data.AddRange(World.GetGlobalComponent<TileGenerationWeightDataTable>().GetTileWeights(tableName));
                Enabled = Data.Any();
            }
        }
    }
}
