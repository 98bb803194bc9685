// Stand-in for the Ixtarex engine's SynchronizationContextRunOption (native engine library absent).
namespace Ixtarex.Engine
{
	public enum SynchronizationContextRunOption
	{
		Send,
		Post,
		Async = Post,
		Wait,
		RunAsynchronouslyAndWait = Wait,
	}
}
