// Stand-in for the Ixtarex engine's UI focus event arguments (native engine library absent).
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class FocusEventArgs : EventArgs
	{
		public FocusEventArgs(bool bubbles, bool cancelable)
		{
			Bubbles = bubbles;
			Cancelable = cancelable;
		}

		public bool Bubbles { get; }
		public bool Cancelable { get; }
	}
}
