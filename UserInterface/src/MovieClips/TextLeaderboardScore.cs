/*
 * A leaderboard score text field that adds nothing to the UITextField it extends.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using UserInterface.Screens;

namespace UserInterface.MovieClips
{
	public class TextLeaderboardScore : UserInterface.Components.UITextField
	{
		public TextLeaderboardScore()
		{
		}
	}
}
