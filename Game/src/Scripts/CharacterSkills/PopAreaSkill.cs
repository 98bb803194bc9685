/*
 * Scores candidate clusters for a pop skill that works over an area. The base skill's area uses
 * the CalculatePlacementScore override to rank clusters of explodable tiles that are not excluded
 * from character skills. A cluster's score is its number of objective tiles plus the sum of
 * per-tag scores from the skill data. When the skill data asks for it, the score is doubled if the
 * cluster's first tile lies between a goal area and a tile that a collection condition still
 * needs.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Conditions;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts.CharacterSkills
{
    [Component("Scripts/Character Skills/Pop Area")]
    public class PopAreaSkill : PopSkill
    {
        public override IEnumerable<Tile> GetAffectedTiles() => AreaOfEffect.AffectedTiles;

        protected override IEnumerable<Tile> CollectAvailableTiles() =>
            Level.AvailableTiles.Where(tile => tile.Explodable && !tile.ExcludedInCharacterSkill);

        /// <summary>
        /// Example: three tiles, two of tag A and one of tag B. A is required by a condition,
        /// scores 2 in the table, and the objective multiplier is 1.5. B is not in the table, and
        /// the default score is 1. The total is 3 + 3 + 1 = 7, and 2 objective tiles give 9. The
        /// goal-area check then makes it 18.
        /// </summary>
        protected override float CalculatePlacementScore(Cluster tiles)
        {
            int objectiveItemCount = ObjectiveItemCount(tiles.TilesInCluster);
            float totalTileScore = TotalTileScore(tiles.TilesInCluster);

            float placementScore = PlacementScore(objectiveItemCount, totalTileScore);
            // Only the cluster's first tile is tested against goal areas, so the doubling depends
            // on where the cluster starts.
            if (skillData.GoalAreaObjectiveMultiplier)
            {
                float goalAreaMultiplier = IsBetweenGoalAndObjective(tiles.FirstTile)
                    ? 2f
                    : 1f;
                placementScore *= goalAreaMultiplier;
            }

            return placementScore;
        }

        private int ObjectiveItemCount(IEnumerable<Tile> tiles)
        {
            // A tile counts when any active tile-collection condition names its tag, whether or
            // not that condition still needs more tiles.
            var objectiveItems = tiles.Where(tile => IsObjectiveRequiredTile(tile.Tag));
            int objectiveItemCount = objectiveItems.Count();
            return objectiveItemCount;
        }

        private float TotalTileScore(IEnumerable<Tile> tiles)
        {
            // The cluster must not hold the same tile twice, because ToDictionary throws on a
            // repeated key.
            var tileScores = tiles.ToDictionary(tile => tile, tile => ScoreOfTag(tile.Tag));
            float totalTileScore = tileScores.Values.Sum();
            return totalTileScore;
        }

        private float PlacementScore(int objectiveItemCount, float totalTileScore)
        {
            float placementScore = objectiveItemCount + totalTileScore;
            return placementScore;
        }

        /// <summary>
        /// Returns true as soon as one goal area and one of its objective tiles put the tile
        /// between them. It returns false when there are no active goal areas or no matching tiles.
        /// </summary>
        private bool IsBetweenGoalAndObjective(Tile tile)
        {
            var conditions = ActiveConditions.OfType<TileCollectionCondition>().ToList();
            var goalAreaComponents = World.EnumerateActiveComponents<GoalArea>().ToList();
            foreach (var goalArea in goalAreaComponents)
            {
                // Objective tiles are available tiles with the goal area's target tag that at
                // least one condition still needs more of.
                var availableGoalAreaObjectiveTiles = Level.AvailableTiles
                    .Where(t => goalArea.TargetTag == t.Tag)
                    .Where(t => conditions.Any(c => c.RemainingNumberOfTilesNeeded(t.Tag, false) > 0))
                    .ToList();

                foreach (var goalAreaObjectiveTile in availableGoalAreaObjectiveTiles)
                {
                    bool isBetweenGoalAndObjective =
                        TargetSeeker.IsBetweenGoalAndObjective(goalArea, goalAreaObjectiveTile, tile);
                    if (isBetweenGoalAndObjective) return true;
                }
            }

            return false;
        }

        private bool IsObjectiveRequiredTile(string tag) =>
            ActiveConditions
                .OfType<TileCollectionCondition>().Any(tc => tc.TileTypeToCollect == tag);

        private float ScoreOfTag(string tag)
        {
            // Tags in the score table get the objective multiplier when a condition asks for them.
            // Tags missing from the table get the flat default, and no multiplier is applied.
            if (skillData.TileTypeScoreValues.TryGetValue(tag, out float tileValue))
                return IsObjectiveRequiredTile(tag)
                    ? skillData.ObjectiveTileScoreMultiplier * tileValue
                    : tileValue;

            return skillData.DefaultTileScore;
        }

        private static string DebugTileScores(IDictionary<Tile, float> tileScores, float totalTileScore) =>
            new[]
            {
                $"Total tile score = {totalTileScore}",
                "Tile scores:",
                tileScores.Select(tileScore => $"  {tileScore.Key} -> {tileScore.Value}").JoinLines()
            }.JoinLines();

        private static string DebugObjectiveItems(IEnumerable<Tile> objectiveItems, int objectiveItemCount) =>
            new[]
            {
                $"Objective item count = {objectiveItemCount}",
                "Objective items:",
                objectiveItems.Select(tile => $"{tile}").JoinLines()
            }.JoinLines();

        private static string DebugPlacementScore(float placementScore) =>
            $"Placement score = {placementScore}";

        private static string DebugGoalAreaObjectiveMultiplier(float goalAreaObjectiveMultiplier,
            float placementScore) =>
            $"Goal area objective multiplier = {goalAreaObjectiveMultiplier}, new placement score = {placementScore}";
    }
}
