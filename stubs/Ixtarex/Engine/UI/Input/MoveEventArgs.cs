// Stand-in for the Ixtarex engine's UI move event arguments and delegates.
using System;

namespace Ixtarex.Engine.UI.Input
{
	public delegate void MoveDelegate(object sender, MoveEventArgs e);
	public delegate void MoveCoordsDelegate(object sender, float offsetX, float offsetY);

	public class MoveEventArgs : EventArgs
	{
		public MoveEventArgs(Vector2 touchPosition) { TouchPosition = touchPosition; }

		public Vector2 TouchPosition { get; set; }
		public Vector2 ContentPosition { get; set; }
		public Vector2 Offset { get; set; }
	}
}
