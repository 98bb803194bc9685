// Stand-in for the Ixtarex engine's ICollisionHandler (native engine library absent).
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public interface ICollisionHandler
	{
		CollisionResult CollideClosestWithLine(Line3 line, CollisionMask layerMask);
		bool CollideAnyWithLine(Line3 line, CollisionMask layerMask);
		IEnumerable<CollisionResult> CollideAllWithLine(Line3 line, CollisionMask layerMask);
		IEnumerable<ICollider> CollideWithCollider(ICollider collider);
		CollisionResult CollideClosestWithCollider(ICollider collider, Vector3 displacement);
	}
}
