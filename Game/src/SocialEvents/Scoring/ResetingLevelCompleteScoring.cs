/*
 * Level-complete scoring where a lost level sets the score to zero; win, win, loss, win ends at 1.
 */
namespace Game.SocialEvents.Scoring
{
	public class ResetingLevelCompleteScoring : LevelCompleteScoring
	{
		protected override void OnLevelLost()
		{
			SetScore(0);
		}
	}
}
