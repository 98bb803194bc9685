/*
 * Collects a skill's chosen cluster in two passes. Powerup tiles are collected one by one through
 * a factory marked as skill over-collection, and each is taken out of the cluster. The level then
 * collects whatever tiles remain. A null cluster, or one without a first tile, does nothing.
 */
using System.Linq;
using Game.Scripts.TapLogic;
using Game.Scripts.TileActions;
using Ixtarex.Engine;

namespace Game.Scripts.CharacterSkills
{
    internal class SkillTileCollector
    {
        private readonly Cluster cluster;

        private readonly TileCollectingFactory tileCollectingFactory;

        public SkillTileCollector(Cluster cluster)
        {
            this.cluster = cluster;
            // The flag marks every collection made through this factory as coming from a skill.
            tileCollectingFactory = new TileCollectingFactory {IsSkillOverCollection = true};
        }

        public void CollectCluster()
        {
            if (cluster == null || cluster.FirstTile == null) return;
            CollectPowerupsInCluster();
            // Powerups must go first, because collecting the level cluster afterwards would
            // otherwise include them again.
            CollectClusterByLevel();
        }

        private void CollectPowerupsInCluster()
        {
            // A snapshot array is iterated because each collected powerup is removed from the
            // cluster inside the loop.
            var clusterElements = cluster.ToArray();
            for (int i = 0; i < clusterElements.Length; i++)
            {
                var clusterElement = clusterElements[i];
                if (clusterElement.Tile.IsPowerup)
                {
                    CollectClusterElement(clusterElement);
                }
            }
        }

        private void CollectClusterElement(IClusterElement clusterElement)
        {
            tileCollectingFactory.CollectClusterElement(clusterElement);
            cluster.RemoveTileFromCluster(clusterElement.Tile);
        }

        private void CollectClusterByLevel()
        {
            var world = GameApplication.Instance.World;
            var level = world.GetGlobalComponent<Level>();
            level.CollectCluster(cluster, false);
        }
    }
}
