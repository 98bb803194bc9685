/*
 * Scores reward tiles spawned during a level whose tag is in a comma-separated tuning list. It
 * holds them as unaccounted until the level finishes and adds them to the score only on success.
 */
namespace Game.SocialEvents.Scoring
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ixtarex.Engine;
	using Game.Components;
	using Game.Scripts;
	using Game.Scripts.Events;

	public class GeneratePowerupScoring : EventScoring
	{
		private string powerUpTypeToGenerate;

		[EventTuning("_powerup_type_to_generate", SEMTemplateAttribute.EventTemplateType.PlainText, null, null)]
		public string PowerUpTypeToGenerate
		{
			get => powerUpTypeToGenerate;
			// Splits and trims the tuning text, so "a, b" becomes a and b; Split is called
			// directly on the value, so it must not be null.
			private set
			{
				powerUpTypeToGenerate = value;
				PowerUpTypesToGenerate = value.Split(',')
					.Select(tag => tag.Trim())
					.ToList();
			}
		}

		public IEnumerable<string> PowerUpTypesToGenerate { get; private set; }

		public int UnaccountedScore { get; private set; } = 0;

		/// <summary>
		/// Cached by AddGameListeners and used by RemoveGameListeners, so removal relies on an
		/// earlier add.
		/// </summary>
		private EventManager eventManager;

		protected override void AddGameListeners()
		{
			World world = GameApplication.Instance.World;
			if (world != null)
			{
				eventManager = world.GetGlobalComponent<EventManager>();
				eventManager.OnRewardSpawned += RewardSpawned;
				eventManager.OnLevelFinished += LevelFinished;
			}
		}

		protected override void RemoveGameListeners()
		{
			eventManager.OnRewardSpawned -= RewardSpawned;
			eventManager.OnLevelFinished -= LevelFinished;
		}

		private void RewardSpawned(Game.Scripts.Tile rewardTile)
		{
			if (PowerUpTypesToGenerate.Contains(rewardTile.Tag))
			{
				UnaccountedScore = UnaccountedScore + 1;
			}
		}

		private void LevelFinished(object sender, LevelFinishedEventArgs args)
		{
			// Three matching spawns then a loss add 0, and the counter resets either way.
			AddScore(args.Success ? UnaccountedScore : 0);
			UnaccountedScore = 0;
		}
	}
}
