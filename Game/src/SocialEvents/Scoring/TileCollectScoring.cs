/*
 * Counts collected tiles whose tag equals a tuned tag during a level, sending a COLLECT_TILE
 * network message per tile. It settles the count into the score when PlayerSave reports a level
 * result. CopyProgressFrom carries pending tokens over, so a replacing instance keeps a level in
 * progress.
 */
namespace Game.SocialEvents.Scoring
{
	using Game.Scripts;
	using Ixtarex.Engine;
	using Game.Scripts.Events;
	using Game.Components;
	using Game.Online;

	public class TileCollectScoring : EventScoring
	{
		[EventTuning("_tag_to_collect", SEMTemplateAttribute.EventTemplateType.PlainText, null, null)]
		public string TagToCollect { get; private set; }

		public int UnaccountedTokens { get; private set; } = 0;

		protected override void AddGameListeners()
		{
			World world = GameApplication.Instance.World;
			if (world != null)
			{
				EventManager eventManager = world.GetGlobalComponent<EventManager>();
				eventManager.OnTileCollected += OnTileCollected;

				PlayerSave playerSave = world.GetGlobalComponent<PlayerSave>();
				playerSave.ConsecutiveChanged += OnConsecutiveChanged;
			}
		}

		protected override void RemoveGameListeners()
		{
			World world = GameApplication.Instance.World;
			if (world != null)
			{
				PlayerSave playerSave = world.GetGlobalComponent<PlayerSave>();
				playerSave.ConsecutiveChanged -= OnConsecutiveChanged;

				EventManager eventManager = world.GetGlobalComponent<EventManager>();
				eventManager.OnTileCollected -= OnTileCollected;
			}
		}

		protected override void CopyProgressFrom(EventScoring other)
		{
			if(other is TileCollectScoring eventScoring)
			{
				UnaccountedTokens = eventScoring.UnaccountedTokens;
			}
		}

		private void OnConsecutiveChanged(bool success)
		{
			// Pending tokens are added only on success and discarded otherwise, then all player
			// saves are serialized so the new score and the cleared counter are stored together.
			AddScore(success ? UnaccountedTokens : 0);
			UnaccountedTokens = 0;

			GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
		}

		private void OnTileCollected(Tile tile, bool replaced)
		{
			// Plain string equality, so the tag match is exact and case-sensitive.
			if (tile.Tag == TagToCollect)
			{
				UnaccountedTokens++;
				TypedNetworkMessage<string>.Send(ENetworkMessageType.COLLECT_TILE, TagToCollect, 0u);
			}
		}
	}
}
