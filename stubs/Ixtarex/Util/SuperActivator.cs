// Stand-in for the Ixtarex instance factory (engine library absent).
using System;

namespace Ixtarex.Util
{
	public static class SuperActivator
	{
		public static object CreateInstance(Type type) => Activator.CreateInstance(type, true);
	}
}
