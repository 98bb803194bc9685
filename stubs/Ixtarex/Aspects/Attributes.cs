// Stand-in for the Ixtarex aspect/FastAccess marker attributes (code weaver absent).
using System;

namespace Ixtarex.Aspects
{
	public enum FastAccessClassType { A, A1 }
	public enum FastAccessType { PresentationLayer }
	public enum Fctr { Uf }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class FastAccessAttribute : Attribute
	{
		public string Key { get; }
		public FastAccessClassType ClassType { get; }
		public Fctr Factory { get; set; }
		public string Name { get; set; }
		public FastAccessAttribute() { }
		public FastAccessAttribute(string key) { Key = key; }
		public FastAccessAttribute(FastAccessClassType classType) { ClassType = classType; }
	}

	public class FastPropertyAttribute : Attribute { }
	public class FastAttribute : Attribute { }
	public class FastTokenAttribute : Attribute { }
	public class FastFieldAttribute : Attribute { }

	public class FastAccessibleAttribute : Attribute
	{
		public int Level { get; }
		public FastAccessibleAttribute() { }
		public FastAccessibleAttribute(int level) { Level = level; }
	}

	public class FastAccessProviderAttribute : Attribute { }
	public class FastAccessProvidedAttribute : Attribute { }
	public class HasFastAccessAttribute : Attribute { }

	public class FastAccessClassAttribute : Attribute
	{
		public string Name { get; }
		public FastAccessClassAttribute() { }
		public FastAccessClassAttribute(string name) { Name = name; }
	}

	public class FastAccessMapAttribute : Attribute { }
	public class FastImplAttribute : Attribute { }
	public class FastAspectAttribute : Attribute { }
	public class FastAccessKeepGetSetConverterAttribute : Attribute { }

	public class RequireFastAccessAttribute : Attribute
	{
		public FastAccessType Type { get; }
		public RequireFastAccessAttribute(FastAccessType type) { Type = type; }
	}

	public class ComponentDataAttribute : Attribute { }
	public class AspectAttribute : Attribute { }

	public class AspectReplaceAttribute : Attribute
	{
		public object Priority { get; set; }
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
	public class InjectAspectsAttribute : Attribute
	{
		public string Assembly { get; }
		public InjectAspectsAttribute(string assembly) { Assembly = assembly; }
	}

	public class AspectsAttribute : Attribute
	{
		public Type[] Aspects { get; }
		public AspectsAttribute(params Type[] aspects) { Aspects = aspects; }
	}

	public class AutoInstanceAttribute : Attribute { }
}
