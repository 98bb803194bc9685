/*
 * An immutable index-value pair. Deconstruct allows tuple-style unpacking, and ToString renders,
 * for example, index 3 with value "sword" as "#3: sword".
 */
using System;

namespace Game.Utils
{
	public struct IndexedValue<TIndex, TValue>
	{
		public TIndex Index { get; }
		public TValue Value { get; }

		public IndexedValue(TIndex index, TValue value)
		{
			Index = index;
			Value = value;
		}
		public void Deconstruct(out TIndex index, out TValue value)
		{
			index = Index;
			value = Value;
		}

		public override string ToString() => $"#{Index}: {Value}";
	}
}
