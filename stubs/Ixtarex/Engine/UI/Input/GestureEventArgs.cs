// Stand-in for the Ixtarex engine's gesture (swipe) event arguments.
using System;

namespace Ixtarex.Engine.UI.Input
{
	public class GestureEventArgs : EventArgs
	{
		public enum SwipeDirection { None, Up, Down, Left, Right }

		public GestureEventArgs(SwipeDirection direction) { Direction = direction; }

		public SwipeDirection Direction { get; }
	}
}
