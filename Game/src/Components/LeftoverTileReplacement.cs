/*
 * Keeps tiles of the chosen tags from being left over. When a tile whose tag is in ReplacableTags
 * starts being collected, two kinds of match get a random global spawner tag: other safe-area
 * tiles with that tag that are under collection, and containers holding that tag. Tiles are
 * registered as they are added, and the whole safe area is registered again whenever a stage
 * transition finishes. Replaceable tiles get a collection handler, and containers are remembered
 * per contained tag until that tag is next collected.
 */
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
    [Component("LeftoverTileReplacement", false)]
    public class LeftoverTileReplacement : Component
    {
        [Choice("Tags")]
        public List<string> ReplacableTags { get; set; }

        private Dictionary<string, string> Tags => GameApplication.Instance.World.GetGlobalComponent<ItemDataTable>().TagsDict;
        private Level level => World.GetGlobalComponent<Level>();

        private Dictionary<string, List<Container>> leftoverTileContainers =
            new Dictionary<string, List<Container>>();

        public override void OnStart()
        {
            World.GetGlobalComponent<EventManager>().OnTileAdded += SetTileEvents;
            World.GetGlobalComponent<EventManager>().OnStageTransitionFinished += SetEventsOnStage;
        }

        protected override void OnDestroy()
        {
            leftoverTileContainers.Clear();
        }

        private void SetEventsOnStage(Stage stage)
        {
            level.TilesOnStageInSafeArea.ForEach(tile => SetTileEvents(tile));
        }

        private void SetTileEvents(Tile tile)
        {
            var container = tile.GetComponent<Container>();
            var containedTag = container?.GetContainedTag();
            if (ReplacableTags.Contains(tile.Tag))
            {
                // Removing before adding keeps a single subscription when a tile is seen both on
                // addition and on a stage transition.
                tile.OnBeingCollected -= OnKeyBeingCollected;
                tile.OnBeingCollected += OnKeyBeingCollected;
            }
            else if (container != null && ReplacableTags.Contains(containedTag))
            {
                if (!leftoverTileContainers.ContainsKey(containedTag))
                {
                    leftoverTileContainers.Add(containedTag, new List<Container>());
                }

                // The same remove-then-add keeps each container listed once per tag.
                leftoverTileContainers[containedTag].Remove(container);
                leftoverTileContainers[containedTag].Add(container);
            }
        }

        private void OnKeyBeingCollected(Tile tile)
        {
            string pickedTag = null;
            var itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            var leftoverMatches = level.TilesOnStageInSafeArea.FindAll(tileOnStage =>
                tileOnStage.Tag == tile.Tag && (object)tileOnStage != (object)tile);
            foreach (var leftoverMatch in leftoverMatches)
            {
                if (level.IsTileUnderCollection(leftoverMatch))
                {
                    // Each replaced tile gets its own random pick from the global spawner tags.
                    pickedTag = Random.Pick(level.GetGlobalSpawnerTags(), RandomType.Default);
                    var pickedFileName = itemDataTable.GetFileName(pickedTag);
                    var go = level.TileSpawner.GenerateTileByTemplateOrTableName(pickedFileName, false);
                    var newTile = go.GetComponent<Tile>();
                    level.ReplaceTile(newTile, leftoverMatch, false, true, false);
                }
            }

            if (leftoverTileContainers.ContainsKey(tile.Tag))
            {
                foreach (var container in leftoverTileContainers[tile.Tag])
                {
                    pickedTag = Random.Pick(level.GetGlobalSpawnerTags(), RandomType.Default);
                    container.ReplaceContainedTile(pickedTag);
                }

                // The entry is dropped after replacement, so a later tile of the same tag finds no
                // containers unless new ones have been registered.
                leftoverTileContainers.Remove(tile.Tag);
            }
        }
    }
}
