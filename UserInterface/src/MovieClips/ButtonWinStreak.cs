/*
 * Shows a win streak event button whose visuals come from its IconWinStreak child. Refreshes are
 * delegated to the icon. ShowScoreAnimation re-sets the current score with the flag true and
 * returns false at once, without any animation.
 */
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Scoring;

namespace UserInterface.MovieClips
{
	public class ButtonWinStreak : SocialEventButton<
		Game.SocialEvents.ConcreteEvents.WinStreakEvent
	>
	{
		public IconWinStreak icon;

		static ButtonWinStreak()
		{
			//#NSAspects
		}

		public ButtonWinStreak()
		{
			icon.UpdateStatus();
		}

		protected override void UpdateStatus()
		{
			if (Event != null)
			{
				icon.UpdateStatus();
			}
		}

		public override Task<bool> ShowScoreAnimation()
		{
			EventScoring eventScoring = Event?.GetScoring();

			if (Event != null)
			{
				eventScoring.SetScore(eventScoring.Score, true);
			}

			return Task.FromResult(false);
		}
	}
}
