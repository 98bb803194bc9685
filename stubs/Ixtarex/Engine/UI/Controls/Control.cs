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

	public class ValueChangedEventArgs<T> : EventArgs
	{
		public ValueChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }

		public T OldValue { get; }
		public T NewValue { get; }
	}

	public class Control : MovieClip
	{
		private bool layoutSuspended;

		public AnchorReference AnchorReference { get; set; } = AnchorReference.PARENT;
		public Rectangle AnchorBounds { get; set; } = Rectangle.Invalid;

		public event EventHandler LayoutBegin;
		public event EventHandler Change;

		public virtual void Show() { Visible = true; }
		public virtual void Hide() { Visible = false; }

		public void TriggerChange<T>(T oldValue, T newValue)
		{
			if (!Equals(oldValue, newValue)) Change?.Invoke(this, new ValueChangedEventArgs<T>(oldValue, newValue));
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
		}

		public Tween FadeTo(float alpha, float duration = 300f, TweenCancellationToken token = null)
		{
			return Tween.To(this, duration, new { Alpha = alpha }, token);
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
