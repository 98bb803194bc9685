// Stand-in for the Ixtarex editor/inspector attributes of Ixtarex.Util (engine library absent).
using System;

namespace Ixtarex.Util
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class VerbAttribute : Attribute
	{
		public string DisplayName { get; set; }
		public VerbAttribute() { }
		public VerbAttribute(string displayName) { DisplayName = displayName; }
	}

	public class VisibleIfAttribute : Attribute
	{
		public string Condition { get; }
		public VisibleIfAttribute(string condition) { Condition = condition; }
	}

	public class VisibleIfNotAttribute : Attribute
	{
		public string Condition { get; }
		public VisibleIfNotAttribute(string condition) { Condition = condition; }
	}

	public class EnabledIfAttribute : Attribute
	{
		public string Condition { get; }
		public EnabledIfAttribute(string condition) { Condition = condition; }
	}

	public class EnabledIfNotAttribute : Attribute
	{
		public string Condition { get; }
		public EnabledIfNotAttribute(string condition) { Condition = condition; }
	}

	public class ExposedAttribute : Attribute
	{
		public bool Visible { get; set; } = true;
	}

	public class ChoiceAttribute : Attribute
	{
		public string Source { get; }
		public ChoiceAttribute(string source) { Source = source; }
	}

	public class FileNameAttribute : Attribute
	{
		public string Label { get; }
		public string Filter { get; }
		public bool UpdateOnTextChange { get; set; }
		public FileNameAttribute(string label, string filter) { Label = label; Filter = filter; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public class PreserveAttribute : Attribute { }

	public class ListAttribute : Attribute
	{
		public bool CanAdd { get; }
		public bool CanRemove { get; }
		public bool IsEditable { get; }
		public ListAttribute(bool canAdd, bool canRemove, bool isEditable) { CanAdd = canAdd; CanRemove = canRemove; IsEditable = isEditable; }
	}

	public class RangeAttribute : Attribute
	{
		public double Min { get; }
		public double Max { get; }
		public string MinSource { get; }
		public string MaxSource { get; }
		public RangeAttribute(double min, double max) { Min = min; Max = max; }
		public RangeAttribute(string minSource, string maxSource) { MinSource = minSource; MaxSource = maxSource; }
	}
}
