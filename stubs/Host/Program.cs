// Console host: plays the native host's part (creates the application, drives its frames through the nativeengine stand-in, destroys it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Ixtarex.Engine;

namespace Host
{
	static class Program
	{
		const double kDeltaTime = 1.0 / 60.0;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeHost_Tick(double frameTime, double dt);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeHost_QuitRequested();

		static int Main(string[] args)
		{
			// --frames N is the host's own option (N frames as fast as they run); everything else goes to the application.
			// Without it the host runs in real time until the game asks to quit (PlatformInfo.Exit) or Ctrl+C.
			int frames = -1;
			var appArgs = new List<string>();
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--frames" && i + 1 < args.Length)
					frames = int.Parse(args[++i]);
				else
					appArgs.Add(args[i]);
			}
			bool stop = false;
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };

			using var server = ServerProcess.Start(appArgs);
			var app = GameApplication.Create(GameApplication.Arguments.FromString(string.Join(" ", appArgs)));
			server.Watch(app);

			var systems = (IEnumerable<ISystem>)typeof(GameApplication).GetField("systems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
			Console.WriteLine("Systems:");
			foreach (var system in systems)
				Console.WriteLine("  " + system.GetType().FullName);

			int run = 0, failed = 0;
			var clock = Stopwatch.StartNew();
			for (; (frames < 0 || run < frames) && !stop && !NativeHost_QuitRequested(); run++) {
				if (frames < 0 && run * kDeltaTime > clock.Elapsed.TotalSeconds)
					Thread.Sleep(TimeSpan.FromSeconds(run * kDeltaTime - clock.Elapsed.TotalSeconds));
				if (!NativeHost_Tick(run * kDeltaTime, kDeltaTime))
					failed++;
			}

			Console.WriteLine("Worlds:");
			for (int i = 0; i < app.Worlds.Count; i++) {
				var world = app.Worlds[i];
				Console.WriteLine($"  #{i} {world.PlayMode}{(world == app.World ? " (active)" : "")}, time {world.TotalTime.Seconds:0.###} s, global components: {string.Join(", ", world.WorldComponents.Components.Select(c => c.GetType().Name))}");
				foreach (var ui in world.WorldComponents.Components.OfType<SWFComponent>())
					Console.WriteLine($"     UI root {ui.Root?.GetType().FullName}, menus shown: {string.Join(", ", ui.Stage.EnumerateAllChildren<Ixtarex.Engine.UI.Controls.Menu>().Where(m => m.Visible).Select(m => m.GetType().Name))}");
			}
			Console.WriteLine($"Frames: {run} (native frame counter {app.FrameCounter}, {failed} ended by an exception), application time {app.ApplicationTime}");
			if (NativeHost_QuitRequested())
				Console.WriteLine("The game asked to quit.");

			GameApplication.Destroy();
			return 0;
		}
	}
}
