// Stand-in for the Ixtarex debug-menu attribute (engine library absent).
using System;

namespace Ixtarex.Engine.UI.Diagnostics
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
	public class DebugAttribute : Attribute
	{
		public string Group { get; }
		public DebugAttribute() { }
		public DebugAttribute(string group) { Group = group; }
	}
}
