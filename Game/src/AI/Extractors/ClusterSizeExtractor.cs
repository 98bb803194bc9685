/*
 * Builds one feature per available tile, up to 80, in enumeration order: the size of the cluster a
 * tap on that tile would clear. A tap counts only if it affects at least the minimum cluster size
 * or the tile is explosive; otherwise the feature is 0, as are unused slots.
 */
using Game.Scripts;
using Game.Scripts.Powerups;
using Game.Scripts.TapLogic;
using System;
using System.Linq;

namespace Game.AI.Extractors
{
    internal class ClusterSizeExtractor : FeatureExtractor
    {
        private const int MaxNumberOfFeatures = 80;
        private Level level;

        internal ClusterSizeExtractor(Level level, string groupName) : base(groupName)
        {
            this.level = level;

            Features = new float[MaxNumberOfFeatures];
        }

        protected override void ExtractFeature()
        {
            Array.Clear(Features, 0, MaxNumberOfFeatures);

            var index = 0;
            var freeBlastTapLogic = level.GetComponent<Scripts.TapLogic.FreeBlastTapLogic>();

            foreach (var tile in level.AvailableTiles.Take(MaxNumberOfFeatures))
            {
                var clusterSize = 0f;

                Cluster targetCluster = freeBlastTapLogic.GetAffectedCluster(tile, out var affectedTiles, false, false);
                if (affectedTiles != null && (affectedTiles.Count >= Constants.minClusterSize || tile.GetComponent<Explosive>() != null))
                {
                    // A qualifying tap with no cluster, such as one on a lone explosive, gives 0.
                    clusterSize = targetCluster != null ? targetCluster.Count() : 0;
                }

                Features[index] = clusterSize;
                ++index;
            }
        }

        protected override string FeatureToString()
        {
            return string.Join(",", Features);
        }
    }
}
