// Stand-in for the Ixtarex engine's Component (native engine library absent).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Ixtarex.Aspects;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class StatusChangedArgs : EventArgs
	{
		public bool EnableChanged { get; }
		public bool ActiveChanged { get; }
		public bool IsEnabled { get; }
		public bool IsActive { get; }

		public StatusChangedArgs(bool enableChanged, bool activeChanged, bool isEnabled, bool isActive)
		{
			EnableChanged = enableChanged;
			ActiveChanged = activeChanged;
			IsEnabled = isEnabled;
			IsActive = isActive;
		}
	}

	public class Component : IFastAccess, INotifyPropertyChanged, IEngineFriendComponent, ITemplatable, IGameNode
	{
		[Flags]
		public enum FlagsType : byte
		{
			None = 0,
			Unordered = 1,
			CanSave = 2,
		}

		private readonly GameObject gameObject;
		private string name;
		private bool enabled = true;
		private bool active, created, started, postStarted, destroyed;
		private FlagsType flags = FlagsType.CanSave;
		private CancellationTokenSource cancellation;
		private TObject template;
		private HashSet<TName> overrides;
		internal int cachedIndex = -1;

		public Component()
		{
			gameObject = ComponentAssemblies.CurrentOwner;
		}

		[TemplateIgnore(true), Browsable(false)]
		public GameObject GameObject => gameObject;

		[TemplateIgnore(true), Browsable(false)]
		public World World => gameObject?.World;

		[TemplateIgnore(true), Browsable(false)]
		public string Name
		{
			get => name ?? GetType().Name;
			set => name = value;
		}

		[TemplateIgnore(true), Browsable(false)]
		public string Path => (gameObject != null ? gameObject.Path + "/" : "") + Name;

		[TemplateIgnore(true), Browsable(false)]
		public IEnumerable<GameObject> Parents => gameObject != null ? gameObject.ParentsAndSelf : Enumerable.Empty<GameObject>();

		GameObject IGameNode.ParentNode => gameObject;

		[TemplateIgnore(true), Browsable(false)]
		public bool Enabled
		{
			get => enabled;
			set
			{
				if (enabled == value)
					return;
				enabled = value;
				var wasActive = active;
				UpdateActiveState();
				OnStatusChanged?.Invoke(this, new StatusChangedArgs(true, wasActive != active, enabled, active));
			}
		}

		[TemplateIgnore(true), Browsable(false)] public bool Active => active;
		[TemplateIgnore(true), Browsable(false)] public bool Created => created;
		[TemplateIgnore(true), Browsable(false)] public bool Started => started;
		[TemplateIgnore(true), Browsable(false)] public bool PostStarted => postStarted;
		[TemplateIgnore(true), Browsable(false)] public bool Destroyed => destroyed;

		[TemplateIgnore(true), Browsable(false)]
		public bool CanSave
		{
			get => (flags & FlagsType.CanSave) != 0;
			set => SetFlag(FlagsType.CanSave, value);
		}

		[TemplateIgnore(true), Browsable(false)] public bool UpdateOnPause { get; set; }
		[TemplateIgnore(true), Browsable(false)] public bool UpdateOnLoad { get; set; }

		[TemplateIgnore(true), Browsable(false)]
		public CancellationToken CancellationToken
		{
			get
			{
				if (destroyed)
					return new CancellationToken(true);
				if (cancellation == null)
					cancellation = new CancellationTokenSource();
				return cancellation.Token;
			}
		}

		public event Action<Component> Destroying;
		public event EventHandler<StatusChangedArgs> OnStatusChanged;
		public delegate void PropertyChangedDelegate(Component sender, string propertyName);

		public event PropertyChangedDelegate PropertyChanged;

		private PropertyChangedEventHandler notifyPropertyChanged;

		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			add => notifyPropertyChanged += value;
			remove => notifyPropertyChanged -= value;
		}

		public void SetFlag(FlagsType flag, bool value)
		{
			if (value) flags |= flag; else flags &= ~flag;
		}

		public bool GetFlag(FlagsType flag) => (flags & flag) != 0;

		public bool IsEditorOnly() => gameObject != null && gameObject.IsEditorOnly();

		public void SetName(string newName) => Name = newName;

		private Ixtarex.Logs.ComponentLog log;

		[TemplateIgnore(true), Browsable(false)]
		public Ixtarex.Logs.ComponentLog Log => log ??= new Ixtarex.Logs.ComponentLog(GetType().Name);

		protected void LogWarning(string message) => Log.Warning(message);

		public string GetRelativePath(Component relativeTo)
		{
			var objectPath = gameObject?.GetRelativePath(relativeTo?.GameObject);
			return objectPath == null ? null : objectPath + "/" + Name;
		}

		public T GetComponent<T>() where T : class => gameObject?.GetComponent<T>();

		public IEnumerable<T> GetComponents<T>() where T : class => gameObject != null ? gameObject.GetComponents<T>() : Enumerable.Empty<T>();

		protected bool NotifySet<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, propertyName);
			notifyPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region Lifecycle
		protected virtual void OnCreate() { }
		public virtual void OnStart() { }
		public virtual void OnPostStart() { }
		public virtual void OnUpdate() { }
		public virtual void OnPostUpdate() { }
		public virtual void OnEditorUpdate() { }
		public virtual void OnActivate() { }
		public virtual void OnDeactivate() { }
		public virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		public virtual void OnBeforeRender(RenderInfo renderInfo) { }
		public virtual void OnRender(RenderInfo renderInfo) { }
		public virtual void OnPostRender(RenderInfo renderInfo) { }

		internal virtual void OnEngineStart() { }
		internal virtual void OnEngineStop() { }

		internal void InvokeCreate()
		{
			if (created || destroyed)
				return;
			created = true;
			OnCreate();
			UpdateActive();
		}

		internal void InvokeStart()
		{
			if (!created || started || destroyed)
				return;
			started = true;
			OnEngineStart();
			OnStart();
		}

		internal void InvokePostStart()
		{
			if (!started || postStarted || destroyed)
				return;
			postStarted = true;
			OnPostStart();
		}

		internal void InvokeStop()
		{
			if (!started)
				return;
			started = false;
			postStarted = false;
			CancelToken();
			try
			{
				OnStop();
			}
			finally
			{
				OnEngineStop();
			}
		}

		internal void InvokeDestroy()
		{
			if (!created || destroyed)
				return;
			InvokeStop();
			destroyed = true;
			UpdateActive();
			CancelToken();
			Destroying?.Invoke(this);
			OnDestroy();
		}

		private void CancelToken()
		{
			var source = cancellation;
			cancellation = null;
			if (source != null)
			{
				source.Cancel();
				source.Dispose();
			}
		}

		internal void UpdateActive()
		{
			var wasActive = active;
			UpdateActiveState();
			if (wasActive != active)
				OnStatusChanged?.Invoke(this, new StatusChangedArgs(false, true, enabled, active));
		}

		private void UpdateActiveState()
		{
			var newActive = created && !destroyed && enabled && gameObject != null && gameObject.Active;
			if (newActive == active)
				return;
			active = newActive;
			if (newActive)
			{
				World?.ComponentActivated(this);
				OnActivate();
			}
			else
			{
				World?.ComponentDeactivated(this);
				OnDeactivate();
			}
		}

		internal virtual void OnLockedChanged() { }

		void IEngineFriendComponent.Attach()
		{
			if (gameObject != null)
				((IEngineFriendObject)gameObject).AttachComponent(this);
		}

		void IEngineFriendComponent.Detach()
		{
			if (gameObject != null)
				((IEngineFriendObject)gameObject).DetachComponent(this);
		}
		#endregion

		#region Templates
		[TemplateIgnore(true), Browsable(false)]
		public TObject Template => template;

		TObject ITemplatable.Template
		{
			get => template;
			set => template = value;
		}

		TObject ITemplatable.DefaultTemplate => null;

		string ITemplatable.TemplateLayer { get; set; }

		ITemplateConverter ITemplatable.TemplateConverter { get; set; }

		public void SetTemplateOverride(TName name, bool value)
		{
			if (value)
				(overrides ??= new HashSet<TName>()).Add(name);
			else
				overrides?.Remove(name);
		}

		public bool GetTemplateOverride(TName name) => overrides != null && overrides.Contains(name);

		public IEnumerable<TName> GetTemplateOverrides() => overrides ?? Enumerable.Empty<TName>();

		IEnumerable<string> ITemplatable.GetTemplateChildren() => Enumerable.Empty<string>();

		ITemplatable ITemplatable.GetTemplateChild(string childName) => null;

		void ITemplatable.SetTemplateChild(string childName, ITemplatable child) { }

		ITemplatable ITemplatable.GetTemplateParent() => gameObject;
		#endregion

		#region FastAccess
		private static readonly Dictionary<FastTokenKey, int> fastTokens = new Dictionary<FastTokenKey, int>();
		private static readonly List<FastTokenKey> fastKeys = new List<FastTokenKey>();

		protected static int LookupFastToken(FastTokenKey key, int level)
		{
			lock (fastTokens)
			{
				if (!fastTokens.TryGetValue(key, out var token))
				{
					token = fastKeys.Count + 1;
					fastKeys.Add(key);
					fastTokens[key] = token;
				}
				return token | (level << 24);
			}
		}

		protected static int __ne3d4c169e652bd281002979e(FastTokenKey key, int level) => LookupFastToken(key, level);
		protected static int aei(FastTokenKey key, int level) => LookupFastToken(key, level);
		protected static int GetFastToken(FastTokenKey key, int level) => LookupFastToken(key, level);
		protected static int dty(FastTokenKey key, int level) => LookupFastToken(key, level);
		protected static int SetFastAccess(FastTokenKey key, int level) => LookupFastToken(key, level);
		protected static int __NFastAccessToken(FastTokenKey key, int level) => LookupFastToken(key, level);
		protected static int etw(FastTokenKey key, int level) => LookupFastToken(key, level);

		public virtual void SetFastValue(int token, int level, object value) { }
		public virtual object GetFastValue(int token, int level) => null;

		protected void __n93c51a8a61f0a7dde6eca4fe(int token, int level, object value) { }
		protected object __n7e112281d370f3d69a0cd4d1(int token, int level) => null;
		protected void SetAncestorFastValue(int token, int level, object value) { }
		protected object GetAncestorFastValue(int token, int level) => null;
		#endregion
	}
}
