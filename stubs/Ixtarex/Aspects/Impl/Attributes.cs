// Stand-in for the Ixtarex aspect implementation attributes (code weaver absent).
using System;

namespace Ixtarex.Aspects.Impl
{
	public class AspectComponentAttribute : Attribute { }
	public class UsesGlobalComponentAttribute : Attribute { }
}
