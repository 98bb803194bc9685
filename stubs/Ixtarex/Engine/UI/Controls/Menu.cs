// Stand-in for the Ixtarex engine's Menu (a screen or popup managed by a MenuStack).
using System;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Controls
{
	public class Menu : Control
	{
		private bool initialized;

		public Menu()
		{
			AddedToStage += OnAddedToStage;
			AddedToStage += LayOutOnStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		public bool IsKeepingBelowVisible { get; set; }
		public bool SingleInstance { get; set; } = true;
		public bool SingleInstanceOnTop { get; set; }
		public HorizontalAnchor HAnchor { get; set; }
		public VerticalAnchor VAnchor { get; set; }
		public float VSpacing { get; set; }
		public float HSpacing { get; set; }
		public MenuStack MenuStack { get; internal set; }

		internal void EnsureInit()
		{
			if (initialized) return;
			initialized = true;
			ChildrenInit();
			Init();
		}

		// A menu is set up once it is on the stage (its children read the stage's viewport), before its AddedToStage handlers.
		internal override void OnAddedToStageInternal() => EnsureInit();

		protected virtual void ChildrenInit() { }
		protected virtual void Init() { }
		protected virtual void AddFocusedListeners() { }
		protected virtual void RemoveFocusedListeners() { }

		public virtual void OnAddedToStack(ViewsStackActionArgs<Menu> actionArgs) { }
		public virtual void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs) { }
		public virtual void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs) { AddFocusedListeners(); }
		public virtual void OnFocusOut(ViewsStackActionArgs<Menu> actionArgs) { RemoveFocusedListeners(); }

		protected virtual void OnAddedToStage(object sender, EventArgs e)
		{
			Stage.StageResized += OnResize;
			UpdateLayout();
		}

		// The screen's own resize follows its set-up on the stage.
		private void LayOutOnStage(object sender, EventArgs e)
		{
			if (Stage != null) OnResize(this, EventArgs.Empty);
		}

		protected virtual void OnRemovedFromStage(object sender, EventArgs e)
		{
			if (Stage != null) Stage.StageResized -= OnResize;
		}

		protected virtual void OnResize(object sender, EventArgs e) { UpdateLayout(); }

		protected static int geh(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int GetTokenIndex(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static new int GetFastToken(FastTokenKey fastTokenKey, int level) { return -1; }
	}
}
