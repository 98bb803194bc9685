// Stand-in for the Ixtarex engine's editor/serialization attributes of Ixtarex.Engine (engine library absent).
using System;

namespace Ixtarex.Engine
{
	public enum PopUpStyle { label, button }

	public class AllowNullAttribute : Attribute
	{
		public bool Allow { get; }
		public AllowNullAttribute() : this(true) { }
		public AllowNullAttribute(bool allow) { Allow = allow; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class KeepInHeadlessModeAttribute : Attribute
	{
		public bool Keep { get; }
		public KeepInHeadlessModeAttribute(bool keep) { Keep = keep; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class DependsOnAttribute : Attribute
	{
		public Type Dependency { get; }
		public DependsOnAttribute(Type dependency) { Dependency = dependency; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class DependsOfAttribute : Attribute
	{
		public Type Dependency { get; }
		public DependsOfAttribute(Type dependency) { Dependency = dependency; }
	}

	public class ShowInEditorAttribute : Attribute { }
	public class ExposeAttribute : Attribute { }

	public class InspectorOrderAttribute : Attribute
	{
		public int Order { get; }
		public InspectorOrderAttribute(int order) { Order = order; }
	}

	public class EditByPopUpAttribute : Attribute
	{
		public string Title { get; }
		public PopUpStyle Style { get; }
		public EditByPopUpAttribute(string title, PopUpStyle style) { Title = title; Style = style; }
	}

	public class DebugMethodParamAttribute : Attribute
	{
		public string Source { get; }
		public DebugMethodParamAttribute(string source) { Source = source; }
	}

	public class ValidatedAttribute : Attribute { }
	public class MergeComponentAttribute : Attribute { }
	public class PassCheckSumAttribute : Attribute { }
	public class SerializeIgnoreAttribute : Attribute { }
	public class SerializeAttribute : Attribute { }
	public class ComposableAttribute : Attribute { }

	public class ForceEnumListAttribute : Attribute
	{
		public enum ViewTypes { FlyVertFull }
		public ViewTypes ViewType { get; }
		public ForceEnumListAttribute(ViewTypes viewType) { ViewType = viewType; }
	}

	public class WithFlagsAttribute : Attribute
	{
		public bool Flags { get; }
		public WithFlagsAttribute(bool flags) { Flags = flags; }
	}

	public class RequiredSystemAttribute : Attribute
	{
		public Type System { get; }
		public RequiredSystemAttribute(Type system) { System = system; }
	}

	public class HelpURLAttribute : Attribute
	{
		public string Url { get; }
		public HelpURLAttribute(string url) { Url = url; }
	}

	public class BAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class VertexPositionAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class VertexTextureAttribute : Attribute
	{
		public int Index { get; }
		public VertexTextureAttribute(int index = 0) { Index = index; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class VertexColorAttribute : Attribute
	{
		public int Index { get; }
		public VertexColorAttribute(int index = 0) { Index = index; }
	}

	public class AnimationClipAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class TemplatePropertyDependencyAttribute : Attribute
	{
		public string Property { get; }
		public TemplatePropertyDependencyAttribute(string property) { Property = property; }
	}

	public class NodeNameAttribute : Attribute { }

	public class AllowEmptyAttribute : Attribute
	{
		public bool Allow { get; }
		public AllowEmptyAttribute(bool allow = true) { Allow = allow; }
	}

	public class AllowLockedEditAttribute : Attribute { }
	public class ScaleVectorAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class AppPreferencesClassAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AppPreferencesPropertyAttribute : Attribute
	{
		public string Key { get; }
		public object DefaultValue { get; }
		public AppPreferencesPropertyAttribute(string key, object defaultValue = null) { Key = key; DefaultValue = defaultValue; }
		public virtual object GetDefaultValue() => DefaultValue;
	}
}
