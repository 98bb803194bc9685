// Stand-in for the Ixtarex global FastAccess aspect marker (code weaver absent).
namespace Ixtarex.Aspects
{
	public sealed class GlobalFastAccessAspect { }
}
