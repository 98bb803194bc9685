/*
 * GameApplication owns the process-wide engine instance and its native counterpart. The
 * constructor sets up logging and the synchronization context, builds the native object with
 * static callback delegates, creates the engine systems in dependency order, adds the first world
 * and may load a level. Each frame the native loop calls back into UpdateWorlds. That call
 * processes pending system creation and removal, updates the systems, drains Context, updates each
 * live world and renders, either inline or on a render thread paced by a ManualResetEventSlim.
 * Disposal raises Disposing, which tears down rendering, worlds, the loading pool, the native
 * object and then the systems in reverse order. Most remaining members are thin wrappers that pass
 * the native self pointer to an exported function.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Engine.Editor;
using Ixtarex.Engine.Glitch;
using Ixtarex.Engine.Library;
using Ixtarex.GAP.Utility;
using Ixtarex.Logs;
using Ixtarex.Plugin;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Templates.Design;
using Ixtarex.Util;
using MonoTouch;

namespace Ixtarex.Engine {
	/// <summary>
	/// The constructor assigns the static Instance, so Create always leaves Instance pointing at
	/// the newest application. The static native callbacks reach the managed object only through
	/// Instance.
	/// </summary>
	public class GameApplication : IDisposable, INativeReference {
		/// <summary>
		/// Explicitly selected world. While it is null, the World getter falls back to the first
		/// entry of Worlds.
		/// </summary>
		private World world;

		public static Ixtarex.Engine.GameApplication Instance { get; private set; }

		public Ixtarex.Engine.World World
		{
			// Returns the explicit world when one is set, otherwise Worlds[0], and null only when
			// no explicit world is set and Worlds is empty.
			get {
				if (world == null) {
					if (Worlds.Count > 0) {
						return Worlds[0];
					} else {
						return null;
					}
				} else {
					return world;
				}
			}
			// Assigning the same reference does nothing. Otherwise the old world is unsubscribed
			// and the native active world is cleared before the new one is wired up. Without the
			// unsubscribe, play-mode changes in a replaced world would keep driving the native
			// play mode and the framerate limit.
			set {
				if (world != value) {
					if (world != null) {
						world.PlayModeChanged -= World_PlayModeChanged;
						ActiveWorld = IntPtr.Zero;
					}
					world = value;
					if (world != null) {
						ActiveWorld = ((INativeReference)world).Self;
						world.PlayModeChanged += World_PlayModeChanged;
						// Pushes the new world's current mode to native code at once, because
						// PlayModeChanged only fires on later changes.
						SetPlayMode_private(world.PlayMode);
						UpdateFramerateLimit();
					}
				}
			}
		}

		/// <summary>
		/// Installed as the thread's SynchronizationContext in the constructor and drained once per
		/// frame in UpdateWorldsUnhandled. Continuations captured on the game thread therefore
		/// resume during the next frame, before the worlds update.
		/// </summary>
		public GameSynchronizationContext Context { get; } = new GameSynchronizationContext();
		/// <summary>
		/// Drained by the native app-state callback through UpdateAppState. Lifecycle events raised
		/// off that context's thread are posted here instead of being invoked directly.
		/// </summary>
		public GameSynchronizationContext AppStateContext { get; } = new GameSynchronizationContext();
		/// <summary>
		/// This and the two accessors below go through GetSystem, which yields null before
		/// CreateSystems has run. Reading them that early throws a NullReferenceException.
		/// </summary>
		public Ixtarex.Engine.World GameDefinitionWorld { get { return GetSystem<GameDefinitionSystem>().GameDefinitionWorld; } }

		public Ixtarex.Engine.GameObject GameDefinition { get { return GetSystem<GameDefinitionSystem>().GameDefinition; } }
		public Ixtarex.Engine.GameObject Settings { get { return GetSystem<GameDefinitionSystem>().Settings; } }

		/// <summary>
		/// Its ItemAdded and ItemRemoved events are forwarded as WorldAdded and WorldRemoved once
		/// the constructor subscribes.
		/// </summary>
		public ObservableList<World> Worlds = new ObservableList<World>();

		public string RootPath { get { return GetSystem<FileSystemManager>().RootPath; } }
		public string DataPath { get { return GetSystem<FileSystemManager>().DataPath; } }
		public string RootPathLeaf { get { return GetSystem<FileSystemManager>().RootPathLeaf; } }
		/// <summary>
		/// The &amp;&amp; binds tighter than ||, so this is true when there is no world, or when
		/// the world is neither paused nor single-stepping. While paused or stepping, debug
		/// drawings therefore stay on screen instead of being swapped and cleared each frame.
		/// </summary>
		public bool AllowSwapAndClearDrawDebug { get { return World == null || World.PlayMode != PlayMode.PlayingPaused && World.PlayMode != PlayMode.PlayingStep; } }
		public Thread GameApplicationThread { get; }
		public GameApplication.Arguments Args { get; private set; }
		/// <summary>
		/// Relative folder name. The crash handler combines it with the save path or the cache
		/// path, depending on the platform.
		/// </summary>
		private string CrashesLogDir { get; set; } = "Crashes";
		/// <summary>
		/// Backing store for the DataChanged event. It only receives handlers when
		/// SupportsDataChanged is true.
		/// </summary>
		private IndexedMulticastDelegate<DataChangedDelegate> dataChanged = new IndexedMulticastDelegate<DataChangedDelegate>();
		/// <summary>
		/// A list, not a set, so duplicates count. Calling IgnoreFileChangeOnce twice for the same
		/// path suppresses the next two notifications for it, one entry consumed per notification.
		/// </summary>
		private List<string> fileChangesToIgnore = new List<string>();
		// Urls
		public string Facebook { get; internal set; } = "";
		public string GameApi { get; internal set; } = "";
		public string GameCenter { get; internal set; } = "";
		public string GameCircle { get; internal set; } = "";
		public string Msn { get; internal set; } = "";
		public string GLLive { get; internal set; } = "";


		/// <summary>
		/// Shared static pool used for loading work. It is created lazily and torn down in
		/// GameApplication_Disposing.
		/// </summary>
		private static Ixtarex.Util.ThreadPool loadingThreadPool = null;
		internal static Ixtarex.Util.ThreadPool LoadingThreadPool
		{
			// Built on first read. Once the systems exist, the pool gets ThreadPoolSize threads
			// and the native per-thread init and termination hooks. Before that, a bare pool is
			// created, and the constructor later starts it with the same hooks.
			get {
				var pool = loadingThreadPool;
				if (pool == null) {
					pool = systemsCreated
						? new Ixtarex.Util.ThreadPool(ThreadPoolSize, LoadingThreadPoolInitialization_private, LoadingThreadPoolTermination_private)
						: new Ixtarex.Util.ThreadPool();
					loadingThreadPool = pool;
				}
				return pool;
			}
		}

		public GameSynchronizationContext RenderContext { get; } = new GameSynchronizationContext();

		/// <summary>
		/// totalTime is the sum of all dt values passed to non-suspended frames; time holds the
		/// latest dt. Both feed ApplicationTime and ApplicationDeltaTime.
		/// </summary>
		private double totalTime = 0;
		private double time;
		/// <summary>
		/// Null until SupportsDataChanged is first read, then fixed for the rest of the instance's
		/// life.
		/// </summary>
		private bool? supportsDataChanged = null;

		/// <summary>
		/// Written by native lifecycle callbacks and read during rendering. Volatile makes each
		/// read see the latest write from another thread.
		/// </summary>
		private volatile bool interrupted = false;
		/// <summary>
		/// Set and cleared only on iOS by the minimize and resume handlers. While true, a frame
		/// only updates systems.
		/// </summary>
		private bool suspendUpdateInBackground = false;
		private GameDefinitionComponent defs;
		private Ixtarex.Util.GitVersion engineVersion;

		/// <summary>
		/// The editor starts without a render thread; every other mode starts synchronous.
		/// </summary>
		private RenderThreadMode renderThreadMode = MainLoop.IsEditor ? RenderThreadMode.None : RenderThreadMode.Synchronous;

		public RenderThreadMode RenderThreadMode
		{
			// Reports None whenever the native render-thread flag is off, whatever value was
			// stored.
			get {
				if (!RenderThreadEnabled) {
					return RenderThreadMode.None;
				}
				return renderThreadMode;
			}
			// The stored value is forced to None when the main loop has the render thread
			// disabled, so that flag wins over any caller.
			set => renderThreadMode = MainLoop.IsRenderThreadDisabled ? RenderThreadMode.None : value;
		}

		/// <summary>
		/// Snapshot taken by ApplyRenderThreadMode at the start of each Render. The end of the same
		/// Render uses it to decide whether to wait, even if RenderThreadMode changes mid-frame.
		/// </summary>
		private RenderThreadMode currentRenderThreadMode;


		private RenderThread renderThread;
		/// <summary>
		/// Set once a frame's EndRenderFrame has run and reset before the next threaded frame
		/// begins. It is created signaled, so the first wait on it returns immediately.
		/// </summary>
		private ManualResetEventSlim renderSignal;


		/// <summary>
		/// Wraps a native pool handle and remembers the managed thread that created it. Dispose
		/// releases the handle only on that same thread; from any other thread it does nothing.
		/// </summary>
		private class AutoReleasePool : IDisposable {
			IntPtr Handle;
			int ThreadId;

			public AutoReleasePool() {
				Handle = CreateAutoReleasePool();
				ThreadId = Thread.CurrentThread.ManagedThreadId;
			}
			public void Dispose() {
                if (ThreadId == Thread.CurrentThread.ManagedThreadId) {
                    ReleaseAutoReleasePool(Handle);
                }
			}
		}

		/// <summary>
		/// Holds at most one pool. Each threaded frame disposes the previous pool before creating
		/// the next.
		/// </summary>
		private AutoReleasePool autoReleasePool;
		/// <summary>
		/// Task of the latest World.RenderAsync call. A failure is rethrown at the next threaded
		/// frame or when the render thread stops.
		/// </summary>
		private Task renderTask;

		/// <summary>
		/// Decremented once per Render while positive. For example, a value of 2 makes the next two
		/// frames run BeginRenderFrame and EndRenderFrame but skip World.Render and SwapBuffers.
		/// </summary>
		public int SkipRenderFrames { get; set; } = 0;

		/// <summary>
		/// Types queued for construction. Every AddSystem call adds the type here and to
		/// systemsToCreate.
		/// </summary>
		private List<Type> systemsToAdd = new List<Type>();
		/// <summary>
		/// Types whose OnCreate is still pending. A type whose construction failed is dropped from
		/// this list.
		/// </summary>
		private List<Type> systemsToCreate = new List<Type>();
		/// <summary>
		/// Types queued for teardown, consumed by DestroyPendingSystems.
		/// </summary>
		private List<Type> systemsToRemove = new List<Type>();
		/// <summary>
		/// Live systems in construction order. UpdateSystems walks this list, and DestroySystems
		/// queues removal in this order.
		/// </summary>
		private List<ISystem> systems = new List<ISystem>();
		/// <summary>
		/// Keyed by each instance's concrete runtime type, which is what GetSystem looks up.
		/// </summary>
		private ConcurrentDictionary<Type, ISystem> systemMap = new ConcurrentDictionary<Type, ISystem>();
		/// <summary>
		/// Each pair is (prerequisite, dependent). TopologicalSort places the first item before the
		/// second.
		/// </summary>
		private List<(Type, Type)> dependencyEdges = new List<(Type, Type)>();
		/// <summary>
		/// Re-entrancy guard. While set, nested CreatePendingSystems calls return at once, and
		/// systems added from OnCreate are only queued for the running loop to pick up.
		/// </summary>
		private bool addingSystems = false;

		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;

		private GameApplication(Arguments arguments) {
			var startGlfProfiler = arguments.StartGlfProfiler;

			// In editor mode, we extract the whole stacktrace as a string
			MoreEnvironment.EnableStackTrace = Ixtarex.Engine.MainLoop.IsEditor;
			Ixtarex.Log.StackTraceProvider = MoreEnvironment.StackTraceProvider;

			// Unhandled exceptions on any thread are logged as fatal and may also be written as a
			// crash file.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			// Awaits started on this thread resume through Context, and therefore only run when
			// UpdateWorldsUnhandled drains it.
			SynchronizationContext.SetSynchronizationContext(Context);
			GameApplicationThread = Thread.CurrentThread;
			// New threads default to the invariant culture, so number and date formatting doesn't
			// depend on the device locale.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			// Native log lines are routed through NativeLog. The delegate sits in a static field,
			// which keeps it reachable while native code holds its pointer.
			Logger.SetLogFunction(NativeLogDelegate);

			Args = arguments;

			totalTime = 0f;

			Ixtarex.Log.DisableLogFileMemberLine = Args.DisableLogFileMemberLine;
			GameLog.AddLoggers(Args);
			
			// Creates the native object and stores its pointer through InitSelf. This must come
			// before anything that reads Self, such as the World setter or FramerateLimit below.
			ConstructNative(   _UpdateAppStateDelegate
				, _UpdateWorldsDelegate
				, _AppMinimizedDelegate
				, _OnAppResumedDelegate
				, _OnAppFocusLostDelegate
				, _OnAppFocusGainedDelegate
				, _OnAppWillCreateSurfacetDelegate
				, _OnAppSurfaceCreatedDelegate
				, _OnAudioDeviceChangedCreatedDelegate
			);

			Instance = this;

			// Only takes effect when SupportsDataChanged is true, because the event's add accessor
			// ignores handlers otherwise.
			DataChanged += GameApplication_DataChanged;

#pragma warning disable 0612
			HashSumExtension.RegisterAll();
#pragma warning restore 0612

			if (Args.DisableTimeout) {
				AsyncTimeout.TimeoutEnabled = false;
			}

			// systemsCreated turns true only after every initial system exists. From then on, a
			// lazily built loading pool gets the native thread hooks.
			CreateSystems();
			systemsCreated = true;

			// A pool created before the systems existed was built without hooks, so it is started
			// here with the size and the native init and termination callbacks.
			if (loadingThreadPool != null) {
				loadingThreadPool.Start(ThreadPoolSize, LoadingThreadPoolInitialization_private, LoadingThreadPoolTermination_private);
			}
			
			// Both lines read GameDefinitionComponent from the game definition. This relies on
			// GameDefinitionSystem, created above, having loaded a definition that carries that
			// component.
			GetSystem<FileSystemManager>().SetUseObfuscatedFileSystem(GameDefinition.GetComponent<GameDefinitionComponent>().UseObfuscatedFileSystem);
			GetSystem<GraphicsSystem>().ShowSplashScreen(GameDefinition.GetComponent<GameDefinitionComponent>().SplashScreenFilename);

			// Subscribed before the first world is added, so WorldAdded is raised for that world
			// too.
			Worlds.ItemAdded += Worlds_ItemAdded;
			Worlds.ItemRemoved += Worlds_ItemRemoved;

			Worlds.Add(new World(arguments.Headless, true, arguments.Server));
			// Goes through the World setter, which sets the native active world, hooks play-mode
			// changes and applies the framerate limit.
			World = Worlds[0];

			Disposing += GameApplication_Disposing;

			// Only a standalone client loads a level at startup. An explicit Level argument wins,
			// otherwise the first entry of the LevelsComponent is used, and with neither the world
			// loads default LevelArguments.
			if (MainLoop.IsStandalone && !arguments.Server) {
				string levelPath = null;
				// Load level from specified filename
				if (!string.IsNullOrEmpty(arguments.Level)) {
					levelPath = arguments.Level;
				}
				// Load level from `Levels` definition
				else if (GameDefinition != null)
				{
					var levels = GameDefinition.GetComponent<LevelsComponent>();
					if (levels != null && levels.Levels != null && levels.Levels.Any())
					{
						levelPath = levels.Levels.FirstOrDefault();
					}

				}


				var args = new LevelArguments();
				if (!string.IsNullOrEmpty(levelPath)) {
					args = LevelArguments.FromFile(levelPath);
				}
				World.LoadLevel(args);
			}

			AppPreferences.LoadPreferences();

			// The pool handed to the template system is the shared loading pool, which runs the
			// native per-thread initialization and termination hooks.
			GetSystem<TemplateSystem>().SetThreadPool(LoadingThreadPool);
		}

		/// <summary>
		/// Always logs a fatal entry. A crash file is written only when EnableCrashesLog is on and
		/// the platform is iOS, tvOS or macOS.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
			Ixtarex.Log.Fatal("UnhandledException", exception: (Exception)e.ExceptionObject);

			if (EnableCrashesLog) {
				if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS ||
				    PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.tvOS ||
				    PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.macOS) {
					var now = DateTime.Now;
					// The name is built from local time fields without zero padding, so a crash at
					// 9:05:07 ends in "_9_5_7.txt".
					var file = $"{now.Year}_{now.Month}_{now.Day}_{now.Hour}_{now.Minute}_{now.Second}.txt";
					// iOS writes under the save path and the other two platforms under the cache
					// path. The same choice is made when the stream is opened on the next line.
					Directory.CreateDirectory(Path.Combine(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS ? GlfStream.SavePath : GlfStream.CachePath, CrashesLogDir));
					var stream = PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS ? SaveStream.OpenWrite(Path.Combine(CrashesLogDir, file)) : CacheStream.OpenWrite(Path.Combine(CrashesLogDir, file));
					// If the stream can't be opened for writing, nothing is written and the
					// handler simply returns.
					if (stream.IsOpen && stream.CanWrite) {
						using (stream) {
							stream.Write("Unhandled Exception: " + ((Exception)e.ExceptionObject).Message + "\n");
							stream.Write(((Exception)e.ExceptionObject).StackTrace);
						}
					}
				}

			}
		}

		/// <summary>
		/// Off by default, so crash files are written only after a caller sets this to true.
		/// </summary>
		public bool EnableCrashesLog { set; get; }

		/// <summary>
		/// Keeps native play mode and the framerate limit in step with the active world. For
		/// example, entering Loading switches to LoadingFramerateLimit.
		/// </summary>
		private void World_PlayModeChanged(object sender, PlayModeChangedEventArgs e) {
			SetPlayMode_private(e.PlayMode);
			UpdateFramerateLimit();
		}

		/// <summary>
		/// Precedence is headless, then Loading, then editor, then the default limit. For example,
		/// a headless world in Loading mode gets HeadlessFramerateLimit. Without a
		/// GameDefinitionComponent the current limit is left unchanged.
		/// </summary>
		private void UpdateFramerateLimit() {
			var frameRateCfg = GameDefinition.GetComponent<GameDefinitionComponent>();
			if (frameRateCfg != null)
			{
				if (World.Headless)
				{
					FramerateLimit = frameRateCfg.HeadlessFramerateLimit;
				}
				else if (World.PlayMode == PlayMode.Loading)
				{
					FramerateLimit = frameRateCfg.LoadingFramerateLimit;
				}
				else if (MainLoop.IsEditor)
				{
					FramerateLimit = frameRateCfg.EditorFramerateLimit;
				}
				else
				{
					FramerateLimit = frameRateCfg.FramerateLimit;
				}
			}
		}

		private void Worlds_ItemAdded(IndexedListItemArgs<World> e) {
			WorldAdded?.Invoke(this, new ItemEventArgs<World>(e.Item));
		}

		private void Worlds_ItemRemoved(IndexedListItemArgs<World> e) {
			WorldRemoved?.Invoke(this, new ItemEventArgs<World>(e.Item));
		}

		public event ItemEventHandler<World> WorldAdded;
		public event ItemEventHandler<World> WorldRemoved;

		/// <summary>
		/// Each call constructs a new application, and its constructor overwrites Instance.
		/// </summary>
		public static GameApplication Create(GameApplication.Arguments arguments) {
			return new GameApplication(arguments);
		}

		/// <summary>
		/// Disposes the current instance and clears Instance. A second call finds null and does
		/// nothing.
		/// </summary>
		public static void Destroy() {
			if (Instance != null) {
				Instance.Dispose();
				Instance = null;
			}
		}

		/// <summary>
		/// Runs from Dispose2 before the native handle is closed. Rendering is stopped before the
		/// worlds are disposed, and the world list is copied so it can be cleared before each world
		/// is disposed.
		/// </summary>
		void GameApplication_Disposing() {
			StopRenderThread();
			var worlds = Worlds.ToArray();
			Worlds.Clear();
			foreach (var i in worlds) {
				i.Dispose();
			}

			// The static pool is disposed and reset, so a later application builds a fresh one.
			if (loadingThreadPool != null) {
				loadingThreadPool.Dispose();
				loadingThreadPool = null;
			}
			
            Context.Dispose();
            GameLog.RemoveLoggers();
            // Destroy_private reads Self, so it has to run here, while the handle is still open,
            // rather than after CloseHandle.
            Destroy_private();

			// Cleared before systems are destroyed, so any pool built from now on is created
			// without the native thread hooks.
			systemsCreated = false;
			DestroySystems();
		}

		static bool systemsCreated = false;

		#region Static Native Delegates
		[MonoPInvokeCallback(typeof(Logger.LogFunction))]
		static void NativeLog(Logger.LogLevel logLevel, string category, string log) {
			var lvl = Ixtarex.Logs.LogLevel.Info;
			switch (logLevel) {
				case Logger.LogLevel.Fatal:
					lvl = Ixtarex.Logs.LogLevel.Fatal;
					break;
				case Logger.LogLevel.Error:
					lvl = Ixtarex.Logs.LogLevel.Error;
					break;
				case Logger.LogLevel.Warning:
					lvl = Ixtarex.Logs.LogLevel.Warning;
					break;
				case Logger.LogLevel.Debug:
					lvl = Ixtarex.Logs.LogLevel.Debug;
					break;
			}
			Ixtarex.Log.AddEntry(lvl, log, category);
		}

		private static Logger.LogFunction NativeLogDelegate = new Logger.LogFunction(NativeLog);

		public delegate void UpdateAppStateFunction();
		/// <summary>
		/// Native code holds these delegates as function pointers. The static fields keep them
		/// alive for the whole process, independent of any instance.
		/// </summary>
		private static UpdateAppStateFunction _UpdateAppStateDelegate = new UpdateAppStateFunction(_UpdateAppState);

		/// <summary>
		/// The bool result is marshalled as a single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool UpdateWorldsFunction(double frameTime, double dt);
		private static UpdateWorldsFunction _UpdateWorldsDelegate = new UpdateWorldsFunction(_UpdateWorlds);

		public delegate void AppMinimizedFunction();
		static AppMinimizedFunction _AppMinimizedDelegate = new AppMinimizedFunction(_OnAppMinimized);

		public delegate void AppResumedFunction();
		private static AppResumedFunction _OnAppResumedDelegate = new AppResumedFunction(_OnAppResumed);

		public delegate void AppFocusLostFunction();
		private static AppFocusLostFunction _OnAppFocusLostDelegate = new AppFocusLostFunction(_OnAppFocusLost);

		public delegate void AppFocusGainedFunction();
		private static AppFocusGainedFunction _OnAppFocusGainedDelegate = new AppFocusGainedFunction(_OnAppFocusGained);

		public delegate void AppWillCreateSurfaceFunction();
		private static AppWillCreateSurfaceFunction _OnAppWillCreateSurfacetDelegate = new AppWillCreateSurfaceFunction(_OnAppWillCreateSurface);

		public delegate void AppSurfaceCreatedFunction();
		private static AppSurfaceCreatedFunction _OnAppSurfaceCreatedDelegate = new AppSurfaceCreatedFunction(_OnAppSurfaceCreated);

		public delegate void AudioDeviceChangedFunction();
		private static AudioDeviceChangedFunction _OnAudioDeviceChangedCreatedDelegate = new AudioDeviceChangedFunction(_OnAudioDeviceChangedCreated);

		public class DataChangedEventArgs : EventArgs {
			public DataChangedEventArgs(string filePath) {
				this.FilePath = filePath;
			}
			public string FilePath { get; private set; }
		}

		public delegate void DataChangedDelegate(object sender, DataChangedEventArgs e);

		/// <summary>
		/// Forwards every reported data-file change to Texture.OnDataChanged, so textures can react
		/// to their source file.
		/// </summary>
		void GameApplication_DataChanged(object sender, DataChangedEventArgs e)
		{ 
			Texture.OnDataChanged(e.FilePath); 
		}

		#endregion

		#region App Events

		/// <summary>
		/// Static entry points that native code calls. Each forwards to the current Instance; the
		/// app-state and update entries do so without a null check.
		/// </summary>
		[MonoPInvokeCallback(typeof(UpdateAppStateFunction))]
		static void _UpdateAppState() {
			Instance.UpdateAppState();
		}

		/// <summary>
		/// Runs the work items queued on AppStateContext, including lifecycle events posted from
		/// other threads.
		/// </summary>
		void UpdateAppState() {
			try {
				AppStateContext.ExecuteItems();
			} finally {
			}
		}

		[MonoPInvokeCallback(typeof(UpdateWorldsFunction))]
		static bool _UpdateWorlds(double frameTime, double dt) {
			return Instance.UpdateWorlds(frameTime, dt); 
		}

		/// <summary>
		/// Returns false when the frame threw an exception that ExceptionUtil.CanHandleException
		/// accepts. Other exceptions are not caught and propagate to the native caller.
		/// </summary>
		bool UpdateWorlds(double frameTime, double dt) {
			var isNoError = false;
			try {
				isNoError = UpdateWorldsUnhandled(frameTime, dt);
			} catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {
			}
			return isNoError;
		}

		/// <summary>
		/// The snapshot lets worlds be added or removed during the frame without disturbing the
		/// loop below. Systems are updated even while suspended, but the early return then skips
		/// time accumulation, Context items, world updates and rendering.
		/// </summary>
		bool UpdateWorldsUnhandled(double frameTime, double dt) {
			// Keep a list in case a new world is being created
			var worlds = Worlds.ToList();

			UpdateSystems(dt);
			if (suspendUpdateInBackground) {
				return true;
			}

			time = dt;
			// For example, two frames with dt 0.016 leave time at 0.016 and totalTime at 0.032.
			totalTime = time + totalTime;
			try {
				// Posted continuations run before the worlds update, so they see the state left by
				// the previous frame.
				Context.ExecuteItems();
			} finally {
			}

			// Update worlds
			foreach (var world in worlds) {
				// A world disposed earlier in this frame stays in the snapshot, so it is skipped
				// here.
				if (!world.Disposed) {
					world.Update(dt);
					// Transformations are synchronized only when a render thread may be reading
					// them.
					if (RenderThreadEnabled) {
						try {
							world.SynchronizeTransformations();
						} finally {
						}
					}
				}
			}

			Render(frameTime);

			return true;
		}

		/// <summary>
		/// The double totals are narrowed to float before being converted to Time.
		/// </summary>
		public Time ApplicationTime => Time.FromSeconds((float)totalTime);
		public Time ApplicationDeltaTime => Time.FromSeconds((float)time);

		public event DataChangedDelegate DataChanged
		{
			// When data-change support is off, handlers are silently dropped on add, and remove
			// does nothing.
			add {
				if (SupportsDataChanged) {
					dataChanged.Add(value);
				}
			}
			remove {
				if (SupportsDataChanged) {
					dataChanged.Remove(value);
				}
			}
		}
		public bool SupportsDataChanged {
			get {
				// Evaluated once through MainLoop.IsAutoMake and cached.
				if (!supportsDataChanged.HasValue) {
					supportsDataChanged = MainLoop.IsAutoMake();
				}
				return supportsDataChanged.Value;
			}
		}

		/// <summary>
		/// A path registered through IgnoreFileChangeOnce consumes one entry and reaches no
		/// handler. Handlers run in order inside one try, so a handleable exception stops the
		/// remaining handlers for that change.
		/// </summary>
		public void OnDataChanged(string filePath) {
			if (fileChangesToIgnore.Contains(filePath)) {
				fileChangesToIgnore.Remove(filePath);
				return;
			}
			try {
				var args = new DataChangedEventArgs(filePath);
				foreach (var item in dataChanged) {
					item(this, args);
				}
			} catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {
			}
		}

		public void IgnoreFileChangeOnce(string filePath) {
			fileChangesToIgnore.Add(filePath);
		}

		public bool Interrupted
		{
			get { return interrupted; }
			set { interrupted = value; }
		}

		public event Action AppMinimized;

		[MonoPInvokeCallback(typeof(AppMinimizedFunction))]
		static void _OnAppMinimized() {
            Instance?.OnAppMinimized();
		}

		/// <summary>
		/// Interrupted is set at once on the calling thread, so Render starts skipping drawing on
		/// the next frame. The event runs immediately only on AppStateContext's thread; otherwise
		/// it is posted and runs at the next UpdateAppState.
		/// </summary>
		protected void OnAppMinimized() 
		{
			Interrupted = true;
			if (AppStateContext.IsOnExecutingThread)
			{
				AppMinimized?.Invoke();
			}
			else
			{
				AppStateContext.Post(x => 
				{
					AppMinimized?.Invoke();					
				}, null); 
			}			
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
			{
				// Suspend updates in iOS while the app is minimized
				suspendUpdateInBackground = true;
			}
		}

		public event Action AppResumed;

		[MonoPInvokeCallback(typeof(AppResumedFunction))]
		static void _OnAppResumed () {
            Instance?.OnAppResumed();
		}

		/// <summary>
		/// Mirrors OnAppMinimized. It clears Interrupted, raises AppResumed directly or through
		/// AppStateContext, and on iOS lets full frames run again.
		/// </summary>
		protected void OnAppResumed() {
			Interrupted = false;
			if (AppStateContext.IsOnExecutingThread)
			{
				AppResumed?.Invoke();
			}
			else
			{
				AppStateContext.Post(x =>
				{
					AppResumed?.Invoke();
				}, null);
			}

			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
			{
				// See Comment in OnAppMinimized
				suspendUpdateInBackground = false;
			}
		}

		public event Action AppFocusLost;

		[MonoPInvokeCallback(typeof(AppFocusLostFunction))]
		static void _OnAppFocusLost() => Instance?.OnAppFocusLost();

		/// <summary>
		/// Unlike minimizing, losing focus leaves Interrupted and frame updates alone and only
		/// raises the event.
		/// </summary>
		protected void OnAppFocusLost() 
		{ 			
			if (AppStateContext.IsOnExecutingThread)
			{
				AppFocusLost?.Invoke();
			}
			else
			{
				AppStateContext.Post(x => {
					AppFocusLost?.Invoke();
				}, null);
			}
			
		}

		public event Action AppFocusGained;

		[MonoPInvokeCallback(typeof(AppFocusGainedFunction))]
		static void _OnAppFocusGained() => Instance?.OnAppFocusGained();

		protected void OnAppFocusGained() 
		{ 			
			if (AppStateContext.IsOnExecutingThread)
			{
				AppFocusGained?.Invoke();
			}
			else
			{
				AppStateContext.Post(x => {
					AppFocusGained?.Invoke();
				}, null);
			}
		}

		public event Action AppWillCreateSurface;

		[MonoPInvokeCallback(typeof(AppFocusLostFunction))]
		static void _OnAppWillCreateSurface() => Instance?.OnAppWillCreateSurface();

		/// <summary>
		/// Unlike the focus and minimize handlers, this and the next two events are invoked on
		/// whatever thread native code calls from.
		/// </summary>
		protected void OnAppWillCreateSurface() { AppWillCreateSurface?.Invoke(); }

		public event Action AppSurfaceCreated;

		[MonoPInvokeCallback(typeof(AppFocusLostFunction))]
		static void _OnAppSurfaceCreated() => Instance?.OnAppSurfaceCreated();

		protected void OnAppSurfaceCreated() { AppSurfaceCreated?.Invoke(); }

		public event Action AudioDeviceChangedCreated;

		[MonoPInvokeCallback(typeof(AppFocusLostFunction))]
		static void _OnAudioDeviceChangedCreated() => Instance?.OnAudioDeviceChangedCreated();

		protected void OnAudioDeviceChangedCreated() { AudioDeviceChangedCreated?.Invoke(); }

		/// <summary>
		/// The native signal callback is registered only while at least one handler exists. The
		/// first add installs _SignalTaskDelegate, and removing the last handler passes null.
		/// </summary>
		private event Action nativeTaskAdded;
		public event Action NativeTaskAdded
		{
			add {
				nativeTaskAdded += value;
				if (nativeTaskAdded != null) SetSignalTask_private(_SignalTaskDelegate);
			}
			remove {
				nativeTaskAdded -= value;
				if (nativeTaskAdded == null) SetSignalTask_private(null);
			}
		}

		[MonoPInvokeCallback(typeof(AppFocusGainedFunction))]
		static void _SignalTask() => Instance?.SignalTask();

		void SignalTask() {
			nativeTaskAdded?.Invoke();
		}

		#endregion

		#region C# helper methods
		/// <summary>
		/// Cached after the first non-null lookup. A null result is retried on the next read.
		/// </summary>
		public GameDefinitionComponent Defs
		{
			get {
				if (defs == null) {
					defs = GameDefinition?.GetComponent<GameDefinitionComponent>();
				}
				return defs;
			}
		}

		#region MonoModules Core

		public string AndroidHDIDFV => PlatformInfo.GetHDIDFV();
		/// <summary>
		/// Returns the value of the ANDROID_ID field of the default device controller. Shortcut function to that functionality
		/// </summary>
		public string AndroidUDID => PlatformInfo.GetAndroidID();
		/// <summary>
		/// Returns the value of the SERIAL field of the devide controller. 
		/// </summary>
		public string AndroidUID => PlatformInfo.GetSerial();

		/// <summary>
		/// These definition-backed identifiers fall back to an empty string when the component is
		/// missing.
		/// </summary>
		public string BundleId => Defs?.BundleId ?? "";

		public string ClientId => Defs?.ClientID ?? "";

		public string DlcSlot => Defs?.DlcSlot ?? "";

		/// <summary>
		/// Uses the localization's culture when there is one, otherwise the formatter's default. It
		/// needs a non-null World.
		/// </summary>
		public Culture Culture => this.World.GetLocalization()?.Culture ?? this.World.GetLocalizationFormatter().DefaultCulture;


		/// <summary>
		/// Returns the value of the MODEL field of the default device controller.
		/// </summary>
		public string Device => PlatformInfo.DeviceModel;

		public string ExpandedLanguageCode => this.World.GetLocalization()?.Language?.ExpandedLanguageCode ?? this.World.GetLocalizationFormatter().DefaultLanguage.ExpandedLanguageCode;
		/// <summary>
		/// Returns the value of the RELEASE field of the default device controller.
		/// </summary>
		public string Firmware => PlatformInfo.Firmware;

		public string Game => Defs?.GameCode ?? "";

		public string GameCode => Defs?.GameCode ?? "";

		public string GGI => Defs?.ClientID_GGI ?? "";
		/// <summary>
		/// Gets the current GLF info.
		/// </summary>
		/// <value>The current GLF info.</value>
		public string GlfInfo => PlatformInfo.AllGlfInfo;
		/// <summary>
		/// Retrieve the value of IDFA parameter from iOS device if an appropriate value is retrieved. 
		/// </summary>
		public string Idfa => PlatformInfo.Idfa;

		public bool IdfaOptout => PlatformInfo.IdfaOptout;
		/// <summary>
		/// Returns the value of the approproate ID of the device controller.
		/// </summary>
		public string Idfv => PlatformInfo.Idfv;


		/// <summary>
		/// The first read with local storage available stores the current local time as "yyyy-MM-dd
		/// HH:mm:ss" and saves it; later reads return the stored value. Without local storage, each
		/// read returns the current time and nothing is kept.
		/// </summary>
		public string InstallDate
		{
			get
			{
				var defaultValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				var lstorage = this.World.GetLocalStorage();
				if (lstorage == null) {
					return defaultValue;
				}
				if (lstorage.HasMember("installDate")) {
					return lstorage.Get("installDate", (string)null);
				} else {
					lstorage.Set("installDate", defaultValue);
					lstorage.Save();
				}
				return defaultValue;
			}
		}

		/// <summary>
		/// Like ExpandedLanguageCode, these fall back to the formatter's default language when no
		/// localization or language is set.
		/// </summary>
		public string LanguageCode => LocalizationExtensions.GetLocalization(this.World)?.Language?.LanguageCode ?? this.World.GetLocalizationFormatter().DefaultLanguage.LanguageCode;

		public int LanguageIndex => LocalizationExtensions.GetLocalization(this.World)?.Language?.LanguageIndex ?? this.World.GetLocalizationFormatter().DefaultLanguage.LanguageIndex;

		/// <summary>
		/// Returns the stored string, or an empty string when storage or the key is absent.
		/// </summary>
		public string OfflineLaunches => this.World.GetLocalStorage()?.Get("hitOfflineDateS", "") ?? "";

		/// <summary>
		/// Returns the value of the NETWORK_OPERATOR field of the default device controller.
		/// </summary>
		public string Operator => PlatformInfo.Operator;

		public string Pid => Defs?.ClientID_PID ?? "";

		public string Revision => Defs?.Revision ?? "";

		public string Version => Defs?.Version ?? "";
		#endregion


		/// <summary>
		/// Read once from the EngineVersion.json asset. Any failure while reading or parsing falls
		/// back to a GitVersion built from an empty JSON object, so after the first read this
		/// property is never null.
		/// </summary>
		public Ixtarex.Util.GitVersion EngineVersion
		{
			get {
				if (engineVersion == null) {
					try {
						engineVersion = new Ixtarex.Util.GitVersion(AssetStream.ReadAllText("EngineVersion.json", false));
					} catch (Exception) {
						engineVersion = new Ixtarex.Util.GitVersion("{}");
					}
				}
				return engineVersion;
			}
		}

		#endregion

		/// <summary>
		/// Queued on RenderContext with the Send option, whereas CommitRenderWarmup below uses
		/// Post.
		/// </summary>
		public void RemoveUnusedGlitchResources(GlitchRemoveUnusedFilter filter) =>
			RenderContext.Run(() => RemoveUnusedGlitchResources_private((uint)filter), SynchronizationContextRunOption.Send);

		public void CommitRenderWarmup() =>
			RenderContext.Run(() => GetSystem<GraphicsSystem>().CommitRenderWarmup(), SynchronizationContextRunOption.Post);


		#region System

		/// <summary>
		/// Does nothing when no render thread exists. Otherwise it disposes the thread and the
		/// signal, then rethrows the AggregateException of a failed last render task before
		/// clearing the task.
		/// </summary>
		void StopRenderThread() {
			if (renderThread != null) {
				renderThread.Dispose();
				renderThread = null;
				if (renderSignal != null) {
					renderSignal.Dispose();
					renderSignal = null;
				}

				if (renderTask != null && renderTask.IsFaulted) {
					throw renderTask.Exception;
				}
				renderTask = null;
			}
		}

		/// <summary>
		/// Creates the render thread and a signaled event when threading is wanted but absent, and
		/// stops them when threading is no longer wanted. It also records the mode that governs
		/// this frame's closing wait.
		/// </summary>
		void ApplyRenderThreadMode() {
			if (RenderThreadMode != RenderThreadMode.None && renderThread == null) {
				renderThread = new RenderThread(RenderContext);
				renderSignal = new ManualResetEventSlim(true);
			} else if (RenderThreadMode == RenderThreadMode.None && renderThread != null) {
				StopRenderThread();
			}
			currentRenderThreadMode = RenderThreadMode;
		}

		/// <summary>
		/// Renders inline on the calling thread when no live render thread exists. Otherwise it
		/// hands frame work to the render thread through RenderContext, between waits on
		/// renderSignal.
		/// </summary>
		void Render(double frameTime) {
			ApplyRenderThreadMode();

			// Handle Rendering...
			bool skipRender = SkipRenderFrames > 0 || MainLoop.GetMode() == MainLoop.ModeType.FormsHostsNative || Instance.Interrupted;
			if (SkipRenderFrames > 0)
				SkipRenderFrames--;
			// This branch also covers a render thread that has stopped running. Its queued
			// RenderContext items are then executed here.
			if (renderThread == null || !renderThread.IsAlive) {
				RenderContext.ExecuteItems();
				if (AllowSwapAndClearDrawDebug) {
					DrawDebug.SwapAndClear();
				}
				BeginRenderFrame();
				if (!skipRender) {
					World.Render(RenderFilter.All);
					SwapBuffers();
				}
				EndRenderFrame();
				// The signal still exists if the render thread died, so it is set here to keep the
				// synchronous wait at the end of Render from blocking.
				if (renderSignal != null) {
					renderSignal.Set();
				}
				LimitFramerate(frameTime);
			} else {
				try {
					// Waits until the previous threaded frame has finished EndRenderFrame before
					// this frame's work is queued.
					renderSignal.Wait();
				} finally {
				}
				if (renderTask != null && renderTask.IsFaulted) {
					throw renderTask.Exception;
				}
				if (AllowSwapAndClearDrawDebug) {
					DrawDebug.SwapAndClear();
				}
				LimitFramerate(frameTime);
				// Reset before queueing, so the closing wait in synchronous mode blocks until this
				// frame's EndRenderFrame sets the signal again.
				renderSignal.Reset();
				// The pool is created inside the RenderContext callback, so it records the thread
				// running that callback, and only that thread can release it.
				RenderContext.Run(() => {
					if (autoReleasePool != null) {
						autoReleasePool.Dispose();
						autoReleasePool = null;
					}
					autoReleasePool = new AutoReleasePool();
					BeginRenderFrame();
				}, SynchronizationContextRunOption.Send);
				if (!skipRender) {
					// RenderAsync starts between the two Send calls. The task is kept so a failure
					// surfaces at the next frame or at StopRenderThread.
					renderTask = World.RenderAsync(RenderFilter.All);
				}
				RenderContext.Run(() => {
					// Interrupted is read again here because a minimize can arrive after
					// skipRender was computed.
					if (!skipRender && !Instance.Interrupted) {
						SwapBuffers();
					}
					EndRenderFrame();
					if (renderSignal != null) {
						renderSignal.Set();
					}
				}, SynchronizationContextRunOption.Send);
			}

			// In synchronous mode the caller blocks until this frame has ended, so the next update
			// can't overlap it. In other modes that wait is deferred to the start of the next
			// threaded frame.
			if (currentRenderThreadMode == RenderThreadMode.Synchronous) {
				try {
					renderSignal?.Wait();
				} finally {
				}
			}
		}

		#endregion


		#region Systems

		/// <summary>
		/// The listed order is only a preference. TopologicalSort reorders by DependsOn and
		/// DependsOf edges, and types without mutual edges keep this order.
		/// </summary>
		void CreateSystems() {
			AddSystem<AssetBuilder>();
			AddSystem<FileSystemManager>();
			AddSystem<ComponentAssemblies>();
			AddSystem<GameDefinitionSystem>();
			AddSystem<PerformanceOptionSystem>();
			AddSystem<GraphicsSystem>();
			AddSystem<ColladaManager>();
			AddSystem<TemplateSystem>();
		    AddSystem<SequenceSystem>();
			AddSystem<InputManager>();
			AddSystem<MenuManager>();
			AddSystem<SystemLoader>();

			CreatePendingSystems();
		}

		/// <summary>
		/// Pending creation and removal happen once per frame, before any OnUpdate. A handleable
		/// exception in one system doesn't stop the others from updating.
		/// </summary>
		void UpdateSystems(double dt) {
			CreatePendingSystems();
			DestroyPendingSystems();
			foreach (var item in systems) {
				try {
					item.OnUpdate(dt);
				} catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {
				}
			}
		}

		/// <summary>
		/// Runs in two phases: construct every queued type in dependency order, then call OnCreate
		/// in dependency order. Systems queued during OnCreate are picked up by the outer loop.
		/// </summary>
		internal void CreatePendingSystems() {
			if (addingSystems) {
				return;
			}
			if (systemsToAdd.Count > 0) {
				addingSystems = true;
				var sw = new Stopwatch();
				var createdSystems = new List<ISystem>(systemsToAdd.Count);
				var addSystemTimes = new List<TimeSpan>(systemsToAdd.Count);
				var onCreateTimes = new List<TimeSpan>(systemsToAdd.Count);
				var createOrder = TopologicalSort(systemsToAdd, dependencyEdges);
				var onCreateOrder = TopologicalSort(systemsToCreate, dependencyEdges);

				while (createOrder.Any() || onCreateOrder.Any()) {
					// Construct all pending systems in preferred order
					while (createOrder.Any()) {
						var type = createOrder.First();
						createOrder.Remove(type);
						systemsToAdd.Remove(type);
						sw.Restart();
						ISystem system = null;
						try {
							// If construction fails, the type is also dropped from the OnCreate
							// queues, so no OnCreate call is attempted for a missing instance.
							system = (ISystem)SuperActivator.CreateInstance(type);
						} catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {
							onCreateOrder.Remove(type);
							systemsToCreate.Remove(type);
						}
						if (system != null) {
							if (system is INativeReference) {
								// Systems backed by a native object are also registered with the
								// native application.
								AddSystem_private(((INativeReference)system).Self);
							}
							createdSystems.Add(system);
							systems.Add(system);
							// TryAdd keeps the first instance registered under a concrete type.
							systemMap.TryAdd(system.GetType(), system);
						}
						sw.Stop();
						if (system != null) {
							addSystemTimes.Add(sw.Elapsed);
						}
					}

					// Call onCreate from next preferred system. All dependencies should have been constructed. Break to reorder the onCreateOrder
					while (onCreateOrder.Any()) {
						var type = onCreateOrder.First();
						onCreateOrder.Remove(type);
						systemsToCreate.Remove(type);
						// Records the queue size before OnCreate. For example, queue A and B where
						// B depends on C, and A's OnCreate calls AddSystem<C>(): the count goes
						// from 0 to 1, the lists are re-sorted, C is constructed, and then C's
						// OnCreate runs before B's.
						var onCreateOrderCount = systemsToAdd.Count;
						var system = systemMap[type];
						sw.Restart();
						try {
							system.OnCreate();
						} catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {
						}
						sw.Stop();
						onCreateTimes.Add(sw.Elapsed);
						// Force reordering the systems list when new systems are added inside OnCreate(). This avoid constructing a system with missing dependencies.
						if (onCreateOrderCount != systemsToAdd.Count) {
							createOrder = TopologicalSort(systemsToAdd, dependencyEdges);
							onCreateOrder = TopologicalSort(systemsToCreate, dependencyEdges);
							break;
						}
					}
				}

				var stringBuilder = new StringBuilder();
				stringBuilder.AppendLine("CreatePendingSystems:");
				for (var i = 0; i < addSystemTimes.Count; i++)
				{
					int ms = (int)(addSystemTimes[i].TotalMilliseconds + onCreateTimes[i].TotalMilliseconds);
					stringBuilder.AppendLine($"   {createdSystems[i].GetType().Name}: {ms} ms");
				}

				// Cleared once both queues are empty, so the next frame or AddSystem pass can run
				// again.
				addingSystems = false;
			}
		}

		/// <summary>
		/// Processes the queue in reverse order, across three passes: OnDestroy for all, then
		/// unregistering from native code and the lookups, then Dispose. Every system therefore
		/// sees OnDestroy while the others are still registered. Each queued type must be present
		/// in systemMap.
		/// </summary>
		void DestroyPendingSystems() {
			if (systemsToRemove.Count > 0) {
				var sys = systemsToRemove.Select(x => systemMap[x]).ToArray().Reverse();
				systemsToRemove.Clear();
				sys.ForEach(x => {
					try {
						x.OnDestroy();
					} catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {
					}
				});
				foreach (var item in sys) {
					if (item is INativeReference) {
						RemoveSystem_private(((INativeReference)item).Self);
					}
					systems.Remove(item);
					ISystem removedSystem;
					systemMap.TryRemove(item.GetType(), out removedSystem);
				}
				sys.ForEach(x => {
					try {
						(x as IDisposable)?.Dispose();
					} catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {
					}
				});
			}
		}

		/// <summary>
		/// Queues every live system in creation order, so the reverse in DestroyPendingSystems
		/// tears them down last-created first.
		/// </summary>
		void DestroySystems() {
			systems.ForEach(x => systemsToRemove.Add(x.GetType()));
			DestroyPendingSystems();
		}


		public void AddSystem<T>() where T : ISystem {
			AddSystem(typeof(T));
		}

		/// <summary>
		/// Dependency edges are recorded when a type is queued, so they are available to the next
		/// sort.
		/// </summary>
		public void AddSystem(Type type) {
			CacheDependencies(type);
			systemsToAdd.Add(type);
			systemsToCreate.Add(type);
		}

		/// <summary>
		/// Exact-type lookup on the concrete type. Asking for a base class or interface finds
		/// nothing and returns null.
		/// </summary>
		public T GetSystem<T>() where T : ISystem {
			ISystem system;
			systemMap.TryGetValue(typeof(T), out system);
			return (T)system;
		}

		/// <summary>
		/// Only queues the type. Teardown happens at the next UpdateSystems.
		/// </summary>
		private void RemoveSystem<T>() where T : ISystem {
			systemsToRemove.Add(typeof(T));
		}

		/// <summary>
		/// A DependsOn attribute places its dependency before t; a DependsOf attribute places t
		/// before the named type. Attributes inherited from base classes are included.
		/// </summary>
		private void CacheDependencies(Type t) {
			foreach (var attr in t.GetCustomAttributes(typeof(DependsOnAttribute), true)) {
				var type = (attr as DependsOnAttribute).Dependency;
				dependencyEdges.Add((type, t));
			}
			foreach (var attr in t.GetCustomAttributes(typeof(DependsOfAttribute), true)) {
				var type = (attr as DependsOfAttribute).Dependency;
				dependencyEdges.Add((t, type));
			}
		}

		/// <summary>
		/// Kahn's algorithm. Only edges with both ends in objToSort count, so a dependency that
		/// already exists imposes nothing. Ready nodes are taken first-in first-out from input
		/// order. For example, [A,B,C] with edge (C,A) starts with [B,C] and yields B, C, A.
		/// </summary>
		private List<T> TopologicalSort<T>(List<T> objToSort, List<(T, T)> edges) {
			var incomingEdges = new List<Tuple<T, List<T>>>(objToSort.Count);
			foreach (var edge in edges) {
				if (objToSort.Contains(edge.Item1) && objToSort.Contains(edge.Item2)) {
					var list = incomingEdges.FirstOrDefault(x => x.Item1.Equals(edge.Item2));
					if (list == null) {
						list = new Tuple<T, List<T>>(edge.Item2, new List<T>());
						incomingEdges.Add(list);
					}
					list.Item2.Add(edge.Item1);
				}
			}

			var sorted = new List<T>(objToSort.Count);
			var S = objToSort.Where(x => !incomingEdges.Any(y => y.Item1.Equals(x))).ToList();
			while (S.Count > 0) {
				var x = S.First();
				S.RemoveAt(0);

				var index = S.Count;
				sorted.Add(x);
				foreach (var m in incomingEdges) {
					if (m.Item2.Remove(x) && m.Item2.Count == 0) {
						S.Add(m.Item1);
					}
				}

				// Entries for nodes released in this step are dropped. Whatever remains at the end
				// belongs to nodes that never became ready, which means a cycle.
				for (int i = index; i < S.Count; i++) {
					incomingEdges.RemoveAll(m => m.Item1.Equals(S[i]));
				}
			}

			if (incomingEdges.Count > 0) {
				throw new ArgumentException("Can't topological sort a cyclic graph");
			}

			return sorted;
		}
		#endregion


		#region INativeReference, IDisposable implementations

		/// <summary>
		/// Get a reference to the self variable. If the object has been disposed, throws an Exception
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self {
			// Every native wrapper goes through this getter, so any call before InitSelf or after
			// CloseHandle throws ObjectDisposedException.
			get {
				if (self == IntPtr.Zero) {
					throw new ObjectDisposedException($"Object {GetType().Name} is disposed.");
				}
				return self;
			}
		}

		/// <summary>
		/// Inheritable event which signals that the object has started disposing
		/// </summary>
		protected event Action Disposing;

        /// <summary>
        /// Helper method to initialize the native counterpart.
        /// </summary>
        /// <param name="_self">The memory location of the engine object</param>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
            // With autoDestroy false, the finalizer is suppressed and CloseHandle never destructs
            // the native object.
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destructs the native object at most once, because the pointer is zeroed afterwards.
        /// </summary>
        private void CloseHandle() {
			if (self != IntPtr.Zero && autoDestroy) {
				GameApplication_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose() { // explicit implementation, as the class is also ref-counted
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose() { // so bindings can see it
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Disposing is raised only on an explicit Dispose. The finalizer below never calls this
		/// method, so it only prints a warning.
		/// </summary>
		protected virtual void Dispose2(bool disposing) {
			if (!disposed) {
				if (disposing) {
					Disposing?.Invoke();
				}

				CloseHandle();
				disposed = true;
			}
		}

		~GameApplication() {
			Console.WriteLine("WARNING: Object of type " + "GameApplication" + " was not disposed");
		}

		#endregion

		/// <summary>
		/// Passes the static delegate fields, which stay alive for as long as native code may call
		/// them.
		/// </summary>
		protected virtual void ConstructNative(UpdateAppStateFunction UpdateAppState, UpdateWorldsFunction Update, AppMinimizedFunction appMinimizedFunction, AppResumedFunction appResumedFunction, AppFocusLostFunction appFocusLostFunction, AppFocusGainedFunction appFocusGainedFunction, AppWillCreateSurfaceFunction appWillCreateSurfaceFunction, AppSurfaceCreatedFunction appSurfaceCreatedFunction, AudioDeviceChangedFunction audioDeviceChangedFunction) {
			InitSelf(GameApplication_Construct(UpdateAppState, Update, appMinimizedFunction, appResumedFunction, appFocusLostFunction, appFocusGainedFunction, appWillCreateSurfaceFunction, appSurfaceCreatedFunction, audioDeviceChangedFunction));
		}

		#region Arguments
		/// <summary>
		/// Plain fields filled by ApplicationArguments.Parse through FromString.
		/// </summary>
		public class Arguments {

			public string Level;
			public string ReplayFile;
			public string Credential;
			public string Password;
			public string DeviceId;
			public string SuperCredential;
			public string SuperPassword;
			public string ClientId;
			public string DataCenter;
			public string Country;
			public string SetupFile;
			/// <summary>
			/// Hostname allowed to connect to the server, when running in one of the restrictive server types
			/// </summary>
			public string BotHostName;
			public string InvalidRPCCommand;
			/// <summary>
			/// Category filter. Entries are split by ';' and supports wildcards (*)
			/// </summary>
			/// <remarks>
			/// Example: "Ixtarex.*;Localization;Glitch*"
			/// </remarks>
			public string LogCategoryFilter;
			public bool LogElkEnabled;
			public bool LogElkToFile;
			public bool LogElkDontUsePrefix;
			public bool LogSyslogDisabled;
			public string GameAssembliesFile;
			public bool Server;
			public string Slot;
			public string Revision;
			/// <summary>
			/// "lobby" | "game" | "super" | "games"
			/// </summary>
			public string ServerType;
			public bool Headless;
			public bool AutoMake;
			/// <summary>
			/// Enable / Disable /api/files index generation on game startup
			/// </summary>
			public bool ListFileOpen;
			/// <summary>
			/// Enable/Disable p2pnat connection
			/// </summary>
			public bool Tunneling;
			/// <summary>
			/// The remote ip to use in the GAPServerAdapter for master server
			/// </summary>
			public string RemoteIp;

			/// <summary>
			/// Remote IP used for the IGameServerAdapter (for game servers only)
			/// </summary>
			public string GSRemoteIp;
			public bool AutomatedTests;
			public int? AutomatedTestsPort;

			public bool MemoryMonitor;
			public bool AllowP2P;

			/// <summary>
			/// If missing, look for LogDoNotUsePrefixFileMemberLine preference (default true)
			/// </summary>
			public bool DisableLogFileMemberLine;
			/// <summary>
			/// Override url of Environment Switcher file
			/// </summary>
			public string EnvironmentSwitcherUrl;
			public int? Port;
			/// <summary>
			/// The port used for game servers, when running the server. -1 means that a random local port is selected to connect to the main server directly. Used also for p2p game servers
			/// </summary>
			public int? GSPort;
			/// <summary>
			/// null - disabled
			/// "proxy"
			/// "singleton"
			/// </summary>
			public string Automatcher;
			/// <summary>
			/// Empty means no server is established
			/// </summary>
			public string UnixDomainSocketPath;
			public bool Offline;
			public bool DemoMode;
			public string[] Args;
			public bool SimulateAnubisSlots;
			public bool StartGlfProfiler;
			/// <summary>
			/// First element of Args, or null when Args is empty.
			/// </summary>
			public string Path => Args.Any() ? Args[0] : null;

			/// <summary>
			/// NoXtra (0) = do not use XTRACTIVE library
			/// </summary>
			public bool NoXtra;
			/// <summary>
			/// Features of asset library
			/// </summary>
			public string Features;

			/// <summary>
			/// Perform IAP verification at startup
			/// </summary>
			public bool PerformIapCheck;
			/// <summary>
			/// Index data files at startup
			/// </summary>
			public bool EnableFileListing;
			/// <summary>
			/// DataPath;DataPath override list separated with semi-colon
			/// </summary>
			public string DataPaths;

			/// <summary>
			/// Disable AsyncTimeout feature
			/// </summary>
			public bool DisableTimeout;
			public bool CompileAssemblies;

			public static Arguments FromString(string arguments) {
				return ApplicationArguments.Parse<Arguments>(arguments);
			}
		}
		#endregion

		#region Native Methods


		//--------------------------------------------------------------------------
		// Constructor / Destructor
		//--------------------------------------------------------------------------

		[DllImport("nativeengine", EntryPoint = "GameApplication_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_Destruct(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SetDenormalFlushToZero", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetDenormalFlushToZero();


		/// <summary>
		/// Returns the native object pointer that ConstructNative hands to InitSelf.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "GameApplication_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern System.IntPtr GameApplication_Construct(UpdateAppStateFunction UpdateAppState, UpdateWorldsFunction Update, AppMinimizedFunction appMinimizedFunction, AppResumedFunction appResumedFunction, AppFocusLostFunction appFocusLostFunction, AppFocusGainedFunction appFocusGainedFunction, AppWillCreateSurfaceFunction appWillCreateSurfaceFunction, AppSurfaceCreatedFunction appSurfaceCreatedFunction, AudioDeviceChangedFunction audioDeviceChangedFunction);

		[DllImport("nativeengine", EntryPoint = "GameApplication_Destroy_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_Destroy_private(System.IntPtr self);
		//--------------------------------------------------------------------------
		// Methods
		//--------------------------------------------------------------------------

		[DllImport("nativeengine", EntryPoint = "GameApplication_IsNullDriver", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern System.Boolean GameApplication_IsNullDriver(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SetPlayMode_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetPlayMode_private(System.IntPtr self, PlayMode value);
		[DllImport("nativeengine", EntryPoint = "GameApplication_GetPlayMode", CallingConvention = CallingConvention.Cdecl)]
		private static extern PlayMode GameApplication_GetPlayMode(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SetFramerateLimit", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetFramerateLimit(System.IntPtr self, System.Single value);
		[DllImport("nativeengine", EntryPoint = "GameApplication_GetFramerateLimit", CallingConvention = CallingConvention.Cdecl)]
		private static extern System.Single GameApplication_GetFramerateLimit(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_GetFrameCounter", CallingConvention = CallingConvention.Cdecl)]
		private static extern System.Int32 GameApplication_GetFrameCounter(System.IntPtr self);

		/// <summary>
		/// Accepts null to unregister the signal callback, as the NativeTaskAdded remove accessor
		/// does.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "GameApplication_SetSignalTask_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetSignalTask_private(System.IntPtr self, SignalTaskFunction callback);

		public delegate void SignalTaskFunction();
		private static SignalTaskFunction _SignalTaskDelegate = new SignalTaskFunction(_SignalTask);

		[DllImport("nativeengine", EntryPoint = "GameApplication_GetCurrentPlatform", CallingConvention = CallingConvention.Cdecl)]
		private static extern System.IntPtr GameApplication_GetCurrentPlatform(System.IntPtr self);
		[DllImport("nativeengine", EntryPoint = "GameApplication_GetPlatformId", CallingConvention = CallingConvention.Cdecl)]
		private static extern PlatformId GameApplication_GetPlatformId(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_RemoveUnusedGlitchResources_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_RemoveUnusedGlitchResources_private(System.IntPtr self, System.UInt32 flags);

		[DllImport("nativeengine", EntryPoint = "GameApplication_ConsumeNativeTasks", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern System.Boolean GameApplication_ConsumeNativeTasks(System.IntPtr self, System.Double time);
		[DllImport("nativeengine", EntryPoint = "GameApplication_ConsumeNativeTasks0", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern System.Boolean GameApplication_ConsumeNativeTasks0(System.IntPtr self);
		[DllImport("nativeengine", EntryPoint = "GameApplication_CanConsumeNativeTasks", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern System.Boolean GameApplication_CanConsumeNativeTasks(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_UpdateScreenCaptureGlobalParameter", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_UpdateScreenCaptureGlobalParameter(System.IntPtr self, System.IntPtr screenCaptureTextureHandle);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SwapBuffers", CallingConvention = CallingConvention.Cdecl)]
		private static extern FrameStats GameApplication_SwapBuffers(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_GrabGraphicsContext", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_GrabGraphicsContext(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_BeginRenderFrame", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_BeginRenderFrame(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_LimitFramerate", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_LimitFramerate(System.IntPtr self, System.Double beginFrameTime);

		[DllImport("nativeengine", EntryPoint = "GameApplication_EndRenderFrame", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_EndRenderFrame(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_ReleaseGraphicsContext", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_ReleaseGraphicsContext(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_GetFrameStats", CallingConvention = CallingConvention.Cdecl)]
		private static extern FrameStats GameApplication_GetFrameStats(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SetActiveWorld", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetActiveWorld(System.IntPtr self, System.IntPtr world);
		[DllImport("nativeengine", EntryPoint = "GameApplication_GetActiveWorld", CallingConvention = CallingConvention.Cdecl)]
		private static extern System.IntPtr GameApplication_GetActiveWorld(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_UpdateSceneStats", CallingConvention = CallingConvention.Cdecl)]
		private static extern Ixtarex.Engine.Profiler.SceneStats GameApplication_UpdateSceneStats(System.IntPtr self);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SetScreenScale", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetScreenScale(System.IntPtr self, System.Single value);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SetVsync", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetVsync(System.IntPtr self, [MarshalAs(UnmanagedType.U1)] System.Boolean value);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SetMinNumGlitchCPUThreads", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetMinNumGlitchCPUThreads(System.IntPtr self, System.Int32 numThreads);

		[DllImport("nativeengine", EntryPoint = "GameApplication_AddSystem_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_AddSystem_private(System.IntPtr self, System.IntPtr system);

		[DllImport("nativeengine", EntryPoint = "GameApplication_RemoveSystem_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_RemoveSystem_private(System.IntPtr self, System.IntPtr system);

		/// <summary>
		/// These two exports take no self pointer, so the static RenderThreadEnabled works without
		/// an instance.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "GameApplication_SetRenderThreadEnabled", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetRenderThreadEnabled([MarshalAs(UnmanagedType.U1)] System.Boolean value);
		[DllImport("nativeengine", EntryPoint = "GameApplication_GetRenderThreadEnabled", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern System.Boolean GameApplication_GetRenderThreadEnabled();

		[DllImport("nativeengine", EntryPoint = "GameApplication_CreateAutoReleasePool", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameApplication_CreateAutoReleasePool();

		[DllImport("nativeengine", EntryPoint = "GameApplication_ReleaseAutoReleasePool", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_ReleaseAutoReleasePool(IntPtr handle);

		[DllImport("nativeengine", EntryPoint = "GameApplication_LoadingThreadPoolInitialization_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_LoadingThreadPoolInitialization_private();

		[DllImport("nativeengine", EntryPoint = "GameApplication_LoadingThreadPoolTermination_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_LoadingThreadPoolTermination_private();

		/// <summary>
		/// Both string parameters arrive as UTF-8 pointers produced by the marshaler in
		/// GetPropertyInt and SetPropertyInt.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "GameApplication_GetPropertyInt", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GameApplication_GetPropertyInt(System.IntPtr keyProperty, System.IntPtr nameProperty, System.Int32 intDefault);

		[DllImport("nativeengine", EntryPoint = "GameApplication_SetPropertyInt", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameApplication_SetPropertyInt(System.IntPtr keyProperty, System.IntPtr nameProperty, int value);

		#endregion

		#region Native Methods Invoker

		/// <summary>
		/// Static and instance-free, so it can be called before Create.
		/// </summary>
		public static void SetDenormalFlushToZero() {
			GameApplication_SetDenormalFlushToZero();
		}

		protected void Destroy_private() {
			GameApplication_Destroy_private(((INativeReference)this).Self);
		}

		public System.Boolean IsNullDriver() {
			return GameApplication_IsNullDriver(((INativeReference)this).Self);
		}

		protected void SetPlayMode_private(PlayMode value) {
			GameApplication_SetPlayMode_private(((INativeReference)this).Self, value);
		}
		public PlayMode GetPlayMode() {
			return GameApplication_GetPlayMode(((INativeReference)this).Self);
		}

		protected void SetSignalTask_private(SignalTaskFunction callback) {
			GameApplication_SetSignalTask_private(((INativeReference)this).Self, callback);
		}

		protected void RemoveUnusedGlitchResources_private(System.UInt32 flags) {
			GameApplication_RemoveUnusedGlitchResources_private(((INativeReference)this).Self, flags);
		}

		/// <summary>
		/// The two ConsumeNativeTasks overloads map to two separate native entry points, one taking
		/// a time value and one taking none.
		/// </summary>
		public System.Boolean ConsumeNativeTasks(System.Double time) {
			return GameApplication_ConsumeNativeTasks(((INativeReference)this).Self, time);
		}

		public System.Boolean ConsumeNativeTasks() {
			return GameApplication_ConsumeNativeTasks0(((INativeReference)this).Self);
		}

		public System.Boolean CanConsumeNativeTasks() {
			return GameApplication_CanConsumeNativeTasks(((INativeReference)this).Self);
		}

		public void UpdateScreenCaptureGlobalParameter(System.IntPtr screenCaptureTextureHandle) {
			GameApplication_UpdateScreenCaptureGlobalParameter(((INativeReference)this).Self, screenCaptureTextureHandle);
		}

		public FrameStats SwapBuffers() {
			return GameApplication_SwapBuffers(((INativeReference)this).Self);
		}

		public void GrabGraphicsContext() {
			GameApplication_GrabGraphicsContext(((INativeReference)this).Self);
		}

		public void BeginRenderFrame() {
			GameApplication_BeginRenderFrame(((INativeReference)this).Self);
		}

		public void LimitFramerate(System.Double beginFrameTime) {
			GameApplication_LimitFramerate(((INativeReference)this).Self, beginFrameTime);
		}

		public void EndRenderFrame() {
			GameApplication_EndRenderFrame(((INativeReference)this).Self);
		}

		public void ReleaseGraphicsContext() {
			GameApplication_ReleaseGraphicsContext(((INativeReference)this).Self);
		}

		public Profiler.SceneStats UpdateSceneStats() {
			return GameApplication_UpdateSceneStats(((INativeReference)this).Self);
		}

		public void SetScreenScale(System.Single value) {
			GameApplication_SetScreenScale(((INativeReference)this).Self, value);
		}

		public void SetVsync([MarshalAs(UnmanagedType.U1)] System.Boolean value) {
			GameApplication_SetVsync(((INativeReference)this).Self, value);
		}

		public void SetMinNumGlitchCPUThreads(System.Int32 numThreads) {
			GameApplication_SetMinNumGlitchCPUThreads(((INativeReference)this).Self, numThreads);
		}

		protected void AddSystem_private(System.IntPtr system) {
			GameApplication_AddSystem_private(((INativeReference)this).Self, system);
		}

		protected void RemoveSystem_private(System.IntPtr system) {
			GameApplication_RemoveSystem_private(((INativeReference)this).Self, system);
		}

		/// <summary>
		/// Used by AutoReleasePool to obtain and release the native handle.
		/// </summary>
		public static System.IntPtr CreateAutoReleasePool() {
			return GameApplication_CreateAutoReleasePool();
		}

		public static void ReleaseAutoReleasePool(System.IntPtr handle) {
			GameApplication_ReleaseAutoReleasePool(handle);
		}

		protected static void LoadingThreadPoolInitialization_private() {
			GameApplication_LoadingThreadPoolInitialization_private();
		}

		protected static void LoadingThreadPoolTermination_private() {
			GameApplication_LoadingThreadPoolTermination_private();
		}

		/// <summary>
		/// Converts both strings to native UTF-8 buffers, makes the call, then frees both buffers
		/// before returning the result.
		/// </summary>
		public static int GetPropertyInt(string keyProperty, string nameProperty, int intDefault) {
			System.IntPtr nativeKeyProperty = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(keyProperty);
			System.IntPtr nativeNameProperty = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(nameProperty);
			var __ret = GameApplication_GetPropertyInt(nativeKeyProperty, nativeNameProperty, intDefault);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeKeyProperty);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeNameProperty);
			return __ret;
		}

		public static void SetPropertyInt(string keyProperty, string nameProperty, int value) {
			IntPtr nativeKeyProperty = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(keyProperty);
			IntPtr nativeNameProperty = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(nameProperty);
			GameApplication_SetPropertyInt(nativeKeyProperty, nativeNameProperty, value);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeKeyProperty);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeNameProperty);
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Read when the loading pool is built or started, so a change only affects pools set up
		/// afterwards.
		/// </summary>
		public static int ThreadPoolSize { get; set; } = 8;

		/// <summary>
		/// Both helpers go through Instance and need an application with a FileSystemManager.
		/// </summary>
		public static string GetRelativeToDataPath(string absolutePath) =>
			Instance.GetSystem<FileSystemManager>().GetRelativeToDataPath(absolutePath);

		public static string GetAbsolutePath(string relativeToDataPath) =>
			Instance.GetSystem<FileSystemManager>().GetAbsolutePath(relativeToDataPath);
		#endregion

		#region Properties

		/// <summary>
		/// The value lives on the native side. UpdateFramerateLimit overwrites it whenever the
		/// active world or its play mode changes.
		/// </summary>
		public float FramerateLimit
		{
			get {
				return GameApplication_GetFramerateLimit(((INativeReference)this).Self);
			}
			set {
				GameApplication_SetFramerateLimit(((INativeReference)this).Self, value);
			}
		}
		public System.Int32 FrameCounter
		{
			get {
				return GameApplication_GetFrameCounter(((INativeReference)this).Self);
			}
		}
		/// <summary>
		/// Converts the UTF-8 string returned by native code into a managed string.
		/// </summary>
		public string CurrentPlatform
		{
			get {
				var __self = ((INativeReference)this).Self;
				string __ret = null;
				var nativeNullString = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(__ret);
				__ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(GameApplication_GetCurrentPlatform(__self));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeNullString);
				return __ret;
			}
		}
		public PlatformId PlatformId
		{
			get {
				return GameApplication_GetPlatformId(((INativeReference)this).Self);
			}
		}
		public FrameStats FrameStats
		{
			get {
				return GameApplication_GetFrameStats(((INativeReference)this).Self);
			}
		}

		/// <summary>
		/// Native pointer of the active world, kept in step by the World setter and cleared when
		/// that world is replaced.
		/// </summary>
		public System.IntPtr ActiveWorld
		{
			get {
				return GameApplication_GetActiveWorld(((INativeReference)this).Self);
			}
			set {
				GameApplication_SetActiveWorld(((INativeReference)this).Self, value);
			}
		}

		public static Boolean RenderThreadEnabled
		{
			get {
				return GameApplication_GetRenderThreadEnabled();
			}
			set {
				GameApplication_SetRenderThreadEnabled(value);
			}
		}

		/// <summary>
		/// Built the same way as CurrentPlatform, from a native UTF-8 string pointer.
		/// </summary>
		public string RenderResolution
		{
			get
			{
				var __self = ((INativeReference)this).Self;
				string __ret = null;
				var nativeNullString = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(__ret);
				__ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(GameApplication_GetRenderResolution(__self));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeNullString);
				return __ret;
			}
		}

		[DllImport("nativeengine", EntryPoint = "GameApplication_GetRenderResolution", CallingConvention = CallingConvention.Cdecl)]
		private static extern System.IntPtr GameApplication_GetRenderResolution(System.IntPtr self);

		#endregion


		#region Obs


		/// <summary>
		/// Both obsolete members forward to GameDefinitionSystem.
		/// </summary>
		[Obsolete]
		public string GameName => GetSystem<GameDefinitionSystem>().GameName;

		[Obsolete]
		public string GameProfileSelector { get => GetSystem<GameDefinitionSystem>().GameProfileSelector; }


			#endregion
	}
}
