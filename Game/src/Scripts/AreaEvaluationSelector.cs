/*
 * Ranks candidate areas by the available tiles their trigger colliders overlap and returns the
 * best few. SelectAreas gathers the available tiles once and marks those inside skill blocker
 * boxes. It then turns each active area into a cluster and score, sorts the results, can thin
 * them, and takes NumberOfAreas. Data, with its tile and scoring functions, must be set before the
 * call.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Scripts.TapLogic;
using Game.Utils;
using System.Collections.Generic;
using System.Linq;
using Game.Utils.Collider;

namespace Game.Scripts
{
	public class AreaEvaluationSelector : Component
	{
		public AreaEvaluationSelectorData Data { get; set; }

		public virtual IEnumerable<AreaEvaluation> SelectAreas()
		{
			List<Tile> availableTiles = Data.CollectAvailableTilesFunction().ToList();
			HashSet<Tile> blockedTiles = Data.SkillBlockerAreas
				.SelectMany(area => TilesInBlockArea(area, availableTiles)).ToHashSet();
			// Areas whose first tile lies inside a blocker box sort last; ties are then broken by
			// higher score, then by more affected tiles.
			List<AreaEvaluation> results = Data.Areas
				.Where(area => area.Active)
				.Select(area => EvaluateArea(area, availableTiles))
				.OrderBy(result => blockedTiles.Contains(result.AffectedTiles.FirstTile))
				.ThenByDescending(result => result.Score)
				.ThenByDescending(result => result.AffectedTiles.Count)
				.ToList();
			if (Data.DiscardAreasAround)
			{
				List<AreaEvaluation> discardAreasAround = DiscardAreasAroundMaxScoreArea(results);
				// The thinned list is used only if enough areas survive; with NumberOfAreas 3 and
				// two survivors, the unthinned list is kept.
				if (discardAreasAround.Count() >= Data.NumberOfAreas)
				{
					results = discardAreasAround.ToList();
				}
			}
			return results.Take(Data.NumberOfAreas);
		}
		
		private IEnumerable<Tile> TilesInBlockArea(BoxCollider2D area, List<Tile> availableTiles) =>
			availableTiles.Where(tile => area.Contains(tile.GameObject.WorldPosition.ToVector2()));

		private AreaEvaluation EvaluateArea(GameObject area, IEnumerable<Tile> availableTiles)
		{
			Cluster affectedTiles = CollectAffectedTiles(area, availableTiles);
			// An area with no affected tiles scores 0, and ScoringFunction is not called.
			float score = affectedTiles.Any() ? Data.ScoringFunction(affectedTiles) : 0;
			LogEvaluateArea(area, availableTiles, affectedTiles, score);
			return new AreaEvaluation(area, affectedTiles, score);
		}
		
		private void LogEvaluateArea(GameObject area, IEnumerable<Tile> availableTiles, Cluster affectedTiles, float score)
		{
			var debugger = new AreaEvaluationSelectorDebugger
			{
				Area = area,
				AvailableTiles = availableTiles,
				AffectedTiles = affectedTiles,
				Score = score
			};
		}

		/// <summary>
		/// Keeps the top-ranked area and drops every other area closer to it than
		/// DiscardAreaDistance; distances among the remaining areas are not checked.
		/// </summary>
		private List<AreaEvaluation> DiscardAreasAroundMaxScoreArea(List<AreaEvaluation> areas)
		{
			if (areas.Count == 0)
				return areas;
			List<AreaEvaluation> discardAreas = new List<AreaEvaluation>();
			Vector3 maxScoreAreaPosition = areas.First().Area.WorldPosition;
			for (int i = 1; i < areas.Count(); i++)
			{
				Vector3 position = areas[i].Area.WorldPosition;
				if (Vector3.Distance(maxScoreAreaPosition, position) < Data.DiscardAreaDistance)
				{
					discardAreas.Add(areas[i]);
				}
			}
			return areas.Except(discardAreas).ToList();
		}
		
		private Cluster CollectAffectedTiles(GameObject area, IEnumerable<Tile> fromTiles)
		{
			// Single throws unless the area has exactly one trigger Collider2D.
			Collider2D collider = area.Components.OfType<Collider2D>().Where(areaCollider => areaCollider.IsTrigger).Single();
			IEnumerable<Tile> tiles = PhysicsUtils.CollidedTiles(collider);
			IEnumerable<Tile> affectedTiles = fromTiles.Intersect(tiles);

			// The tile nearest the area's position becomes the cluster's first tile (null when
			// none overlap), and each other tile is put in a new layer of its own.
			Tile firstTile = affectedTiles
				.OrderBy(tile => (tile.GameObject.WorldPosition - area.WorldPosition).LengthSq)
				.FirstOrDefault();

			var result = new Cluster(Time.Zero, ClusterProviderType.Area, firstTile);
			result.AddEachToNewLayer(affectedTiles.Where(t => t != firstTile));
			return result;
		}
	}
}
