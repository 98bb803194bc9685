/*
 * Holds the settings AreaEvaluationSelector reads, plus a helper that formats one area evaluation
 * as text. The constructor sets defaults of three areas, no discarding and a zero discard
 * distance. It also snapshots the Level's skill blocker box colliders, so the application world
 * and its Level must exist at construction.
 */
using Ixtarex.Engine;
using Game.Scripts.TapLogic;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts
{
	public class AreaEvaluationSelectorData
	{
		public List<GameObject> Areas { get; set; }
		public int NumberOfAreas { get; set; }
		public bool DiscardAreasAround { get; set; }
		public float DiscardAreaDistance { get; set; }
		/// <summary>
		/// Supplies the tiles an evaluation may count; SelectAreas calls it once per selection.
		/// </summary>
		public Func<IEnumerable<Tile>> CollectAvailableTilesFunction { get; set; }
		/// <summary>
		/// Called only for clusters with at least one tile.
		/// </summary>
		public Func<Cluster, float> ScoringFunction { get; set; }
		public List<BoxCollider2D> SkillBlockerAreas { get; private set; }

		public AreaEvaluationSelectorData()
		{
			Areas = new List<GameObject>();
			NumberOfAreas = 3;
			DiscardAreasAround = false;
			DiscardAreaDistance = 0;
			InitSkillBlockerAreas();
		}

		private void InitSkillBlockerAreas()
		{
			var level = GameApplication.Instance.World.GetGlobalComponent<Level>();
			var skillBlockerAreas = level.SkillBlockerAreas.GetComponents<BoxCollider2D>();
			// Copied into a new list, so colliders added to the level later are not included.
			SkillBlockerAreas = new List<BoxCollider2D>(skillBlockerAreas);
		}
	}

	public class AreaEvaluationSelectorDebugger
	{
		public GameObject Area { get; set; }
		public IEnumerable<Tile> AvailableTiles { get; set; }
		public Cluster AffectedTiles { get; set; }
		public float Score { get; set; }

		/// <summary>
		/// Builds a header naming the area, followed by the available tiles, one per line.
		/// </summary>
		public string DebugStartedEvaluateArea()
		{
			return new[]
			{
				$"===== [ Evaluating character skill area {Area} ] =====",
				"Available tiles:",
				ListTileNames(AvailableTiles).JoinLines()
			}.JoinLines();
		}

		public string DebugFinishedEvaluateArea()
		{
			return new[]
			{
				$"Final score = {Score}",
				"Affected tiles:",
				ListTileNames(AffectedTiles.TilesInCluster).JoinLines()
			}.JoinLines();
		}

		private static IEnumerable<string> ListTileNames(IEnumerable<Tile> tiles) => tiles.Select(tile => tile.ToString());
	}
}
