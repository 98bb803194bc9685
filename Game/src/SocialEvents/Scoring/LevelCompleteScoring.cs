/*
 * Scores one point for each level won, driven by PlayerSave's ConsecutiveChanged event, with
 * virtual hooks that subclasses override to change what a loss does.
 */
namespace Game.SocialEvents.Scoring
{
	using Ixtarex.Engine;
	using Game.Components;

	public class LevelCompleteScoring : EventScoring
	{
		/// <summary>
		/// Registered as a general listener, and both add and remove fetch PlayerSave from the
		/// World again rather than caching it.
		/// </summary>
		protected override void AddGeneralListeners()
		{
			World world = GameApplication.Instance.World;

			if (world != null)
			{
				var playerSave = world.GetGlobalComponent<PlayerSave>();
				playerSave.ConsecutiveChanged += OnConsecutiveChanged;
			}
		}

		protected override void RemoveGeneralListeners()
		{
			World world = GameApplication.Instance.World;

			if (world != null)
			{
				var playerSave = world.GetGlobalComponent<PlayerSave>();
				playerSave.ConsecutiveChanged -= OnConsecutiveChanged;
			}

		}

		/// <summary>
		/// Nothing to copy, because all progress lives in the score itself.
		/// </summary>
		protected override void CopyProgressFrom(EventScoring other)
		{
		}

		protected virtual void OnLevelWon()
		{
			AddScore(1);
		}

		protected virtual void OnLevelLost()
		{
			AddScore(0);
		}

		private void OnConsecutiveChanged(bool success)
		{
			if (success)
			{
				OnLevelWon();
			}
			else
			{
				OnLevelLost();
			}
		}
	}
}
