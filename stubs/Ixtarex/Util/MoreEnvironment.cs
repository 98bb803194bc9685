// Stand-in for the Ixtarex environment helpers (engine library absent).
using System;

namespace Ixtarex.Util
{
	public static class MoreEnvironment
	{
		public static bool EnableStackTrace { get; set; }

		public static string StackTraceProvider() => EnableStackTrace ? Environment.StackTrace : null;
	}
}
