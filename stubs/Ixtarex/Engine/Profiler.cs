// Stand-in for the Ixtarex engine's Profiler (native engine library absent; profiling is a no-op).
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public static class Profiler
	{
		public struct EventType
		{
			public EventType(string name)
			{
				Name = name;
			}

			public string Name { get; }
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SceneStats
		{
			public int NodeCount;
		}

		public static EventType GetEventType(string name) => new EventType(name);

		public static IntPtr CreateNativeProfilerEvent(string name) => IntPtr.Zero;
	}
}
