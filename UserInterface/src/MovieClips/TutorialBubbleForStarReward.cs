/*
 * A NarrativeBubble subclass whose constructor is empty and that adds no members of its own.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
	public class TutorialBubbleForStarReward : NarrativeBubble
    {
		public TutorialBubbleForStarReward()
        {
		}
	}
}
