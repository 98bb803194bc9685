// Stand-in for the Ixtarex UI control attributes (engine library absent).
using System;

namespace Ixtarex.Engine.UI.Controls
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class MovieClipOptionsAttribute : Attribute
	{
		public string TemplateID { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RuntimeFastControl_dynamicAttribute : Attribute { }
}
