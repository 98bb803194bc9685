// Console host: plays the native host's part (creates the application, drives its frames through the nativeengine stand-in, destroys it)
// and, in real time, the device's touch screen, back key and app events: typed commands on standard input (wait S, tap NAME,
// touch X Y, menus, minimize, resume, back, link URL, quit).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace Host
{
	static class Program
	{
		const double kDeltaTime = 1.0 / 60.0;
		const int kTouchBegan = 1, kTouchEnded = 3;
		const int kAppMinimized = 0, kAppResumed = 1;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeHost_Tick(double frameTime, double dt);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool NativeHost_QuitRequested();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeHost_Touch(int type, ulong id, float x, float y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeHost_AppEvent(int which);

		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		static extern void NativeHost_OpenDynamicLink([MarshalAs(UnmanagedType.LPUTF8Str)] string url);

		static readonly FieldInfo touchTap = typeof(InteractiveObject).GetField("TouchTap", BindingFlags.NonPublic | BindingFlags.Instance);
		static readonly PropertyInfo hasTouchListeners = typeof(InteractiveObject).GetProperty("HasTouchListeners", BindingFlags.NonPublic | BindingFlags.Instance);

		static int Main(string[] args)
		{
			// --frames N is the host's own option (N frames as fast as they run); everything else goes to the application.
			// Without it the host runs in real time and reads commands on standard input until `quit`, the game asks to quit
			// (PlatformInfo.Exit) or Ctrl+C.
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

			var commands = new BlockingCollection<string>();
			if (frames < 0)
				new Thread(() => {
					string line;
					while ((line = Console.In.ReadLine()) != null)
						commands.Add(line);
				}) { IsBackground = true }.Start();

			int run = 0, failed = 0;
			int waitUntil = 0;
			ulong touchId = 0;
			var pendingEnd = new List<(ulong id, float x, float y)>();
			string shown = null;
			var clock = Stopwatch.StartNew();
			for (; (frames < 0 || run < frames) && !stop && !NativeHost_QuitRequested(); run++) {
				if (frames < 0 && run * kDeltaTime > clock.Elapsed.TotalSeconds)
					Thread.Sleep(TimeSpan.FromSeconds(run * kDeltaTime - clock.Elapsed.TotalSeconds));
				foreach (var t in pendingEnd)
					NativeHost_Touch(kTouchEnded, t.id, t.x, t.y);
				pendingEnd.Clear();
				while (run >= waitUntil && commands.TryTake(out string command)) {
					var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0)
						continue;
					Console.WriteLine($"[{run * kDeltaTime:0.00} s] > {command.Trim()}");
					switch (words[0]) {
					case "wait" when words.Length == 2:
						waitUntil = run + (int)Math.Round(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) / kDeltaTime);
						break;
					case "tap" when words.Length == 2:
						try {
							Tap(app, words[1]);
						} catch (Exception e) {
							Console.WriteLine("  " + e);
						}
						break;
					case "touch" when words.Length == 3:
						float x = float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), y = float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture);
						NativeHost_Touch(kTouchBegan, ++touchId, x, y);
						pendingEnd.Add((touchId, x, y));
						break;
					case "menus":
						foreach (var menu in ShownMenus(app))
							Console.WriteLine($"  {menu.GetType().Name}: {string.Join(" ", VisibleButtons(menu))}");
						break;
					case "minimize":
						NativeHost_AppEvent(kAppMinimized);
						break;
					case "resume":
						NativeHost_AppEvent(kAppResumed);
						break;
					case "back":
						InputManager.Dispatch(new KeyboardEvent { type = InputManager.InputEventType.IET_BUTTON_DOWN, key = InputManager.Key.KEY_BACK });
						InputManager.Dispatch(new KeyboardEvent { type = InputManager.InputEventType.IET_BUTTON_UP, key = InputManager.Key.KEY_BACK });
						break;
					case "link" when words.Length == 2:
						NativeHost_OpenDynamicLink(words[1]);
						break;
					case "quit":
						stop = true;
						break;
					default:
						Console.WriteLine("  commands: wait S | tap NAME | touch X Y | menus | minimize | resume | back | link URL | quit");
						break;
					}
				}
				if (stop)
					break;
				if (!NativeHost_Tick(run * kDeltaTime, kDeltaTime))
					failed++;
				var now = string.Join(", ", ShownMenus(app).Select(m => m.GetType().Name));
				if (now != shown)
					Console.WriteLine($"[{(run + 1) * kDeltaTime:0.00} s] menus shown: {(shown = now)}");
			}

			Console.WriteLine("Worlds:");
			for (int i = 0; i < app.Worlds.Count; i++) {
				var world = app.Worlds[i];
				Console.WriteLine($"  #{i} {world.PlayMode}{(world == app.World ? " (active)" : "")}, time {world.TotalTime.Seconds:0.###} s, global components: {string.Join(", ", world.WorldComponents.Components.Select(c => c.GetType().Name))}");
				foreach (var ui in world.WorldComponents.Components.OfType<SWFComponent>())
					Console.WriteLine($"     UI root {ui.Root?.GetType().FullName}, menus shown: {string.Join(", ", ui.Stage.EnumerateAllChildren<Menu>().Where(m => m.Visible).Select(m => m.GetType().Name))}");
			}
			Console.WriteLine($"Frames: {run} (native frame counter {app.FrameCounter}, {failed} ended by an exception), application time {app.ApplicationTime}");
			if (NativeHost_QuitRequested())
				Console.WriteLine("The game asked to quit.");

			GameApplication.Destroy();
			return 0;
		}

		static IEnumerable<Stage> Stages(GameApplication app)
		{
			return app.World?.WorldComponents.Components.OfType<SWFComponent>().Select(ui => ui.Stage).Where(s => s != null) ?? Enumerable.Empty<Stage>();
		}

		static bool Shown(DisplayObject o)
		{
			for (; o != null; o = o.Parent)
				if (!o.Visible || o.IsDisposed)
					return false;
			return true;
		}

		// Top first: the display list draws later children over earlier ones.
		static IEnumerable<Menu> ShownMenus(GameApplication app)
		{
			return Stages(app).SelectMany(s => s.EnumerateAllChildren<Menu>()).Where(Shown).Reverse().ToList();
		}

		static IEnumerable<string> VisibleButtons(Menu menu)
		{
			return menu.EnumerateAllChildren<InteractiveObject>()
				.Where(o => !string.IsNullOrEmpty(o.Name) && !(o is Menu) && Shown(o) && (bool)hasTouchListeners.GetValue(o))
				.Select(o => o.Name).Distinct();
		}

		// There is no renderer to hit-test the blank art: the tap goes to the shown object of that instance name, top first,
		// as the stage delivers a tap (touch begin, end, tap).
		static void Tap(GameApplication app, string name)
		{
			var named = ShownMenus(app).Concat<DisplayObjectContainer>(Stages(app))
				.Select(c => c.EnumerateAllChildren<DisplayObject>().Reverse().Where(o => o.Name == name && Shown(o)).ToList())
				.FirstOrDefault(l => l.Count > 0);
			// Blank art leaves a movie's controls on all its frames (a quest row in progress keeps the claim button of a
			// fulfilled one): of the top menu's objects of that name, a user taps one the game answers.
			var target = named?.FirstOrDefault(o => o is InteractiveObject && touchTap.GetValue(o) is Delegate d
				&& d.GetInvocationList().Any(h => h.Method.DeclaringType?.Assembly != typeof(DisplayObject).Assembly)) ?? named?.FirstOrDefault();
			var interactive = target as InteractiveObject ?? target?.Parent;
			if (interactive == null) {
				Console.WriteLine($"  no shown object named {name}");
				return;
			}
			var bounds = target.AbsoluteBounds;
			var global = bounds.IsValid ? new Vector2(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2) : target.LocalToGlobal(Vector2.Zero);
			var local = interactive.GlobalToLocal(global);
			interactive.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true, 0, true, local, global));
			interactive.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, 0, true, local, global));
			interactive.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true, 0, true, local, global));
		}
	}
}
