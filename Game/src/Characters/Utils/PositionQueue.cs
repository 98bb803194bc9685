/*
 * Holds the world positions of a cluster's tiles and hands them out in tile order.
 */
using Game.Scripts;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;

using System.Collections.Generic;

namespace Game.Characters.Utils
{
    internal class PositionQueue
    {
        public int Count { get { return positions.Count; } }
        public bool IsEmpty { get { return positions.Count == 0; } }

        /// <summary>
        /// Replaces rather than appends, because the previous contents are cleared first.
        /// </summary>
        public void Enqueue(Cluster cluster)
        {
            positions.Clear();
            cluster.TilesInCluster.ForEach(tile => positions.Enqueue(tile.GameObject.WorldPosition));
        }
        /// <summary>
        /// Throws InvalidOperationException when empty, so check IsEmpty first.
        /// </summary>
        public Vector3 Dequeue() { return positions.Dequeue(); }

        private readonly Queue<Vector3> positions = new Queue<Vector3>();
    }
}
