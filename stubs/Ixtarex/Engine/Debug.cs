// Stand-in for the Ixtarex engine's Debug log helper (engine library absent); the debug-menu attribute is Ixtarex.Engine.UI.Diagnostics.DebugAttribute.
using Ixtarex.Logs;

namespace Ixtarex.Engine
{
	public static class Debug
	{
		public static void LogError(string message) => Log.AddEntry(LogLevel.Error, message, "Debug");
		public static void LogWarning(string message) => Log.AddEntry(LogLevel.Warning, message, "Debug");
	}
}
