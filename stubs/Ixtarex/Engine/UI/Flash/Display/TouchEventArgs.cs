// Stand-in for the Ixtarex engine's UI touch event arguments (native engine library absent).
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public delegate void TouchEventHandler(object sender, TouchEventArgs e);

	public class TouchEventArgs : EventArgs
	{
		public enum TouchType { BEGIN, MOVE, END, TAP, OVER, OUT, HOLD, TOUCH_TAP = TAP, Tap = TAP, TouchTap = TAP }

		public TouchEventArgs(TouchType type, bool bubbles, bool cancelable, int touchId = 0, bool primary = false, Vector2 localPos = default, Vector2 stagePos = default)
		{
			Type = type;
			Bubbles = bubbles;
			Cancelable = cancelable;
			TouchId = touchId;
			IsPrimary = primary;
			LocalPos = localPos;
			StagePos = stagePos;
		}

		public TouchType Type { get; }
		public bool Bubbles { get; }
		public bool Cancelable { get; }
		public int TouchId { get; }
		public bool IsPrimary { get; }
		public Vector2 LocalPos { get; set; }
		public Vector2 StagePos { get; set; }
		public Vector2 GlobalPos { get { return StagePos; } }
		public InteractiveObject Target { get; internal set; }
		public InteractiveObject CurrentTarget { get; internal set; }
		public bool PropagationStopped { get; private set; }

		public void StopPropagation() { PropagationStopped = true; }
		public void StopImmediatePropaggation() { PropagationStopped = true; }
		public void StopImmediatePropagation() { PropagationStopped = true; }
	}
}
