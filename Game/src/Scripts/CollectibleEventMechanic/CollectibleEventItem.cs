/*
 * Listens for its tile being collected and drops the subscription at the first collection, so the
 * handler runs at most once.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Game.Utils.LevelEditorHelper;

namespace Game.Scripts.CollectibleEventMechanic
{
	public class CollectibleEventItem : Component, IFastAccess
	{
		
		private Tile tile;

		public override void OnStart()
		{
			tile = GetComponent<Tile>();
			tile.OnBeingCollected += OnBeingCollected;
		}

		public override void OnStop()
		{
			// Null when OnStart never ran, so there is nothing to unsubscribe.
			if (tile != null)
			{
				tile.OnBeingCollected -= OnBeingCollected;
			}
		}

		private void OnBeingCollected(Tile obj)
		{
			tile.OnBeingCollected -= OnBeingCollected;
		}
	}
}
