/*
 * An empty MovieClip subclass that adds no behaviour of its own.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
	public class TapTutorialHand: MovieClip
	{
		public TapTutorialHand()
		{
		}
	}
}
