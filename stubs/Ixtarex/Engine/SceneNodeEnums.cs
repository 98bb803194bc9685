// Stand-in for the Ixtarex engine's scene node enums (native engine library absent).
namespace Ixtarex.Engine
{
	public enum SceneNodeType
	{
		Empty,
		MaterialComponent,
		EmbeddedAnimatorComponent,
		MeshComponent,
		LightComponent,
		CameraComponent,
		BillboardComponent,
		ParticleSystemComponent,
		ParticleSystem = ParticleSystemComponent,
		ParticleSystem3Component,
		GravityForceComponent,
		DeflectorForceComponent,
		VortexForceComponent,
		WindForceComponent,
		SnapComponent,
		NodeBinderComponent,
	}

	public enum SceneNodeCullMode
	{
		Dynamic,
		Static,
		Never,
	}

	public enum SceneNodeUsageType
	{
		Default,
		Static,
		Dynamic,
	}
}
