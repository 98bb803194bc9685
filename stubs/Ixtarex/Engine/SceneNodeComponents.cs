// Stand-in for the Ixtarex engine's scene-node-backed components made from native scene nodes (native engine library absent).
using System;

namespace Ixtarex.Engine
{
	public class EmbeddedLightComponent : SceneNodeComponent
	{
		public EmbeddedLightComponent() { }
		public EmbeddedLightComponent(IntPtr sceneNode) : base(sceneNode) { }
	}

	public class BillboardComponent : SceneNodeComponent
	{
		public BillboardComponent() { }
		public BillboardComponent(IntPtr sceneNode) : base(sceneNode) { }
	}

	public class ParticleSystem3Component : SceneNodeComponent
	{
		public ParticleSystem3Component() { }
		public ParticleSystem3Component(IntPtr sceneNode) : base(sceneNode) { }
	}

	public class GravityForceComponent : SceneNodeComponent
	{
		public GravityForceComponent() { }
		public GravityForceComponent(IntPtr sceneNode) : base(sceneNode) { }
	}

	public class DeflectorForceComponent : SceneNodeComponent
	{
		public DeflectorForceComponent() { }
		public DeflectorForceComponent(IntPtr sceneNode) : base(sceneNode) { }
	}

	public class VortexForceComponent : SceneNodeComponent
	{
		public VortexForceComponent() { }
		public VortexForceComponent(IntPtr sceneNode) : base(sceneNode) { }
	}

	public class WindForceComponent : SceneNodeComponent
	{
		public WindForceComponent() { }
		public WindForceComponent(IntPtr sceneNode) : base(sceneNode) { }
	}

	public class SnapComponent : SceneNodeComponent
	{
		public SnapComponent() { }
		public SnapComponent(IntPtr sceneNode) : base(sceneNode) { }
	}

	public class NodeBinderComponent : SceneNodeComponent
	{
		public NodeBinderComponent() { }
		public NodeBinderComponent(IntPtr sceneNode) : base(sceneNode) { }
	}
}
