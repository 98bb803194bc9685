/*
 * Points the character animation at the average world position of an activated cluster's tiles,
 * optionally counting only ball tiles. When filtering is enabled, the ball-only cluster is built
 * as a new Cluster. The average of its tile positions becomes TargetDestinationAbsolute.
 */
using System.Linq;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/TargetDestinationUpdaterByCluster")]
    public class TargetDestinationUpdaterByCluster : Decorator
    {
        public bool IsBallFilterEnabled { get; set; }

        public override void OnSkillClusterActivated(Cluster cluster)
        {
            var filteredCluster = IsBallFilterEnabled ? FilterBalls(cluster) : cluster;
            var center = GetCenter(filteredCluster);
            CharacterAnimationController.TargetDestinationAbsolute = center;
        }

        private Cluster FilterBalls(Cluster cluster)
        {
            // Tiles are removed from a new Cluster built from the original, not from the cluster
            // passed in.
            var filteredCluster = new Cluster(cluster);
            // ToList collects the tiles first, so removing them does not change the sequence being
            // enumerated.
            var nonBallTiles = filteredCluster.TilesInCluster.Where(tile => !tile.IsBall).ToList();
            nonBallTiles.ForEach(nonBallTile => filteredCluster.RemoveTileFromCluster(nonBallTile));
            return filteredCluster;
        }

        private Vector3 GetCenter(Cluster cluster)
        {
            // For example, tiles at (0,0,0) and (2,0,4) average to a center of (1,0,2).
            return cluster.Average((IClusterElement clusterElement) => GetWorldPosition(clusterElement));
        }

        private Vector3 GetWorldPosition(IClusterElement clusterElement)
        {
            return clusterElement.Tile.GameObject.WorldPosition;
        }
    }
}
