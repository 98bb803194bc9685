// Stand-in for the Ixtarex Flash-style UI binding attributes (engine library absent).
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ExportVarToFlaAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
	public class BindComponentAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
	public class EmbedAttribute : Attribute { }
}
