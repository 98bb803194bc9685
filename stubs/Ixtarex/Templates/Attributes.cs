// Stand-in for the Ixtarex template attributes (engine library absent).
using System;

namespace Ixtarex.Templates
{
	[AttributeUsage(AttributeTargets.All, Inherited = true)]
	public class TemplateIgnoreAttribute : Attribute
	{
		public bool Ignore { get; }
		public TemplateIgnoreAttribute() : this(true) { }
		public TemplateIgnoreAttribute(bool ignore) { Ignore = ignore; }
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class TemplateDefineAttribute : Attribute
	{
		public string Value { get; }
		public string Condition { get; set; }
		public TemplateDefineAttribute(string value) { Value = value; }
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class TemplateDefineWithTypenameAttribute : Attribute
	{
		public string Value { get; }
		public string Condition { get; set; }
		public TemplateDefineWithTypenameAttribute(string value) { Value = value; }
	}

	public class PropertiesAttribute : Attribute { }
}
