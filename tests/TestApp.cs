global using Assert = Xunit.Assert;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// The application is one per process, as under the native host: every test class starts it through here.
	public static class TestApp
	{
		public const double kDeltaTime = 1.0 / 60.0;
		public static readonly string DataPath = Path.Combine(AppContext.BaseDirectory, "Data");
		static readonly object sync = new object();
		static int frame;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeHost_Tick(double frameTime, double dt);

		public static GameApplication Start()
		{
			lock (sync) {
				if (GameApplication.Instance == null) {
					Directory.CreateDirectory(DataPath);
					GameApplication.Create(GameApplication.Arguments.FromString("--DataPaths " + DataPath));
				}
				return GameApplication.Instance;
			}
		}

		public static void Tick(int frames = 1)
		{
			Start();
			for (int i = 0; i < frames; i++, frame++)
				NativeHost_Tick(frame * kDeltaTime, kDeltaTime);
		}
	}
}
