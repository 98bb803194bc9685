using System.Collections.Generic;
using Ixtarex.Engine;
using System.ComponentModel;
using Ixtarex.Util;

namespace Game.Scripts.TapLogic
{
    /// <summary>
    /// Provides a selection of tiles which are affected (get powerups, burn, etc.) when the tile on which
    /// cluster providers are added gets tapped or auto-collected
    /// </summary>
    public abstract class ClusterProviderBase : Ixtarex.Engine.Component
    {
        [Category("Config")]
        public abstract ClusterProviderType ProviderType { get; }

        /// <summary>
        /// Default replacement used by GetReplaceTilesTo; subclasses may choose per tile instead.
        /// </summary>
        [Category("Config")]
        [FileName("All", "*.tx")]
        public string ReplaceTilesTo { get; set; }

        [Category("Config")]
        [Description("Delay between tile collections in the cluster. The delay is " +
                     "based on distance. The distance unit is the tile size.")]
        public Time ClusterDelay { get; set; } = Time.FromSeconds(0.008f);

        [Category("Config")]
        [Description("Initial delay, before the first tile gets collected.")]
        public Time InitialDelay { get; set; } = Time.FromSeconds(0);

        /// <summary>
        /// Subclasses decide each tile's delay, given the tile and how many tiles the provider
        /// affects.
        /// </summary>
        public abstract Time CalcDelay(
            Tile tile,
            int affectedTilesCount);

        public abstract EndingAction GetActionOnEnd(Tile tile);

        /// <summary>
        /// Gets the tiles affected by this cluster provider. If the returned tiles are not empty, the ReplaceTilesTo
        /// param will be used to replace the returned tiles.
        /// </summary>
        /// <returns>A collection of tiles</returns>
        public abstract IEnumerable<Tile> GetAffectedTiles();

        /// <summary>
        /// Returning the shared config value means every tile is replaced with the same thing
        /// unless overridden.
        /// </summary>
        public virtual string GetReplaceTilesTo(Tile tile) => ReplaceTilesTo;

        /// <summary>
        /// Hook called after a tile was replaced, with the tile it became; does nothing by default.
        /// </summary>
        public virtual void OnTileReplaced(Tile replacedTo) { }
    }
}
