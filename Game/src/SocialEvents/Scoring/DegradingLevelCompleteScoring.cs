/*
 * Level-complete scoring where a lost level takes one point off instead of adding nothing.
 */
namespace Game.SocialEvents.Scoring
{
	public class DegradingLevelCompleteScoring : LevelCompleteScoring
	{
		protected override void OnLevelLost()
		{
			SubtractScore(1);
		}
	}
}
