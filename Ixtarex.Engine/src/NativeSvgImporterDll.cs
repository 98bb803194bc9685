/*
 * Declares a public class in the engine namespace that has no members.
 */
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public class NativeSvgImporterDll
	{
	}
}
