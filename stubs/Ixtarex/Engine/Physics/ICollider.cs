// Stand-in for the Ixtarex engine's ICollider (native engine library absent).
namespace Ixtarex.Engine
{
	public interface ICollider
	{
		GameObject GameObject { get; }
	}
}
