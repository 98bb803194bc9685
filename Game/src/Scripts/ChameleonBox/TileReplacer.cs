/*
 * Builds a new tile from a template file picked by ball color and asks the global Level to put it
 * in place of TileToReplace. The color comes from the tag of the cluster's first tile when
 * ClusterDeterminant judges the cluster color-specific. Otherwise it comes from the id of an item
 * returned by SpawningPointHelper. TileToReplace and TemplateFilenameByBallColorContainer must be
 * set before Replace is called. Cluster may be null, and then the spawn-item path is taken.
 */
using Game.DataTables;
using Game.Scripts.ColorMixerLevelMechanic;
using Game.Scripts.Spawning;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts.ChameleonBox
{
	[Component("Scripts/LevelMechanics/ChameleonBox/TileReplacer")]
	public class TileReplacer : Component
	{
		public Tile TileToReplace { get; set; }
		public Cluster Cluster { get; set; }
		public ValueByBallColorContainer TemplateFilenameByBallColorContainer { get; set; }
		/// <summary>
		/// A new determinant is built on each read, so it always judges the current Cluster.
		/// </summary>
		private bool IsInColorSpecificCluster => new ClusterDeterminant(Cluster).IsInColorSpecificCluster;
		
		public void Replace()
		{
			if (IsInColorSpecificCluster)
			{
				ReplaceWithTagNameBallColor(Cluster.FirstTile.Tag);
			}
			else
			{
				ReplaceWithRandomColoredTile();
			}
		}

		private void ReplaceWithRandomColoredTile()
		{
			// The id of the spawnable item serves as the tag name that is turned into a color.
			var itemData = SpawningPointHelper.GetSpawnableItemData();
			var tagName = itemData.Id;
			var ballColor = BallColorUtils.GetBallColorByTagName(tagName);
			ReplaceWithBallColor(ballColor);
		}

		private void ReplaceWithTagNameBallColor(string tagName)
		{
			var ballColor = BallColorUtils.GetMatchingBallColorForTagName(tagName);
			ReplaceWithBallColor(ballColor);
		}

		private void ReplaceWithBallColor(BallColorUtils.BallColor ballColor)
		{
			var newTile = CreateNewTile(ballColor);
			World.GetGlobalComponent<Level>().ReplaceTile(newTile, TileToReplace, true, true);
		}

		private Tile CreateNewTile(BallColorUtils.BallColor ballColor)
		{
			var newTileTemplateFilename = GetNewTileTemplateFilename(ballColor);
			var newTileGameObject = World.CreateObjectFromFile(newTileTemplateFilename);
			var newTile = newTileGameObject.GetComponent<Tile>();
			return newTile;
		}

		/// <summary>
		/// The container's value is turned into a string with ToString, so a null value throws
		/// here.
		/// </summary>
		private string GetNewTileTemplateFilename(BallColorUtils.BallColor ballColor) => TemplateFilenameByBallColorContainer.GetValueByBallColor(ballColor).ToString();
	}
}
