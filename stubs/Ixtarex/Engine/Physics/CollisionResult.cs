// Stand-in for the Ixtarex engine's CollisionResult (native engine library absent).
namespace Ixtarex.Engine
{
	public struct CollisionResult
	{
		public static readonly CollisionResult False = default(CollisionResult);

		public bool Collided { get; set; }
		public Vector3 CollisionPoint { get; set; }
		public Vector3 CollisionNormal { get; set; }
		public ICollider Collider { get; set; }
	}
}
