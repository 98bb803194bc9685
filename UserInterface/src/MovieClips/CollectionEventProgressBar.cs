/*
 * A progress bar that adds a render clip, an event tier icon and a progress text to the base bar.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class CollectionEventProgressBar : UIProgressBar
	{
		public MovieClip render;
		public IconEventTier tier;
		public Textfield textProgress;
	}
}
