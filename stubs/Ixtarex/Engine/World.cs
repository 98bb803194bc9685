// Stand-in for the Ixtarex engine's World (native engine library absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class World : INativeReference, IDisposable, IRoutedEventNode
	{
		public enum RenderLayer
		{
			Background,
			MainView,
			Deferred,
			PostProcessSetup,
			PostProcess,
			Custom,
			Increment,
			Decrement,
			CutoutIncrement,
			CutoutDecrement,
			GreyoutIncrement,
			GreyoutDecrement,
			GreyoutCutoutIncrement,
			GreyoutCutoutDecrement,
			RevealingIncrement,
			RevealingDecrement,
			TordenixSuperUI,
			ThreeDeeAboveUI,
			Custom1,
			Wallpaper,
			Foreground_Picture
		}

		public class LoadingEventArgs : EventArgs
		{
			public LoadingEventArgs(string path)
			{
				Path = path;
			}

			public string Path { get; }
		}

		public delegate void ResumeDelegate();

		private IntPtr self;
		private PlayMode playMode = PlayMode.Playing;
		private double totalSeconds;
		private readonly List<Component> activeComponents = new List<Component>();
		private readonly HashSet<Component> activeSet = new HashSet<Component>();
		private readonly Dictionary<Type, ComponentGroup> groups = new Dictionary<Type, ComponentGroup>();
		private readonly Dictionary<Type, Component> globalComponents = new Dictionary<Type, Component>();
		private readonly Dictionary<TObject, GameObjectPool> pools = new Dictionary<TObject, GameObjectPool>();
		private readonly List<TaskCompletionSource<bool>> nextFrameWaiters = new List<TaskCompletionSource<bool>>();
		private CancellationTokenSource levelCancellation = new CancellationTokenSource();
		private ResumeDelegate resumeDelegate;
		private RoutedEventNodeHandlers routedHandlers;

		static World()
		{
			TemplateActivator.RegisterConverter(new GameObjectConverter());
			TemplateActivator.RegisterConverter(new ComponentConverter());
		}

		public World(bool headless) : this(headless, false, false)
		{
		}

		public World(bool headless, bool isMainWorld, bool server)
		{
			Headless = headless;
			Server = server;
			IsMainWorld = isMainWorld;
			self = Marshal.AllocHGlobal(16);
			Root = GameObject.Create(this, null, default(IntPtr), null, "Root", null, null, CreateOptions.SuspendCreate);
			Root.IsSceneRoot = true;
			Started = true;
			Root.FinishCreate();
			WorldComponents = Root.AddGameObject(null, "WorldComponents");
			LevelComponents = Root.AddGameObject(null, kLevelRootName);
			if (isMainWorld)
			{
				WorldComponents.AddComponent<PhysicsBox2D>();
				foreach (var type in ComponentAssemblies.ComponentTypes.Where(t => !t.IsAbstract && t.Assembly.GetName().Name is "Ixtarex.Firebase.App" or "Ixtarex.Firebase.DynamicLinks"))
					GetGlobalComponent(type);
				// The game's world template (absent) holds the SWF component whose root is the game's UI root class.
				if (!headless && Type.GetType(UIRootComponent.DefaultRootClassName ?? "", false) != null)
					Context.Post(_ => WorldComponents.AddComponent<SWFComponent>(), null);
				StartMainScene();
			}
		}

		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object World is disposed.");
				return self;
			}
		}

		public bool Headless { get; }
		public bool IsMainWorld { get; }
		public bool Server { get; }
		public bool Started { get; private set; }
		public bool Disposed { get; private set; }
		public bool IsRunning => Started && !Disposed && playMode != PlayMode.Loading && playMode != PlayMode.PlayingPaused;

		public GameObject Root { get; }
		public GameObject WorldComponents { get; }
		public GameObject LevelComponents { get; private set; }
		public CameraComponent MainCamera { get; set; }
		public string CurrentLevelPath { get; private set; }

		public GameSynchronizationContext Context { get; } = new GameSynchronizationContext();
		public GameSynchronizationContext RenderContext { get; } = new GameSynchronizationContext();

		public Time TotalTime { get; private set; } = Time.Zero;
		public Time DeltaTime { get; private set; } = Time.Zero;
		public int TotalFrames { get; private set; }
		public RenderInfo RenderInfo { get; set; }
		public CancellationToken LevelCancellationToken => levelCancellation.Token;

		public PlayMode PlayMode
		{
			get => playMode;
			set
			{
				if (playMode == value)
					return;
				playMode = value;
				PlayModeChanged?.Invoke(this, new PlayModeChangedEventArgs(value));
			}
		}

		public event EventHandler<PlayModeChangedEventArgs> PlayModeChanged;
		public event EventHandler<LoadingEventArgs> LoadingScene;
		public event EventHandler<LoadingEventArgs> LoadedScene;
		public event Action AppFocusGained;
		public event Action AppResumed;
		public static event Action<int> BeginRenderLayer;
		public static event Action<int> EndRenderLayer;
		public event ComponentItemDelegate AnyComponentAdded;
		public event ComponentItemDelegate AnyComponentRemoved;
		public event ComponentItemDelegate BeforeAnyComponentRemoved;
		public event ChildItemDelegate AnyObjectAdded;
		public event ChildItemDelegate AnyObjectRemoved;

		internal void RaiseAppFocusGained() => AppFocusGained?.Invoke();
		internal void RaiseAppResumed() => AppResumed?.Invoke();

		#region Components
		internal void ComponentActivated(Component component)
		{
			if (!activeSet.Add(component))
				return;
			activeComponents.Add(component);
			foreach (var group in groups.Values.ToArray())
				if (group.Type.IsInstanceOfType(component))
					group.Add(component);
		}

		internal void ComponentDeactivated(Component component)
		{
			if (!activeSet.Remove(component))
				return;
			activeComponents.Remove(component);
			foreach (var group in groups.Values.ToArray())
				if (group.Type.IsInstanceOfType(component))
					group.Remove(component);
		}

		public IEnumerable<T> EnumerateActiveComponents<T>(ComponentGroupOptions options = ComponentGroupOptions.Default) where T : class
		{
			foreach (var component in activeComponents.ToArray())
			{
				if (!component.Active)
					continue;
				if ((options & ComponentGroupOptions.OnlyRunning) != 0 && !component.Started)
					continue;
				if (component is T t)
					yield return t;
			}
		}

		public ComponentGroup<T> GetGroup<T>() where T : class => (ComponentGroup<T>)GetGroup(typeof(T));

		public ComponentGroup GetGroup(Type type)
		{
			if (!groups.TryGetValue(type, out var group))
			{
				group = (ComponentGroup)Activator.CreateInstance(typeof(ComponentGroup<>).MakeGenericType(type), true);
				foreach (var component in activeComponents)
					if (type.IsInstanceOfType(component))
						group.Add(component);
				groups[type] = group;
			}
			return group;
		}

		public T GetGlobalComponent<T>() where T : class => (T)(object)GetGlobalComponent(typeof(T));

		public Component GetGlobalComponent(Type type)
		{
			if (globalComponents.TryGetValue(type, out var existing) && !existing.Destroyed)
				return existing;
			globalComponents.Remove(type);
			var found = Root.AllComponents.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.Destroyed);
			if (found == null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters && !Disposed && !IsLevelScript(type))
			{
				found = WorldComponents.AddComponent(type);
				if (IsMainWorld && found != null)
					ApplySerializedValues(found);
			}
			if (found != null)
				globalComponents[type] = found;
			return found;
		}

		// The main scene (absent) holds the global components' serialized values; Config/WorldComponents.json stands in for
		// them: component type name -> { property: value }.
		private static void ApplySerializedValues(Component component)
		{
			var text = AssetStream.ReadAllText("Config/WorldComponents.json", false);
			if (text != null && Newtonsoft.Json.Linq.JObject.Parse(text)[component.GetType().Name] is Newtonsoft.Json.Linq.JObject values)
				Newtonsoft.Json.JsonConvert.PopulateObject(values.ToString(), component);
		}

		// A game level's own scripts ("Scripts/Level", "Scripts/GameLogic", and the paint-area logic that GameLogic adds to a
		// level with paint areas) come only with a loaded level, never made on demand.
		private static bool IsLevelScript(Type type) =>
			(Attribute.GetCustomAttribute(type, typeof(ComponentAttribute)) as ComponentAttribute)?.MenuPath is "Scripts/Level" or "Scripts/GameLogic" || type.FullName == "Game.Scripts.PaintAreaLogic";

		public T GetApplicationSystem<T>() where T : ISystem => GameApplication.Instance != null ? GameApplication.Instance.GetSystem<T>() : default(T);

		public LocalStorageComponent GetLocalStorage() => GetGlobalComponent<LocalStorageComponent>();
		public LocalizationFormatterComponent GetLocalizationFormatter() => GetGlobalComponent<LocalizationFormatterComponent>();
		public BasePhysics GetPhysics() => EnumerateActiveComponents<BasePhysics>().FirstOrDefault() ?? Root.AllComponents.OfType<BasePhysics>().FirstOrDefault();
		public IVisibilityManager GetVisibilityManager() => Root.AllComponents.OfType<IVisibilityManager>().FirstOrDefault();
		public IDataProvider GetDataProvider() => Root.AllComponents.OfType<IDataProvider>().FirstOrDefault();

		internal void OnAnyComponentAdded(ComponentListItemArgs args)
		{
			args.Component.UpdateActive();
			// A component moved with its object from one rooted parent to another stays active: it is updated again.
			if (args.Component.Active)
				ComponentActivated(args.Component);
			AnyComponentAdded?.Invoke(args);
		}

		internal void OnAnyComponentRemoved(ComponentListItemArgs args)
		{
			if (args.Component != null)
				ComponentDeactivated(args.Component);
			AnyComponentRemoved?.Invoke(args);
		}

		internal void OnBeforeAnyComponentRemoved(ComponentListItemArgs args) => BeforeAnyComponentRemoved?.Invoke(args);
		internal void OnAnyObjectAdded(GameObjectListItemArgs args) => AnyObjectAdded?.Invoke(args);
		internal void OnAnyObjectRemoved(GameObjectListItemArgs args) => AnyObjectRemoved?.Invoke(args);
		#endregion

		#region Objects
		public object GetValue(string section, string key)
		{
			switch (key)
			{
				case "UseCapi": return false;
				case "LoadFromFile": return true;
				case "GeneratedFilesPath": return "";
				case "LoadFromPackageDatabase": return false;
			}
			return null;
		}

		public TemplateContext CreateTemplateContext()
		{
			var context = new TemplateContext();
			context["World"] = this;
			return context;
		}

		public GameObject CreateObject(TObject parentTemplate = null, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
		{
			return GameObject.Create(this, parentTemplate, default(IntPtr), Root, name, position, rotation, options);
		}

		// An object made from a file is unrooted (no parent, inactive) until its caller parents it, as the game's callers do.
		public GameObject CreateObjectFromFile(string path, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
		{
			try
			{
				return GameObject.CreateFromFile(this, path, null, name, position, rotation, options);
			}
			catch (Exception e) when (!(e is OutOfMemoryException))
			{
				Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Error, $"Could not create object from \"{path}\": {e.Message}", "Engine");
				return null;
			}
		}

		public Task<GameObject> CreateObjectFromFileAsync(string path, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None,
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.FromResult(CreateObjectFromFile(path, name, position, rotation, options));
		}

		public GameObject CreateObjectFromStream(Stream stream, string sourceName, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
		{
			return GameObject.CreateFromStream(this, stream, sourceName, Root, name, position, rotation, options);
		}

		public GameObjectPool TryGetGameObjectPool(TObject template)
		{
			if (template == null)
				return null;
			pools.TryGetValue(template, out var pool);
			return pool;
		}

		public GameObjectPool GetGameObjectPool(TObject template)
		{
			var pool = TryGetGameObjectPool(template);
			if (pool == null && template != null)
				pools[template] = pool = new GameObjectPool(this, template);
			return pool;
		}
		#endregion

		#region Levels
		// The game's code looks the level root up by this name (StagedLevel).
		private const string kLevelRootName = "Level Components";

		public void LoadLevel(LevelArguments arguments)
		{
			LoadLevelFromFile(arguments?.Path);
		}

		public Task LoadLevelFromFile(string path)
		{
			var previousMode = playMode == PlayMode.Loading ? PlayMode.Playing : playMode;
			PlayMode = PlayMode.Loading;
			LoadingScene?.Invoke(this, new LoadingEventArgs(path));
			var level = string.IsNullOrEmpty(path) ? null : GameObject.CreateFromFile(this, path, Root, kLevelRootName, options: CreateOptions.SuspendCreate);
			// A scene that can't be read leaves the current one as it was; the main scene is made by the main scene stand-in.
			if (level == null && !string.IsNullOrEmpty(path) && path != MainSceneLevelPath)
				Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Error, $"Scene \"{path}\" could not be loaded.", "Engine");
			else
			{
				var oldCancellation = levelCancellation;
				levelCancellation = new CancellationTokenSource();
				oldCancellation.Cancel();
				LevelComponents?.Destroy();
				CurrentLevelPath = path;
				LevelComponents = level ?? Root.AddGameObject(null, kLevelRootName);
				try
				{
					level?.FinishCreate();
				}
				catch (Exception e) when (!(e is OutOfMemoryException))
				{
					Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Error, $"Scene \"{path}\" failed while starting: {e.Message}", "Engine");
					level.Destroy();
					LevelComponents = Root.AddGameObject(null, kLevelRootName);
				}
			}
			PlayMode = previousMode;
			LoadedScene?.Invoke(this, new LoadingEventArgs(path));
			return Task.CompletedTask;
		}
		#endregion

		#region Main scene
		private const string MainSceneLevelPath = "Levels/MainMenu.level";

		private static Type GameType(string name) => ComponentAssemblies.ComponentTypes.FirstOrDefault(t => t.FullName == "Game." + name);

		// The main scene's store manager is there before the online services start, which hand it the stored offline store;
		// so is its anti time-hack guard, which starts on the remote config the login brings, and its local storage, encrypted
		// (the game reads and writes the same keys through LocalStorageComponent and EncryptableLocalStorageComponent).
		// Once the application runs: the save storage, the level table read (the level lines, and the quests that track them,
		// read it as they start), the game settings (its random generators) and the piggy bank, which takes the remote config
		// the login applies.
		private void StartMainScene()
		{
			if (GameType("Components.EncryptableLocalStorageComponent") is Type localStorage)
				GetGlobalComponent(localStorage);
			if (GameType("Components.AntiTimeHack") is Type antiTimeHack)
				GetGlobalComponent(antiTimeHack);
			if (GameType("Store.StoreManager") is Type storeManager)
				GetGlobalComponent(storeManager);
			if (GameType("Firebase.FirebaseGameComponent") is Type firebase)
				Context.Post(_ => GetGlobalComponent(firebase), null);
			Context.Post(_ =>
			{
				if (GameType("Components.PlayerSaveStorage") is Type storage)
					GetGlobalComponent(storage);
				if (GameType("DataTables.LevelDataTable") is Type levelTable)
					levelTable.GetMethod("Reload").Invoke(GetGlobalComponent(levelTable), null);
				foreach (var name in new[] { "Components.GameSettings", "Components.PiggyBank.PiggyBankManager" })
					if (GameType(name) is Type type)
						GetGlobalComponent(type);
			}, null);
			LoadedScene += (s, e) => Context.Post(_ => CreateMainSceneObjects(e.Path), null);
		}

		// The main-menu scene (absent) holds the map with its parent and bounding box, the campaign camera, the camera brain,
		// the narrative mode (disabled until a story starts), the photo wall's collection with its blank scene-set objects (disabled
		// until the photo wall shows), the photo recreation and the ten-level challenge's parts; MainMenuLogic refers to them.
		private void CreateMainSceneObjects(string path)
		{
			if (!string.IsNullOrEmpty(path) && path != MainSceneLevelPath || path != CurrentLevelPath || LevelComponents.ComponentsCount > 0 || LevelComponents.ChildrenCount > 0)
				return;
			var types = new[] { "Components.CampaignMap.Map", "Components.CampaignMap.CampaignCamera", "Components.CampaignMap.CameraBrain", "Narrative.NarrativeMode",
				"Scripts.MainMenuLogic", "Narrative.RecreateNarrativePhoto", "PhotoWall.PhotoWallCollection", "Components.Collection+Settings" }.ToDictionary(n => n.Substring(n.LastIndexOf('.') + 1), GameType);
			if (types.Values.Contains(null))
				return;
			// A profile replaced or reset (its save storage no longer loaded) starts again with the main scene, as the scene's
			// own objects would: the save storage (loaded after its post-start), then every saved component (read on start).
			if (GameType("Components.PlayerSaveStorage") is Type storageType && GetGlobalComponent(storageType) is Component storage && !(bool)storageType.GetProperty("IsLoaded").GetValue(storage))
				foreach (var component in WorldComponents.Components.Where(c => c == storage || c.GetType().GetInterface("IPermanentComponent") != null).OrderBy(c => c != storage).ToList())
				{
					component.InvokeStop();
					component.InvokeStart();
					component.InvokePostStart();
				}

			var mapParent = LevelComponents.AddGameObject(null, "MapParent");
			mapParent.AddGameObject(null, "BoundingBox").AddComponent<BoxCollider2D>();

			var camera = LevelComponents.AddGameObject(null, "CampaignCamera", options: CreateOptions.SuspendCreate);
			camera.AddComponent<CameraComponent>();
			var campaignCamera = camera.AddComponent(types["CampaignCamera"]);
			var cameraBrain = camera.AddComponent(types["CameraBrain"]);
			camera.FinishCreate();
			MainCamera = camera.GetComponent<CameraComponent>();

			var mapObject = LevelComponents.AddGameObject(null, "Map", options: CreateOptions.SuspendCreate);
			var map = mapObject.AddComponent(types["Map"]);
			SetProperty(map, "MapParent", mapParent);

			var narrative = LevelComponents.AddGameObject(null, "NarrativeMode", options: CreateOptions.SuspendCreate);
			var narrativeMode = narrative.AddComponent(types["NarrativeMode"]);
			narrativeMode.Enabled = false;
			SetProperty(narrativeMode, "CampaignCamera", campaignCamera);

			var mainMenuLogic = GetGlobalComponent(types["MainMenuLogic"]);
			SetProperty(mainMenuLogic, "Map", map);
			SetProperty(mainMenuLogic, "CampaignCamera", campaignCamera);
			SetProperty(mainMenuLogic, "CameraBrain", cameraBrain);

			var photoWall = LevelComponents.AddGameObject(null, "PhotoWall", options: CreateOptions.SuspendCreate);
			var photoWallCollection = photoWall.AddComponent(types["PhotoWallCollection"]);
			var collectionSettings = photoWall.AddComponent(types["Collection+Settings"]);
			var collectionParent = photoWall.AddGameObject(null, "CollectionParent");
			collectionParent.AddComponent<CinematicComponent>();
			SetProperty(collectionSettings, "Root", collectionParent);
			SetProperty(collectionSettings, "ChildNode", collectionParent.AddGameObject(null, "ChildNode"));
			SetProperty(photoWallCollection, "CollectionSettings", collectionSettings);
			foreach (var name in new[] { "CollectionParent", "RevealParticle", "RewardAnimation", "Background" })
				SetProperty(photoWallCollection, name, photoWall.GetChildByName(name, false) ?? photoWall.AddGameObject(null, name));
			photoWall.GetChildByName("Background", false).AddGameObject(null, "Materials").AddComponent<MaterialComponent>().Material = new Material();
			photoWall.Enabled = false;
			mapObject.FinishCreate();
			narrative.FinishCreate();
			photoWall.FinishCreate();
			Root.GetChildByName("RecreateMissingPhotos")?.Destroy();
			Root.AddGameObject(null, "RecreateMissingPhotos").AddComponent(types["RecreateNarrativePhoto"]);
			// The ten-level challenge's parts: lives refilled and its line reset when the challenge is joined.
			foreach (var part in new[] { "LevelChallengeLifeRefill", "LevelChallengeProgressReset" })
				GetGlobalComponent(GameType("SocialEvents.ConcreteEvents.TenLevelChallengeEvent." + part));
		}

		private static void SetProperty(Component component, string name, object value) => component.GetType().GetProperty(name).SetValue(component, value);
		#endregion

		#region Frames
		public void Update(double dt)
		{
			if (Disposed)
				return;
			totalSeconds += dt;
			DeltaTime = Time.FromSeconds((float)dt);
			TotalTime = Time.FromSeconds((float)totalSeconds);
			TotalFrames++;

			Context.ExecuteItems();

			var waiters = nextFrameWaiters.ToArray();
			nextFrameWaiters.Clear();
			foreach (var waiter in waiters)
				waiter.TrySetResult(true);

			var paused = playMode == PlayMode.PlayingPaused;
			var loading = playMode == PlayMode.Loading;
			var editor = MainLoop.IsEditor && playMode == PlayMode.NotPlaying;
			var snapshot = activeComponents.ToArray();
			foreach (var component in snapshot)
				if (ShouldUpdate(component, paused, loading))
					RunSafely(editor ? component.OnEditorUpdate : component.OnUpdate);
			foreach (var component in snapshot)
				if (ShouldUpdate(component, paused, loading) && !editor)
					RunSafely(component.OnPostUpdate);
			if (!paused && !loading)
				foreach (var physics in snapshot.OfType<BasePhysics>())
					if (physics.Active)
						RunSafely(() => physics.UpdatePhysics((float)dt));
			// The main view's render (drawing is a no-op): components get its before- and after-render calls.
			if (!Headless && !editor)
			{
				var view = new RenderInfo { Width = PlatformInfo.ScreenPixelWidth, Height = PlatformInfo.ScreenPixelHeight, Camera = MainCamera };
				foreach (var component in snapshot)
					if (component.Active && component.Started)
						RunSafely(() => component.OnBeforeRender(view));
				foreach (var component in snapshot)
					if (component.Active && component.Started)
						RunSafely(() => component.OnPostRender(view));
			}
		}

		private static bool ShouldUpdate(Component component, bool paused, bool loading)
		{
			if (!component.Active || !component.Started)
				return false;
			if (paused && !component.UpdateOnPause)
				return false;
			if (loading && !component.UpdateOnLoad)
				return false;
			return true;
		}

		private static void RunSafely(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e) when (Ixtarex.Util.ExceptionUtil.CanHandleException(e))
			{
			}
		}

		public void SynchronizeTransformations() { }

		public Task WaitNextFrame()
		{
			var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			nextFrameWaiters.Add(source);
			return source.Task;
		}

		public async Task WaitUntil(Func<bool> condition)
		{
			while (!condition())
				await WaitNextFrame();
		}

		public Task<T> RunTask<T>(Func<T> function) => Task.FromResult(function());

		public Task RunTask(Action action)
		{
			action();
			return Task.CompletedTask;
		}

		public Task<GameObject> RegisterObjectCreationTask(Task<GameObject> task) => task;

		public void Pause() => PlayMode = PlayMode.PlayingPaused;

		public void Unpause()
		{
			if (playMode == PlayMode.PlayingPaused)
				PlayMode = PlayMode.Playing;
			var resume = resumeDelegate;
			resumeDelegate = null;
			resume?.Invoke();
		}

		public void PauseNow(ResumeDelegate resume) => resumeDelegate = resume;
		#endregion

		#region Rendering
		public void Render(RenderFilter filter) { }
		public void Render(RenderTarget target, CameraComponent camera, RenderFilter filter, GameObject root = null) { }
		public Task RenderAsync(RenderFilter filter) => Task.CompletedTask;
		public Task RenderAsync(RenderTarget target, CameraComponent camera, RenderFilter filter, GameObject root = null) => Task.CompletedTask;
		public void FlushRender() { }
		public ShadowMap GetShadowMap() => null;
		public void BeginScene() { }
		public void EndScene() { }
		public IntPtr GetAnimSystemHandle() => IntPtr.Zero;
		#endregion

		IRoutedEventNode IRoutedEventNode.Parent => null;

		IRoutedEventNodeHandlers IRoutedEventNode.GetRoutedEventNodeHandlers(bool create)
		{
			if (routedHandlers == null && create)
				routedHandlers = new RoutedEventNodeHandlers();
			return routedHandlers;
		}

		public void Dispose()
		{
			if (Disposed)
				return;
			levelCancellation.Cancel();
			// The UI goes first: its removal handlers still reach the world's components.
			foreach (var ui in Root.AllComponents.OfType<UIRootComponent>().ToArray())
				ui.GameObject.RemoveComponent(ui);
			Root.Destroy();
			Disposed = true;
			Context.Dispose();
			RenderContext.Dispose();
			Marshal.FreeHGlobal(self);
			self = IntPtr.Zero;
		}
	}

	public interface IVisibilityManager
	{
		VisibilityMode Mode { get; set; }
	}
}
