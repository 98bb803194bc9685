/*
 * When the tile on this object is collected, replaces it with a new tile through TileReplacer.
 * Before that, the handler for the start of a cluster's collection gives TileReplacer the first
 * cluster that contains the tile, which then decides the new tile's color. Both handlers are
 * attached in OnStart and detached in OnStop, so Tile, TileReplacer and the global EventManager
 * must be available by then.
 */
using System;
using System.Linq;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Scripts.ChameleonBox
{
	[Component("Scripts/LevelMechanics/ChameleonBox/ChameleonBox")]
	public class ChameleonBox : Component
	{
		private Events.EventManager EventManager => World.GetGlobalComponent<Events.EventManager>();

		public Tile Tile { get; set; }
		public TileReplacer TileReplacer { get; set; }
		
		public override void OnStart() => StartListenCollection();

		public override void OnStop() => StopListenCollection();

		private void StartListenCollection()
		{
			EventManager.BeforeClusterCollectionStarted += OnBeforeClusterCollectionStarted;
			Tile.OnBeingCollected += TryReplaceTile;
		}

		private void StopListenCollection()
		{
			EventManager.BeforeClusterCollectionStarted -= OnBeforeClusterCollectionStarted;
			Tile.OnBeingCollected -= TryReplaceTile;
		}

		private void OnBeforeClusterCollectionStarted(Cluster cluster, bool hasFollowUp)
		{
			var isInCluster = cluster.TilesInCluster.Contains(Tile);
			if (!isInCluster)
				return;
			
			// Detaching after the first matching cluster keeps later clusters from overwriting the
			// recorded one.
			EventManager.BeforeClusterCollectionStarted -= OnBeforeClusterCollectionStarted;
			TileReplacer.Cluster = cluster;
		}

		private void TryReplaceTile(Tile tile)
		{
			// Any exception raised during replacement is caught here and does not reach the code
			// that raised OnBeingCollected.
			try
			{
				ReplaceTile(tile);
			}
			catch (Exception exception)
			{
				var exceptionText = $"Could not replace ChameleonBox{Environment.NewLine}{exception}";
			}
		}

		private void ReplaceTile(Tile tile)
		{
			TileReplacer.TileToReplace = tile;
			TileReplacer.Replace();
		}
	}
}
