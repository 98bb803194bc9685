// Stand-in for the Ixtarex engine's UI focus event arguments (native engine library absent).
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class FocusEventArgs : EventArgs
	{
		public FocusEventArgs(bool shiftPressed, bool requestFullscreenIfPossible)
		{
			ShiftPressed = shiftPressed;
			RequestFullscreenIfPossible = requestFullscreenIfPossible;
		}

		public bool ShiftPressed { get; }
		public bool RequestFullscreenIfPossible { get; }
	}
}
