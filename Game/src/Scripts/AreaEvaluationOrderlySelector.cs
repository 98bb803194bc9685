/*
 * Returns the same areas the base selector picks, reordered from left to right by each area's
 * world X position.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Scripts
{
	public class AreaEvaluationOrderlySelector : AreaEvaluationSelector
	{
		public override IEnumerable<AreaEvaluation> SelectAreas()
		{
			IEnumerable<AreaEvaluation> results = base.SelectAreas();
			// OrderBy is stable, so areas with equal X keep the base selector's ranking.
			IOrderedEnumerable<AreaEvaluation> orderedResults = results.OrderBy(GetWorldPositionX);
			return orderedResults;
		}

		private float GetWorldPositionX(AreaEvaluation areaEvaluation)
		{
			return areaEvaluation.Area.WorldPosition.X;
		}
	}
}
