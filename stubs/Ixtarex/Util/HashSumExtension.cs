// Stand-in for the Ixtarex hash-sum registration (engine library absent; nothing to register without it).
using System;

namespace Ixtarex.Util
{
	public static class HashSumExtension
	{
		[Obsolete]
		public static void RegisterAll() { }
	}
}
