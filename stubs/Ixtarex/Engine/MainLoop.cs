// Stand-in for the Ixtarex engine's MainLoop host switches (native engine library absent).
using System;

namespace Ixtarex.Engine
{
	public static class MainLoop
	{
		public enum ModeType
		{
			Standalone,
			FormsHostsNative,
			NativeHostsForms,
		}

		public static bool IsEditor => false;
		public static bool IsStandalone => true;
		public static bool IsRenderThreadDisabled => true;

		public static Action CrashReporter { get; private set; }

		public static bool IsAutoMake() => false;

		public static ModeType GetMode() => ModeType.Standalone;

		public static void InstallCrashReporter(Action installer)
		{
			CrashReporter = installer;
			installer?.Invoke();
		}

		public static void AbortWithObjectiveC(string message, string stackTrace, IntPtr instructionPointers, IntPtr rawStrings, IntPtr lineOffsets, int count)
		{
			Console.Error.WriteLine(message);
			Environment.FailFast(message);
		}
	}
}
