/*
 * Declares a lottery wheel button that exposes its bg and iconNotification clips.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class ButtonLotteryWheel : UIButton
	{
		public MovieClip bg;

		public MovieClip iconNotification;

		public ButtonLotteryWheel()
		{
		}
	}
}
