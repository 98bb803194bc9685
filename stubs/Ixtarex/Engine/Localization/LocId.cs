// Stand-in for the Ixtarex engine's localization id ("Table.Key") (engine library absent).
using System;

namespace Ixtarex.Engine
{
	public readonly struct LocId : IEquatable<LocId>
	{
		public string FullId { get; }

		public LocId(string fullId) { FullId = fullId; }

		public string TableId
		{
			get { int dot = FullId?.IndexOf('.') ?? -1; return dot < 0 ? "" : FullId.Substring(0, dot); }
		}

		public string Id
		{
			get { int dot = FullId?.IndexOf('.') ?? -1; return dot < 0 ? FullId : FullId.Substring(dot + 1); }
		}

		public static implicit operator LocId(string fullId) => new LocId(fullId);
		public static implicit operator string(LocId id) => id.FullId;

		public bool Equals(LocId other) => string.Equals(FullId, other.FullId, StringComparison.Ordinal);
		public override bool Equals(object obj) => obj is LocId other && Equals(other);
		public override int GetHashCode() => FullId?.GetHashCode() ?? 0;
		public override string ToString() => FullId;
	}
}
