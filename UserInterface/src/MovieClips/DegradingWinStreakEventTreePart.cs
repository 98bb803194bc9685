/*
 * Exposes the named children of a tree-part clip: top, middle and bottom reward icons, a render
 * clip, a start position, and three position markers that match the icons.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
	public class DegradingWinStreakEventTreePart : MovieClip,
                                                    IFastAccess
	{
        public IconCurrencies iconRewardTop;
        public IconCurrencies iconRewardMiddle;
        public IconCurrencies iconRewardBottom;
        public MovieClip      render;
        public MovieClip      positionStart;
        public MovieClip      positionTop;
        public MovieClip      positionMiddle;
        public MovieClip      positionBottom;
	}
}
