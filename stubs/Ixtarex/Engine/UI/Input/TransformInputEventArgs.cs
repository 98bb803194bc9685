// Stand-in for the Ixtarex engine's gesture transform event arguments.
using System;

namespace Ixtarex.Engine.UI.Input
{
	public class TransformInputEventArgs : EventArgs
	{
		public TransformInputEventArgs(Vector2 localPos) { LocalPos = localPos; }

		public Vector2 LocalPos { get; }
	}
}
