/*
 * Gives a cluster's centre as the average world position of its tiles' game objects.
 */
using System.Linq;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Characters.Utils
{

    internal static class ClusterExtension
    {
        public static Vector3 GetCenter(this Cluster cluster)
        {
            return cluster.TilesInCluster.Average(tile => tile.GameObject.WorldPosition);
        }
    }
}
