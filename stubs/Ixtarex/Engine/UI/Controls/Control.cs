// Stand-in for the Ixtarex engine's UI Control base (native engine library absent).
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Controls
{
	public enum AnchorReference
	{
		PARENT, STAGE, Viewport, LocalViewport, LayoutBound, WindowSafeAreaRectangle, StageViewportSize, Bottom
	}

	public delegate void ValueChangeDelegate(object sender, ValueChangeEventArgs e);

	public class ValueChangeEventArgs : EventArgs
	{
		public ValueChangeEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }

		public object OldValue { get; }
		public object NewValue { get; }
	}

	public class Control : MovieClip
	{
		private bool layoutSuspended;

		public AnchorReference AnchorReference { get; set; } = AnchorReference.PARENT;
		public Rectangle AnchorBounds { get; set; } = Rectangle.Invalid;

		public event EventHandler LayoutBegin;
		public event ValueChangeDelegate ValueChange;

		public virtual void Show() { Visible = true; }
		public virtual void Hide() { Visible = false; }

		public void TriggerChange<T>(T oldValue, T newValue)
		{
			if (!Equals(oldValue, newValue)) ValueChange?.Invoke(this, new ValueChangeEventArgs(oldValue, newValue));
		}

		public void SuspendLayout() { layoutSuspended = true; }

		public void ResumeLayout()
		{
			layoutSuspended = false;
			UpdateLayout();
		}

		public virtual void UpdateLayout()
		{
			if (layoutSuspended) return;
			LayoutBegin?.Invoke(this, EventArgs.Empty);
			ApplyAnchors();
		}

		/// <summary>A fade of this control, not started (callers add it to a sequence).</summary>
		public Tween FadeTo(float duration, float alpha, float? delay = null)
		{
			return new Tween(this, duration, new TweenProperties(new { Alpha = alpha }, delay ?? 0f));
		}

		protected internal override Rectangle GetAnchorArea()
		{
			switch (AnchorReference)
			{
				case AnchorReference.PARENT: return Parent != null ? Parent.LocalBounds : Rectangle.Invalid;
				case AnchorReference.LayoutBound: if (AnchorBounds.IsValid) return AnchorBounds; break;
			}
			return base.GetAnchorArea();
		}

		protected static int gff(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int GetUITextFieldFastToken(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int GetControlFastToken(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int GetFastToken(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int fql(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int fou(FastTokenKey fastTokenKey, int level) { return -1; }
		protected static int gea(FastTokenKey fastTokenKey, int level) { return -1; }
	}
}
