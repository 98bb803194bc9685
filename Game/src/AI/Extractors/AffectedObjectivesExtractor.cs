/*
 * Builds one feature per available tile, up to 80, that estimates how much tapping that tile would
 * advance the victory objectives. For a tap that qualifies, it counts the cluster's tiles by tag
 * and looks up how many tiles of each tag the victory conditions still need. Each tag adds the
 * achievable part of what remains, divided by that objective's target. Tiles that do not qualify,
 * and any unused slots, stay 0.
 */
using Game.Scripts;
using Game.Scripts.Powerups;
using Ixtarex.Engine;
using System;

namespace Game.AI.Extractors
{
    internal class AffectedObjectivesExtractor : FeatureExtractor
    {
        private const int MaxNumberOfFeatures = 80;
        private Level level;

        internal AffectedObjectivesExtractor(Level level, string groupName) : base(groupName)
        {
            this.level = level;

            Features = new float[MaxNumberOfFeatures];
        }

        protected override void ExtractFeature()
        {
            // Cleared on every call because fewer tiles than last time would otherwise leave stale
            // values at the end.
            Array.Clear(Features, 0, MaxNumberOfFeatures);

            using (var iter = level.AvailableTiles.GetEnumerator())
            {
                var index = 0;

                while (iter.MoveNext() && index < MaxNumberOfFeatures)
                {
                    var clusterSize = 0f;

                    var cluster = level.GetComponent<Scripts.TapLogic.FreeBlastTapLogic>().GetAffectedCluster(iter.Current, out var objectivesInBlastRadius, false, false);
                    // A tap counts only if at least two tiles are affected or the tapped tile is
                    // explosive; otherwise the feature stays 0.
                    if (objectivesInBlastRadius != null && (objectivesInBlastRadius.Count >= 2 || iter.Current.GetComponent<Explosive>() != null))
                    {
                        var objectiveCount = new System.Collections.Generic.Dictionary<string, int>();
                        var objectives = new System.Collections.Generic.Dictionary<string, Tuple<int, int>>();

                        if (cluster != null)
                        {
                            foreach (var tile in cluster.TilesInCluster)
                            {
                                objectiveCount.TryGetValue(tile.Tag, out var current);
                                objectiveCount[tile.Tag] = current + 1;
                            }
                        }

                        // For each tag, the first tile condition that still needs tiles of it is
                        // recorded. Later conditions are not consulted for that tag, and tags
                        // whose remaining need is 0 are left out.
                        foreach (var objective in level.World.GetGlobalComponent<GameLogic>().VictoryCondition.TileConditions)
                        {
                            foreach (var tileTag in objectiveCount.Keys)
                            {
                                var remaining = new Tuple<int, int>(0, 0);
                                if (!objectives.TryGetValue(tileTag, out remaining))
                                {
                                    remaining = new Tuple<int, int>(objective.RemainingNumberOfTilesNeeded(tileTag, false), objective.TargetAmount);
                                    if (remaining.Item1 > 0)
                                    {
                                        objectives[tileTag] = remaining;
                                    }
                                }
                            }
                        }

                        foreach (var objective in objectives.Keys)
                        {
                            // For example, a cluster with 4 red tiles and an objective needing 3
                            // more red out of a target of 10 adds min(4, 3) / 10 = 0.3.
                            float achievable = GameMath.Min(objectiveCount[objective], objectives[objective].Item1);
                            clusterSize += achievable / objectives[objective].Item2;
                        }
                    }

                    Features[index] = clusterSize;
                    ++index;
                }
            }
        }

        protected override string FeatureToString()
        {
            return string.Join(",", Features);
        }
    }
}
