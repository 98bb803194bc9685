// Stand-in for the Ixtarex FastAccess token key (code weaver absent).
namespace Ixtarex.Aspects
{
	public readonly record struct FastTokenKey(string TypeKey, string Member);
}
