/*
 * CollidedTiles asks the world's physics for colliders overlapping area and yields the Tile on
 * each one's GameObject, skipping objects that have no Tile. WakeUp sets SleepingAllowed to false
 * and then back to its earlier value, so the flag ends as it started.
 */
using Game.Scripts;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils
{
    public static class PhysicsUtils
    {
        internal static IEnumerable<Tile> CollidedTiles(Collider2D area) =>
            GameApplication.Instance.World.GetPhysics().CollideWithCollider(area).Select(x => x.GameObject.GetComponent<Tile>()).Where(t => t != null);

        public static void WakeUp(this RigidBody2D rigidBody2D)
        {
            var wasSleepingAllowed = rigidBody2D.SleepingAllowed;
            rigidBody2D.SleepingAllowed = false;
            rigidBody2D.SleepingAllowed = wasSleepingAllowed;
        }
    }
}
