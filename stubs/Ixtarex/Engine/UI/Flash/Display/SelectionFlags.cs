// Stand-in for the Ixtarex engine's UI raycast selection flags (native engine library absent).
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
	[Flags]
	public enum SelectionFlags
	{
		None = 0,
		Visible = 1,
		MouseEnabled = 2
	}
}
