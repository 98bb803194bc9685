/*
 * Builds a tile-to-change shuffle map from given tiles, with an optional first tile.
 */
using System.Collections.Generic;

namespace Game.Scripts.Shuffling.ShuffleMethods
{
    public interface IShuffleMethod
    {
        Dictionary<Tile, ShuffleChange> CollectChanges(IEnumerable<Tile> fromTiles, Tile firstTile = null);
    }
}
