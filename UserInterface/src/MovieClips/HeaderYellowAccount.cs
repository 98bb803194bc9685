/*
 * Declares a HeaderYellow variant that adds a public iconProfile field and whose parameterless
 * constructor only defers to the base constructor.
 */
using Game;
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Tracking;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Game.DataTables;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[HasFastAccess]
	public class HeaderYellowAccount : HeaderYellow
	{
		public IconProfile iconProfile;

		public HeaderYellowAccount() : base()
		{
		}
	}
}
