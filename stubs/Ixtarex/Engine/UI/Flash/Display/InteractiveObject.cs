// Stand-in for the Ixtarex engine's InteractiveObject (touch/focus events of the display list; native engine library absent).
using System;
using Ixtarex.Engine.UI.Flash.Filters;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class InteractiveObject : DisplayObject
	{
		public bool MouseEnabled { get; set; } = true;
		public DisplayObject Mask { get; set; }
		public Filter[] Filters { get; set; }
		public Filter[] filters { get { return Filters; } set { Filters = value; } }

		public event TouchEventHandler TouchBegin;
		public event TouchEventHandler TouchMove;
		public event TouchEventHandler TouchEnd;
		public event TouchEventHandler TouchTap;
		public event TouchEventHandler TouchOver;
		public event TouchEventHandler TouchOut;
		public event TouchEventHandler TouchHold;
		public event TouchEventHandler CaptureTouchBegin;
		public event TouchEventHandler CaptureTouchEnd;
		public event TouchEventHandler CaptureTouchTap;
		public event EventHandler<FocusEventArgs> FocusIn;
		public event EventHandler<FocusEventArgs> FocusOut;

		public virtual bool CanHandleTouchEvents()
		{
			for (DisplayObject o = this; o != null && !(o is Stage); o = o.Parent)
			{
				if (o is InteractiveObject io && io.HasTouchListeners) return true;
			}
			return false;
		}

		internal bool HasTouchListeners
		{
			get { return TouchBegin != null || TouchMove != null || TouchEnd != null || TouchTap != null || TouchHold != null || CaptureTouchBegin != null || CaptureTouchEnd != null || CaptureTouchTap != null; }
		}

		private TouchEventHandler Handler(TouchEventArgs.TouchType type, bool capture)
		{
			switch (type)
			{
				case TouchEventArgs.TouchType.BEGIN: return capture ? CaptureTouchBegin : TouchBegin;
				case TouchEventArgs.TouchType.MOVE: return capture ? null : TouchMove;
				case TouchEventArgs.TouchType.END: return capture ? CaptureTouchEnd : TouchEnd;
				case TouchEventArgs.TouchType.TAP: return capture ? CaptureTouchTap : TouchTap;
				case TouchEventArgs.TouchType.OVER: return capture ? null : TouchOver;
				case TouchEventArgs.TouchType.OUT: return capture ? null : TouchOut;
				case TouchEventArgs.TouchType.HOLD: return capture ? null : TouchHold;
			}
			return null;
		}

		/// <summary>Capture phase from the stage down to the target's parent, then the target, then bubbling up.</summary>
		protected void Dispatch(TouchEventArgs args)
		{
			args.Target = this;
			var chain = new System.Collections.Generic.List<InteractiveObject>();
			for (InteractiveObject o = this; o != null; o = o.Parent) chain.Add(o);
			for (int i = chain.Count - 1; i > 0 && !args.PropagationStopped; i--)
			{
				args.CurrentTarget = chain[i];
				chain[i].Handler(args.Type, true)?.Invoke(chain[i], args);
			}
			for (int i = 0; i < chain.Count && !args.PropagationStopped; i++)
			{
				if (i > 0 && !args.Bubbles) break;
				args.CurrentTarget = chain[i];
				chain[i].Handler(args.Type, false)?.Invoke(chain[i], args);
			}
		}

		public void DispatchBeginTouch(TouchEventArgs args) { Dispatch(args); }
		public void DispatchTouchMove(TouchEventArgs args) { Dispatch(args); }
		public void DispatchTouchEnd(TouchEventArgs args) { Dispatch(args); }
		public void DispatchTouchTap(TouchEventArgs args) { Dispatch(args); }
		public void DispatchTouchOver(TouchEventArgs args) { Dispatch(args); }
		public void DispatchTouchOut(TouchEventArgs args) { Dispatch(args); }
		public void DispatchTouchHold(TouchEventArgs args) { Dispatch(args); }
		public void DispatchFocusIn(FocusEventArgs args) { FocusIn?.Invoke(this, args); }
		public void DispatchFocusOut(FocusEventArgs args) { FocusOut?.Invoke(this, args); }
	}
}
