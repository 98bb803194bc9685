// Stand-in for the Ixtarex sequence attributes (engine library absent).
using System;

namespace Ixtarex.Sequences
{
	public class ScriptableAttribute : Attribute
	{
		public bool Visible { get; set; } = true;
	}

	public class BlockPropertyAttribute : Attribute
	{
		public bool Exposable { get; set; }
	}

	public class SequenceBlockAttribute : Attribute
	{
		public string Name { get; }
		public string Category { get; }
		public bool Visible { get; }
		public SequenceBlockAttribute(string name, string category, bool visible = true) { Name = name; Category = category; Visible = visible; }
	}
}
