/*
 * Shows a leaderboard score label and plays an update animation. The animation swaps the text at
 * the frame labelled "change_number" and stops when the timeline wraps to frame 0.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using System;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class IconLeaderboardScore : Control
	{
		public TextLeaderboardScore textScore;

		string newScore;

		public IconLeaderboardScore()
		{
			Stop();
		}

		public void SetScore(string newScore)
		{
			textScore.Label = newScore;
		}

		public void ShowUpdateScoreAnimation(string newScore)
		{
			this.newScore = newScore;
			GotoAndPlay(1);
			// Removing the handler before adding it keeps it attached only once, even if the
			// animation restarts.
			EnterFrame -= IconLeaderboard_EnterFrame;
			EnterFrame += IconLeaderboard_EnterFrame;
		}

		void IconLeaderboard_EnterFrame(object sender, EventArgs e)
		{
			if (CurrentFrame == 0)
			{
				Stop();
				EnterFrame -= IconLeaderboard_EnterFrame;
			}
			else if (CurrentFrameLabel != null)
			{
				if (CurrentFrameLabel == "change_number")
				{
					SetScore(newScore);
				}
			}
		}
	}
}
