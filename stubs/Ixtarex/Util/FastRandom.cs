// Stand-in for the Ixtarex fast random generator (engine library absent): xorshift32.
using System;

namespace Ixtarex.Util
{
	public class FastRandom
	{
		uint state;

		public FastRandom() : this(Environment.TickCount) { }
		public FastRandom(int seed) { state = (uint)seed == 0 ? 0x9E3779B9u : (uint)seed; }

		uint NextUInt()
		{
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return state;
		}

		public int Next(int maxValue) => maxValue <= 0 ? 0 : (int)(NextUInt() % (uint)maxValue);
	}
}
