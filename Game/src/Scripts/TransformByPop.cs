/*
 * Moves the object toward a target that shifts each time a cluster is collected, by PositionChange
 * times the number of counted tiles. A coroutine steps the kinematic body toward the target at a
 * fixed speed per second and wakes every tile's rigid body each frame. It ends once the target is
 * reached. The updating flag stops a second coroutine from starting while one runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.DataTables;
using Game.Scripts.Destructible;
using Game.Scripts.TapLogic;
using Game.Scripts.Events;
using Game.Utils;

namespace Game.Scripts
{
    [FastImpl]
    [Component("Scripts/Transform By Pop")]
    public class TransformByPop : Component
    {
        private const string kConfigCategory = "Config";

        [Category(kConfigCategory)]
        public List<string> AffectingTags { get; set;} = null;
        [Category(kConfigCategory)]
        public Vector2 PositionChange { get; set;}
        [Category(kConfigCategory)]
        public bool PositionChangeIsTileSize { get; set;} = true;
        [Category(kConfigCategory)]
        public float PositionChangeSpeedPerSecond { get; set;} = 1;

        /// <summary>
        /// Both properties look up the global component on every access.
        /// </summary>
        private Dictionary<string, string>      Tags  => World.GetGlobalComponent<ItemDataTable>().TagsDict;
        private Level                           Level => World.GetGlobalComponent<Level>();

        private Vector2 targetPosition;
        private bool    updating = false;

        public override void OnStart()
        {
            targetPosition = new Vector2(GameObject.WorldPosition);
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected += ClusterCollected;

            var rigidBody = GetComponent<RigidBody2D>();
            if (rigidBody != null)
            {
                // Kinematic, so the body moves only through SetPosition and other bodies don't
                // push it.
                rigidBody.BodyType = RigidBodyType2D.Kinematic;
            }
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnClusterCollected -= ClusterCollected;
        }

        private void ClusterCollected(Cluster cluster)
        {
            int number = cluster.TilesInCluster.Count(TileFilter);
            // For example, PositionChange (0,1) with 3 counted tiles moves the target by (0,22.5)
            // when PositionChangeIsTileSize is true, or by (0,3) when false. Collections arriving
            // mid-move only shift the target.
            targetPosition += PositionChange * number * (PositionChangeIsTileSize ? 7.5f : 1);

            if (!updating)
            {
              StartUpdate();
            }
        }

        private bool TileFilter(Tile tile) {
          // An empty or missing tag list counts every popped tile, tied-up tiles included.
          if (AffectingTags == null || AffectingTags.Count == 0) {
            return true;
          } else {
            return AffectingTags.Contains(tile.Tag) && tile.IsTiedUp == false;
          }
        }

        private void StartUpdate()
        {
            updating = true;
            GameObject.AddComponent<Coroutine>(Update());
        }

        private IEnumerator Update()
        {
            var rigidBody = GetComponent<RigidBody2D>();
            bool run;
            do
            {
                run = false;
                // A zero PositionChange ends the coroutine at once, even if the object is away
                // from the target.
                if (!PositionChange.IsZero)
                {
                    var position = new Vector2(GameObject.WorldPosition);
                    var positionDifference = targetPosition - position;
                    if (!positionDifference.IsZero)
                    {
                        float maxDifference = positionDifference.Length;
                        float step = World.DeltaTime.Seconds * PositionChangeSpeedPerSecond;
                        // With speed 1 and a 0.02 s frame the step is 0.02. Once the remaining
                        // distance is no larger than the step, the object snaps to the target
                        // instead of overshooting.
                        position = step < maxDifference ? position + (positionDifference.GetNormalized() * step) : targetPosition;
                        rigidBody.SetPosition(position);
                        // Waking every tile each frame lets resting bodies respond to the moved
                        // object.
                        Level.AllTiles.ForEach(tile => tile.RigidBody.WakeUp());
                        run = true;
                    }
                }
                if (run)
                {
                    // Yields only while still moving; the frame the target is reached, the loop
                    // exits without waiting.
                    yield return null;
                }
            } while (run);

            // Cleared once the loop ends, so the next collected cluster starts a new coroutine.
            updating = false;
        }
    }
}
