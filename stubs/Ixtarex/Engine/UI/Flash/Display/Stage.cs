// Stand-in for the Ixtarex engine's Stage, root of the display list (native engine library absent).
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class Stage : DisplayObjectContainer
	{
		private float width, height;

		public Stage(UIRootComponent rootComponent)
		{
			RootComponent = rootComponent;
			Name = "stage";
		}

		public UIRootComponent RootComponent { get; }
		public World World { get { return RootComponent?.World; } }

		public event EventHandler StageResized;

		public Rectangle GlobalViewport { get { return new Rectangle(0, 0, width, height); } }
		public Vector2 GlobalViewportSize { get { return new Vector2(width, height); } }
		public Vector2 LocalViewportSize { get { var r = LocalViewport; return new Vector2(r.Width, r.Height); } }

		public void Resize(int width, int height) { Resize((float)width, (float)height); }

		public void Resize(float width, float height)
		{
			if (this.width == width && this.height == height) return;
			this.width = width;
			this.height = height;
			foreach (var o in EnumerateAllChildren<DisplayObject>()) o.ApplyAnchors();
			StageResized?.Invoke(this, EventArgs.Empty);
		}

		public void DoAdvance(ref TimeSpan dt)
		{
			AdvanceTree(ref dt);
			Ticker.Instance.Advance(dt);
		}

		public void Display(DisplayParams displayParams)
		{
			displayParams.matrix = Matrix * displayParams.matrix;
			DoDisplay(IntPtr.Zero, displayParams);
		}
	}
}
