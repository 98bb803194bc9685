// Stand-in for the Ixtarex engine's legacy (mesh-picking) colliders (headless: no geometry, rays never hit; native engine library absent).
using System;

namespace Ixtarex.Engine
{
	public class LegacyColliderComponent : SceneNodeComponent, ICollider
	{
		public LegacyColliderComponent() { }
		public LegacyColliderComponent(IntPtr sceneNode) : base(sceneNode) { }

		public bool Pickable { get; set; }
		public string CollisionLayerName { get; set; }

		public CollisionResult CollideClosestWithLine(Line3 line, CollisionMask mask) => CollisionResult.False;
	}

	public class LegacyMeshColliderComponent : LegacyColliderComponent
	{
		public LegacyMeshColliderComponent() { }
		public LegacyMeshColliderComponent(IntPtr sceneNode) : base(sceneNode) { }

		public bool AllowDisabledMeshCollision { get; set; }
	}
}
