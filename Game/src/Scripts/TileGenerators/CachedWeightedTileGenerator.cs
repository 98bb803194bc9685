/*
 * Picks tile item data by weight and can record picks so that later calls replay them in order
 * instead of rolling again. Generate spawns the picked item's template and can enqueue it;
 * GenerateTileData drains that queue first while UseCachedTileData is on.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.DataTables;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.TileGenerators
{
    public class CachedWeightedTileGenerator : WeightedTileGenerator, IFastAccess
    {
        private readonly Queue<ItemData> cachedTileDatas = new Queue<ItemData>();

        public bool UseCachedTileData { get; set; } = false;

        /// <summary>
        /// Declared with new, so a call through a WeightedTileGenerator reference runs the base
        /// Generate and never caches.
        /// </summary>
        public new GameObject Generate(BoxCollider2D spawnArea = null, bool cacheTileData = false)
        {
            var itemData = GenerateTileData();
            var filename = itemData.TemplateFilename;
            // An item without a template file yields null and is not cached.
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            if (cacheTileData)
            {
                cachedTileDatas.Enqueue(itemData);
            }

            return World.CreateObjectFromFile(filename, null, TileGenerator.RandomizePosition(spawnArea));
        }

        public override ItemData GenerateTileData()
        {
            var useCachedTileData = cachedTileDatas.Any() && UseCachedTileData;
            var itemData = useCachedTileData ? cachedTileDatas.Dequeue() : base.GenerateTileData();
            return itemData;
        }
    }
}
