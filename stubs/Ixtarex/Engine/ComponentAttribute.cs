// Stand-in for the Ixtarex engine's ComponentAttribute (native engine library absent).
using System;

namespace Ixtarex.Engine
{
	public enum ComponentTarget
	{
		Any,
		GameObject,
		World,
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
	public class ComponentAttribute : Attribute
	{
		public ComponentAttribute(string menuPath = null, bool launchInEditMode = false, bool isAbstract = false, bool allowMultiple = true, bool overwritable = false)
		{
			MenuPath = menuPath;
			LaunchInEditMode = launchInEditMode;
			IsAbstract = isAbstract;
			AllowMultiple = allowMultiple;
			Overwritable = overwritable;
		}

		public string MenuPath { get; }
		public bool LaunchInEditMode { get; }
		public bool IsAbstract { get; }
		public bool AllowMultiple { get; set; }
		public bool Overwritable { get; }
		public ComponentTarget Target { get; set; }
		public Type DependsOn { get; set; }
		public string PoolName { get; set; }
		public bool Global { get; set; }
	}
}
