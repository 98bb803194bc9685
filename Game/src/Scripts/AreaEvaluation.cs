/*
 * Holds the result of scoring one area: the area object, the tile cluster it would affect, and its
 * score.
 */
using Ixtarex.Engine;
using Game.Scripts.TapLogic;

namespace Game.Scripts
{
	public class AreaEvaluation
	{
		public GameObject Area { get; set; }
		public Cluster AffectedTiles { get; set; }
		public float Score { get; set; }

		public AreaEvaluation(GameObject area, Cluster affectedTiles, float score)
		{
			Area = area;
			AffectedTiles = affectedTiles;
			Score = score;
		}
	}
}
