global using Assert = Xunit.Assert;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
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
					// Each test process starts on a fresh profile, as a first launch does.
					if (Directory.Exists(Path.Combine(DataPath, "Save")))
						Directory.Delete(Path.Combine(DataPath, "Save"), true);
					GameApplication.Create(GameApplication.Arguments.FromString("--DataPaths " + DataPath));
				}
				// xunit may run each test on another thread: the calling thread becomes the application's thread, as the host's
				// one thread is, so that a Send to the application's context runs inline instead of waiting for a frame. A posted
				// item's exception is logged and ends that item only, as in a frame.
				try
				{
					GameApplication.Instance.Context.ExecuteItems();
				}
				catch (Exception e) when (Ixtarex.Util.ExceptionUtil.CanHandleException(e))
				{
				}
				return GameApplication.Instance;
			}
		}

		// Frames run on the application's context, as the host's thread does: the game's async work started by a frame
		// continues there (on a later frame), not on the test framework's context, which waits for it at the test's end.
		// Returns how many of the frames ended by an exception.
		public static int Tick(int frames = 1)
		{
			var app = Start();
			var testContext = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(app.Context);
			int failed = 0;
			try
			{
				for (int i = 0; i < frames; i++, frame++)
					failed += NativeHost_Tick(frame * kDeltaTime, kDeltaTime) ? 0 : 1;
				return failed;
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(testContext);
			}
		}

		// Runs frames until done, as the host does between typed commands; false when the seconds pass first.
		public static bool TickUntil(Func<bool> done, double seconds = 20)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!done())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					return false;
				Tick();
				Thread.Sleep(2);
			}
			return true;
		}

		// A tap on the menu's child of that name, once its show animation has wired the buttons; handled on the application's
		// context, as a touch in a frame is (the handlers' async work then runs in frames, not in the test's context).
		public static void Tap(Menu menu, string name)
		{
			Tick(300);
			var target = menu.EnumerateAllChildren<DisplayObject>().First(o => o.Name == name);
			var testContext = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(Start().Context);
			try
			{
				((InteractiveObject)target).DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, false));
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(testContext);
			}
		}
	}
}
