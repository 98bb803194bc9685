/*
 * Scores triggered power-ups whose tags appear in a comma-separated tuning list. It counts them as
 * unaccounted while a level runs and adds them to the score when PlayerSave reports a win. A
 * triggered tag counts once if it is listed itself; otherwise the combo in TileConnectionDataTable
 * that produces it is found, and each listed ingredient counts. A COLLECT_TILE message is sent for
 * each counted tag.
 */
namespace Game.SocialEvents.Scoring
{
	using System.Collections.Generic;
	using System.Linq;
	using Game.DataTables;
	using Game.Online;
	using Game.Scripts;
	using Game.Scripts.Events;
	using Ixtarex.Engine;
	using Game.Components;
	using Ixtarex.Util;

	public class TriggerPowerUpScoring : EventScoring
	{
		private string powerUpTypeToTrigger;

		[EventTuning("_tag_to_collect", SEMTemplateAttribute.EventTemplateType.PlainText, null, null)]
		public string PowerUpTypeToTrigger
		{
			get => powerUpTypeToTrigger;
			private set
			{
				// A null value is ignored, keeping the previous list; if none was ever set, the
				// list stays null and nothing is counted.
				if (value != null)
				{
					powerUpTypeToTrigger = value;
					PowerUpTypesToTrigger = value
						.Split(',')
						.Select(tag => tag.Trim())
						.ToList();
				}
			}
		}

		public IEnumerable<string> PowerUpTypesToTrigger { get; private set; }

		public int UnaccountedScores { get; private set; } = 0;

		private World World => GameApplication.Instance.World;

		private EventManager EventManager => World.GetGlobalComponent<EventManager>();

		private PlayerSave PlayerSave => World.GetGlobalComponent<PlayerSave>();

		/// <summary>
		/// Carries pending scores over so a replacing instance keeps the current level's count.
		/// </summary>
		protected override void CopyProgressFrom(EventScoring eventScoring)
		{
			if (eventScoring is TriggerPowerUpScoring triggerPowerUpScoring)
			{
				UnaccountedScores = triggerPowerUpScoring.UnaccountedScores;
			}
		}

		protected override void AddGameListeners()
		{
			PlayerSave.ConsecutiveChanged += OnConsecutiveChanged;
			EventManager.OnPowerUpTriggered += OnPowerUpTriggered;
		}

		protected override void RemoveGameListeners()
		{
			PlayerSave.ConsecutiveChanged -= OnConsecutiveChanged;
			EventManager.OnPowerUpTriggered -= OnPowerUpTriggered;
		}

		private void OnConsecutiveChanged(bool success)
		{
			AddScore(success ? UnaccountedScores : 0);
			UnaccountedScores = 0;
		}

		private void OnPowerUpTriggered(Tile tile)
		{
			// Triggers after the level has ended are not counted.
			bool levelEnded = World.GetGlobalComponent<GameLogic>().IsLevelEnded;
			if (!levelEnded)
			{
				AccountPowerupTriggeredTags(tile.Tag);
			}
		}

		private void AccountPowerupTriggeredTags(string powerupTag)
		{
			IEnumerable<string> triggerTags = GetPowerupTriggeredTags(powerupTag);
			if (triggerTags.Any())
			{
				// With tracked tags bomb and rocket, a combo result whose Ids are bomb, rocket and
				// a third tag adds 2 and sends two messages; duplicate Ids would each count.
				UnaccountedScores += triggerTags.Count();
				triggerTags.ForEach(tag => SendCollectTileMessage(tag));
			}
		}

		private void SendCollectTileMessage(string tag) => TypedNetworkMessage<string>.Send(ENetworkMessageType.COLLECT_TILE, tag, 0u);

		private IEnumerable<string> GetPowerupTriggeredTags(string powerupTag)
		{
			if (PowerUpTypesToTrigger == null)
			{
				return Enumerable.Empty<string>();
			}

			if (PowerUpTypesToTrigger.Contains(powerupTag))
			{
				return new[] { powerupTag };
			}
			else
			{
				PowerupCombo powerupCombo = GetPowerupTriggeredPowerupCombo(powerupTag);
				IEnumerable<string> tags = GetPowerupTriggeredTags(powerupCombo);
				return tags ?? Enumerable.Empty<string>();
			}
		}

		private PowerupCombo GetPowerupTriggeredPowerupCombo(string powerupTag)
		{
			TileConnectionDataTable tileConnectionDataTable = World.GetGlobalComponent<TileConnectionDataTable>();
			// List.Find returns null when no combo produces this tag, and the null-conditional
			// chain below turns that into an empty result.
			PowerupCombo powerupCombo = tileConnectionDataTable.PowerupCombos.Find(combo => combo.Result == powerupTag);
			return powerupCombo;
		}

		private IEnumerable<string> GetPowerupTriggeredTags(PowerupCombo powerupCombo)
		{
			// Only reached after the caller's null check on PowerUpTypesToTrigger.
			return powerupCombo?.Ids?.Where(id => PowerUpTypesToTrigger.Contains(id));
		}
	}
}
