/*
 * Chooses target tiles for seeker skills from the level's available tiles. StartSeek must run
 * first: it loads the tag tables and level, takes the unfulfilled tile-collection conditions and
 * optional blocker colliders, and clears the previous selection. PickHighestPriorityItem then
 * tries each weighted target entry in order, and the first one that passes its roll and yields
 * tiles supplies the candidates. If none does, it falls back to random balls. Each pick is
 * remembered so later picks in the same seek skip it, and the filter set by FilterFunc applies to
 * every seek until replaced.
 */
using Game.DataTables;
using Game.DataTables.Skills;
using Game.Scripts.Conditions;
using Game.Utils;
using Game.Utils.Collider;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = Game.Random;

namespace Game.Scripts
{
    public class TargetSeeker
    {
        private World World => GameApplication.Instance.World;
        /// <summary>
        /// Stays null until StartSeek runs, so picking before StartSeek fails.
        /// </summary>
        private Level level = null;
        private readonly List<TileCollectionCondition> tileCollectionConditions = new List<TileCollectionCondition>();
        private readonly List<BoxCollider2D> skillBlockerAreas = new List<BoxCollider2D>();
        /// <summary>
        /// Tiles excluded from every candidate query; cleared by StartSeek and added to by each
        /// successful pick.
        /// </summary>
        private readonly List<Tile> alreadySelectedTiles = new List<Tile>();
        private readonly bool useBlockerAreas;
        /// <summary>
        /// When null, AllowAll is used instead; StartSeek does not reset it, so a filter carries
        /// over to later seeks.
        /// </summary>
        private Func<Tile, bool> filterFunc = null;
        private Dictionary<string, TargetSeekerTags> targetSeekerTags = null;
        private Dictionary<string, TargetSeekerGroupTags> targetSeekerGroupTags = null;
        public TargetSeeker(bool useBlockerAreas = true) => this.useBlockerAreas = useBlockerAreas;

        /// <summary>
        /// A null GameObject, or one without a Tile, starts a seek with no preselected tile.
        /// </summary>
        internal void StartSeek(GameObject gameObject) => StartSeek(gameObject?.GetComponent<Tile>());

        internal void StartSeek(Tile tile)
        {
            StartSeek();
            if (tile != null)
            {
                // Added after StartSeek has cleared the list, so the starting tile is excluded
                // from the picks that follow.
                alreadySelectedTiles.Add(tile);
            }
        }

        internal void StartSeek()
        {
            TileConnectionDataTable tileConnectionDataTable = World.GetGlobalComponent<TileConnectionDataTable>();
            targetSeekerTags = tileConnectionDataTable.TargetSeekerTags;
            targetSeekerGroupTags = tileConnectionDataTable.TargetSeekerGroupTags;

            level = World.GetGlobalComponent<Level>();

            tileCollectionConditions.Clear();
            IEnumerable<TileCollectionCondition> conditions = CollectConditions();
            // AddRange enumerates the lazy query now, so the condition list is a snapshot taken at
            // StartSeek.
            tileCollectionConditions.AddRange(conditions);

            skillBlockerAreas.Clear();
            if (useBlockerAreas)
            {
                IEnumerable<BoxCollider2D> blockerAreas = level.SkillBlockerAreas.GetComponents<BoxCollider2D>();
                skillBlockerAreas.AddRange(blockerAreas);
            }

            alreadySelectedTiles.Clear();
        }

        /// <summary>
        /// Combines the victory condition's conditions with board tile conditions that are on
        /// stage, drops fulfilled ones and keeps only TileCollectionCondition instances.
        /// </summary>
        private IEnumerable<TileCollectionCondition> CollectConditions()
        {
            GameLogic gameLogic = World.GetGlobalComponent<GameLogic>();
            IEnumerable<TileCollectionCondition> conditions = gameLogic.VictoryCondition.Conditions.Concat(level.BoardTileConditions.Where(tc => tc.IsOnStage))
                                                                                                   .Where(c => !c.Fulfilled)
                                                                                                   .OfType<TileCollectionCondition>();
            return conditions;
        }
        internal void FilterFunc(Func<Tile, bool> filterFunc) => this.filterFunc = filterFunc;

        public static IEnumerable<Tile> GetTilesBetween(GoalArea goalArea, Tile objectiveTile, IEnumerable<Tile> availableTiles)
        {
            // The objective tile itself is excluded even though its position would otherwise be
            // tested against itself.
            return availableTiles.Where(tile => tile != objectiveTile && IsBetweenGoalAndObjective(goalArea, objectiveTile, tile));
        }

        public static bool IsBetweenGoalAndObjective(GoalArea goalArea, Tile objectiveTile, Tile obstacleTile)
        {
            float deltaX = GameMath.Abs(obstacleTile.GameObject.WorldPosition.X - objectiveTile.GameObject.WorldPosition.X);
            // The horizontal check uses the objective's diameter: with Radius 0.5 an obstacle 0.8
            // away in X passes and one 1.2 away does not.
            bool isXBetween = deltaX <= objectiveTile.Radius * 2f;

            float obstacleY = obstacleTile.GameObject.WorldPosition.Y;
            float goalAreaY = goalArea.GameObject.WorldPosition.Y;
            float objectiveY = objectiveTile.GameObject.WorldPosition.Y;

            // Strictly between in either direction: with the goal at Y=10 and the objective at
            // Y=2, an obstacle at Y=5 passes, and one at Y=2 or Y=10 does not.
            bool isYBetween = obstacleY < goalAreaY && obstacleY > objectiveY || obstacleY > goalAreaY && obstacleY < objectiveY;

            return isYBetween && isXBetween;
        }

        private static bool AllowAll(Tile arg)
        {
            return true;
        }

        internal Tile PickHighestPriorityItem(List<SeekerSkillData.TargetChance> seekerPriorityValues)
        {
            IEnumerable<Tile> candidateTiles = CollectHighestPriorityCandidateItems(seekerPriorityValues);

            // Shuffling makes the pick random among equally ranked candidates.
            candidateTiles = candidateTiles.Shuffle(RandomType.Default);

            if (useBlockerAreas)
            {
                HashSet<Tile> blockedTiles = skillBlockerAreas.SelectMany(area => candidateTiles.Where(candidateTile => area.Contains(candidateTile.GameObject.WorldPosition.ToVector2()))).ToHashSet();
                // OrderBy is stable and false sorts before true, so unblocked tiles come first in
                // shuffled order, and a blocked tile is chosen only when no unblocked one exists.
                candidateTiles = candidateTiles.OrderBy(t => blockedTiles.Contains(t));
            }

            // With no candidates the result is null and nothing is recorded.
            Tile result = candidateTiles.FirstOrDefault();

            if (result != null)
            {
                alreadySelectedTiles.Add(result);
            }

            return result;
        }

        private IEnumerable<Tile> CollectHighestPriorityCandidateItems(List<SeekerSkillData.TargetChance> seekerPriorityValues)
        {
            foreach (SeekerSkillData.TargetChance targetChance in seekerPriorityValues)
            {
                // Each entry gets its own roll, and the list order sets priority: an entry is
                // skipped when the roll is not below its Chance or when it finds no tiles.
                int roll = Random.Range(100, RandomType.Default);
                if (roll < targetChance.Chance)
                {
                    IEnumerable<Tile> candidateTiles = CollectCandidateTiles(targetChance.Target, targetChance.SubTarget);
                    bool found = candidateTiles.Any();
                    if (found)
                    {
                        return candidateTiles;
                    }
                }
            }

            // Fallback when every entry failed, including an empty priority list.
            return CollectCandidateTiles("Random", null);
        }

        private IEnumerable<Tile> CollectCandidateTiles(string target, string subTarget = null)
        {
            IEnumerable<Tile> availableTiles = level.AvailableTiles.Except(alreadySelectedTiles).Where(filterFunc ?? AllowAll);

            IEnumerable<Tile> candidateTiles = CollectCandidateTiles(availableTiles, target, subTarget);
            return candidateTiles;
        }

        private IEnumerable<Tile> CollectCandidateTiles(IEnumerable<Tile> availableTiles, string target, string subTarget)
        {
            // "Group" and "ObjectiveTileGroup" share one handler. "Random" ignores availableTiles
            // and queries balls. Any other string is treated as an item tag.
            switch (target)
            {
                case "ObjectiveTile":
                    return CollectObjectiveTileCandidateTiles(availableTiles, subTarget);
                case "GoalAreaObjective":
                    return CollectGoalAreaObjectiveCandidateTiles(availableTiles);
                case "Group":
                case "ObjectiveTileGroup":
                    return CollectGroupCandidateTiles(availableTiles, target, subTarget);
                case "Random":
                    return CollectRandomCandidateTiles();
            }

            return CollectDefaultCandidateTiles(availableTiles, target);
        }

        private IEnumerable<Tile> CollectObjectiveTileCandidateTiles(IEnumerable<Tile> availableTiles, string subTarget)
        {
            return FilterAvailableTilesForTag(availableTiles, true, subTarget);
        }

        private IEnumerable<Tile> CollectGoalAreaObjectiveCandidateTiles(IEnumerable<Tile> availableTiles)
        {
            var activeGoalAreas = World.EnumerateActiveComponents<GoalArea>().ToList();
            var candidateTiles = availableTiles.ToList();
            var resultTiles = new List<Tile>();

            foreach (GoalArea goalArea in activeGoalAreas)
            {
                // Objective tiles come from the unfiltered level.AvailableTiles, so already
                // selected or filtered-out tiles can still serve as objectives here.
                var objectiveTiles = level.AvailableTiles.Where(tile => goalArea.TargetTag == tile.Tag
                                        && tileCollectionConditions.Any(condition => condition.RemainingNumberOfTilesNeeded(tile.Tag, false) > 0) ).ToList();

                foreach (Tile objectiveTile in objectiveTiles)
                {
                    IEnumerable<Tile> tilesPerGoalArea = GetTilesBetween(goalArea, objectiveTile, candidateTiles);
                    var topCandidatesOfGroup = tilesPerGoalArea.OrderBy(obstacleTile => Vector3.Distance(obstacleTile.GameObject.WorldPosition, objectiveTile.GameObject.WorldPosition)).ToList();
                    // Keeps at most the three nearest obstacles per objective: with five tiles in
                    // between, only the closest three are added.
                    if (topCandidatesOfGroup.Count > 3)
                    {
                        resultTiles.AddRange(topCandidatesOfGroup.GetRange(0, 3));
                    }
                    else
                    {
                        // A tile lying between several objectives is added once per objective, so
                        // it appears more than once in the result.
                        resultTiles.AddRange(topCandidatesOfGroup);
                    }
                }
            }

            return resultTiles;
        }

        private IEnumerable<Tile> CollectGroupCandidateTiles(IEnumerable<Tile> availableTiles, string target, string subTarget)
        {
            _ = this.targetSeekerGroupTags.TryGetValue(subTarget, out TargetSeekerGroupTags targetSeekerGroupTags);

            // "Group" accepts a tag carried by a tile or held in its Container.
            // "ObjectiveTileGroup" needs the tag directly on a tile and still needed by some
            // condition.
            IEnumerable<string> candidateTags = target == "Group"
                ? targetSeekerGroupTags.Tags.Where(tag => availableTiles.Any(tile => tile.HasTag(tag) || tile.GetComponent<Container>()?.GetContainedTag() == tag))
                : targetSeekerGroupTags.Tags.Where(tag => availableTiles.Any(tile => tile.HasTag(tag)) && tileCollectionConditions.Any(condition => condition.RemainingNumberOfTilesNeeded(tag, false) > 0));

            // No usable tag means an empty result, so the caller moves on to the next priority
            // entry.
            if (!candidateTags.Any())
            {
                return new List<Tile>();
            }

            // One tag is chosen at random, so every returned tile shares that tag.
            string tagToUse = candidateTags.Pick(RandomType.Default);
            // Passes true for "ObjectiveTileGroup", so those tiles also go through the condition
            // check in FilterAvailableTilesForTag.
            IEnumerable<Tile> candidateTiles = FilterAvailableTilesForTag(availableTiles, target != "Group", tagToUse);
            return candidateTiles;
        }

        private IEnumerable<Tile> CollectRandomCandidateTiles()
        {
            // Uses AvailableBalls rather than the caller's tile set, applying its own exclusion
            // and filter.
            IEnumerable<Tile> candidateTiles = level.AvailableBalls.Except(alreadySelectedTiles).Where(filterFunc ?? AllowAll);
            return candidateTiles;
        }

        private IEnumerable<Tile> CollectDefaultCandidateTiles(IEnumerable<Tile> availableTiles, string target)
        {
            // The target must be a known item tag; otherwise the NotSupportedException propagates
            // out of PickHighestPriorityItem.
            bool isSingleTag = World.GetGlobalComponent<ItemDataTable>().Tags.Contains(target);
            if (isSingleTag)
            {
                return FilterAvailableTilesForTag(availableTiles, false, target);
            }

            throw new NotSupportedException($"Unknown SeekerSkill.Target type: {target}");
        }

        private IEnumerable<Tile> FilterAvailableTilesForTag(IEnumerable<Tile> availableTiles, bool isObjectiveTile, string tag)
        {
            if (isObjectiveTile)
            {
                //important change in algorithm is: look only for objective tiles that are still not collected enough (yet)
                return availableTiles.Where(tile => tile.HasTag(tag) && tileCollectionConditions.Any(condition =>
                {
                    if (!condition.Fulfilled)
                    {
                        if (condition.RemainingNumberOfTilesNeeded(tag, false) > 0)
                        {
                            return true;
                        }

                        // A condition that no longer needs this exact tag still counts when its
                        // TileTypeToCollect maps, through targetSeekerTags, to a tag list
                        // containing it.
                        if (this.targetSeekerTags.TryGetValue(condition.TileTypeToCollect, out TargetSeekerTags targetSeekerTags))
                        {
                            return targetSeekerTags.Tags.Contains(tag);
                        }
                    }

                    return false;
                }));
            }

            // Non-objective matching also accepts a Container whose contained tag matches, and
            // applies no condition check.
            return availableTiles.Where(tile => tile.HasTag(tag) || tile.GetComponent<Container>()?.GetContainedTag() == tag);
        }
    }
}
