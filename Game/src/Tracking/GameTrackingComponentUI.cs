/*
 * Thin public entry points that pass UI actions, received Hermes messages and single-mission
 * starts unchanged to the matching Track methods.
 */
using Game.Components;
using Game.DataTables;
using Game.Narrative;
using Game.Scripts;
using Ixtarex.Engine;
using Ixtarex.CaptainPlanet;
using Game.Tracking.DataClasses;
using Game.Scripts.Events;

namespace Game.Tracking
{
	public partial class GameTrackingComponent
	{
		public void UiEvent(UiAction uiAction)
		{
			TrackUiEvent(uiAction);
		}

		/// <summary>
		/// Every reward count defaults to zero, the source to empty and the item name to null, so
		/// callers pass only what a message grants.
		/// </summary>
		public void HermesMessageReceivedEvent(string gift_source = "", int hard_currency_earned = 0, int item_amount01 = 0, ItemName? item_name01 = null,
			int soft_currency1_earned = 0, int soft_currency2_earned = 0, int soft_currency3_earned = 0, int xp_earned = 0)
		{
			TrackHermesMessageReceived(gift_source, hard_currency_earned, item_amount01, item_name01, soft_currency1_earned, soft_currency2_earned, soft_currency3_earned, xp_earned);
		}

		public void SingleMissionStartedEvent(ItemName character, int levelId, int levelVersion, int progressIndex)
		{
			TrackSingleMissionStarted(character, levelId, levelVersion, progressIndex);
		}
	}
}
