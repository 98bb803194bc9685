/*
 * Cuts a catenary rope at a point by slicing it at the nearest point and disabling its collisions.
 * After a delay it fades the rope's renderer out and destroys the rope's game object.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Threading.Tasks;

namespace Game.Components
{
    internal class CatenaryCutter : Component
    {
        public Time FadeOutOffsetTime { get; set; } = Time.FromSeconds(1.0f);
        public Time FadeOutTime { get; set; } = Time.FromSeconds(0.25f);

        public async Task CutTheRope(Catenary2D catenary, Vector2 physicsPosition)
        {
			catenary.SliceAtNearest(physicsPosition);

			catenary.CollisionLayer = CollisionLayer.None;
			// Any exception, including cancellation during the delay or fade, is swallowed. The
			// remaining steps, such as the destroy, are then skipped.
			try
			{
				await Task.Delay((int)FadeOutOffsetTime.Milliseconds, CancellationToken);
				await catenary.GetComponent<CatenaryRenderer>().Fade(1f, 0f, FadeOutTime, CancellationToken);
				catenary.GameObject.Destroy();
			}
			catch {}

		}

		public Task CutTheRope(Catenary2D catenary, Vector3 worldPosition)
		{
			// Converts the 3D world position to a 2D point and multiplies it by the physics world
			// scale before slicing.
			var physicsPosition = new Vector2(worldPosition) * World.GetGlobalComponent<PhysicsBox2D>().PhysicsWorldScale;
            return CutTheRope(catenary, physicsPosition);
		}
    }
}
