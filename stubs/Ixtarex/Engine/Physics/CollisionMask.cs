// Stand-in for the Ixtarex engine's CollisionMask: bit n selects CollisionLayer n (native engine library absent).
using System;

namespace Ixtarex.Engine
{
	[Flags]
	public enum CollisionMask
	{
		None = 0,
		All = ~0,
	}
}
