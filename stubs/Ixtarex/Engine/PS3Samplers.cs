// Stand-in for the Ixtarex engine's particle samplers that have no managed source here (native engine library absent).
namespace Ixtarex.Engine
{
	public class PS3ConstantSampler : PS3Sampler { }

	public class PS3AnimationSampler : PS3Sampler { }

	public class PS3NoiseSampler : PS3Sampler { }
}
