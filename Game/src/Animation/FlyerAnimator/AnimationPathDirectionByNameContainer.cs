/*
 * Computes the flat direction from a VFX object's "Start" child marker to its "End" child marker.
 * It caches the result under the object's name, so later objects with the same name reuse the
 * first result.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Scripts;
using Game.Animation.FlyerAnimator.Movement;

namespace Game.Animation.FlyerAnimator
{
	public class AnimationPathDirectionByNameContainer
	{
		public Vector3 GetDirectionByGameObject(GameObject vfxObj) =>
			directionByName.ContainsKey(vfxObj.Name) ? directionByName[vfxObj.Name] : CreateDirectionByGameObject(vfxObj);

		private Vector3 CreateDirectionByGameObject(GameObject vfxObj)
		{
			GameObject endMarkerGameObject = vfxObj.GetChildByName("End", true);
			GameObject startMarkerGameObject = vfxObj.GetChildByName("Start", true);
			// A missing marker counts as the origin, so with both missing the direction is zero,
			// which the flyer controller treats as "no path". Z is dropped before caching.
			Vector3 endMarkerPosition = endMarkerGameObject?.WorldPosition ?? Vector3.Zero;
			Vector3 startMarkerPosition = startMarkerGameObject?.WorldPosition ?? Vector3.Zero;
			Vector3 direction = (endMarkerPosition - startMarkerPosition).WithZ(0);
			directionByName[vfxObj.Name] = direction;
			return direction;
		}

		private readonly Dictionary<string, Vector3> directionByName = new Dictionary<string, Vector3>();
	}
}
