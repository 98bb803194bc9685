/*
 * Answers how many more tiles of a tag the level's collection conditions still require, and how
 * many matching tiles sit in the level's safe area. A tag is matched to conditions directly or,
 * failing that, through the alias tags listed for it in SpawnerCalculatorTags. A few compound tags
 * are then narrowed to include or exclude rope-item conditions. The counting methods build a tag
 * list and count on-stage tiles carrying any of those tags, optionally judging a container by the
 * tag it holds. Conditions, TileConnectionDataTable and Level must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Game.Scripts.Conditions;
using Game.Scripts.Destructible;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Game.Scripts
{
    public class TileTypeRequirementCalculator
    {
        public IEnumerable<TileCollectionCondition> Conditions { get; set; }
        public TileConnectionDataTable              TileConnectionDataTable { get; set; }
        public Level                                Level { get; set; }

        /// <summary>
        /// Null when no condition matches; otherwise the smallest remaining count among matches.
        /// For example, matches needing 5 and 2 give 2.
        /// </summary>
        public int? CalculateTileTypeRequirement(string tag)
        {
            var matchingConditions = GetMatchingConditions(tag);
            var potentialConditions = FilterConditions(matchingConditions, tag);
            return GetMinRequiredTileCount(potentialConditions);
        }

        private IEnumerable<TileCollectionCondition> FilterConditions(IEnumerable<TileCollectionCondition> conditions,
            string tag)
        {
            // Keeps only letters, so digits and separators in the tag don't affect which case
            // matches.
            var t = new string(tag.Where(char.IsLetter).ToArray()); 
            switch (t)
            {
                case "RopeItemHPJokerPuffyFish":
                case "RopeItemHPJokerButterfly":
                    return conditions.Where(condition => condition.TileTypeToCollect != "RopeItem");
                case "RopeItemHPJokerTile":
                    return conditions.Where(condition => condition.TileTypeToCollect == "RopeItem");
            }

            return conditions;
        }

        private IEnumerable<TileCollectionCondition> GetMatchingConditions(string tag)
        {
            var matchedConditions =
                Conditions.Where(c => c.TileTypeToCollect == tag);

            // Direct matches win; aliases are consulted only when no condition collects this exact
            // tag.
            if (matchedConditions.Count() == 0)
            {
                TileConnectionDataTable.SpawnerCalculatorTags.TryGetValue(tag, out var matchingTags);
                if (matchingTags != null)
                {
                    matchedConditions =
                        Conditions.Where(c => matchingTags.Tags.Contains(c.TileTypeToCollect));
                }
            }

          
            return matchedConditions;
        }

        /// <summary>
        /// Starts with the tag itself. It appends the alias tags of the first condition collecting
        /// the tag or one of its aliases, falling back to the tag's own aliases. Duplicates are
        /// harmless because callers only test membership.
        /// </summary>
        private List<string> GetMatchingConditionTags(string tag)
        {
            var tags = new List<string>(){tag};
            
            var matchedConditions = GetMatchingConditions(tag);

            if (matchedConditions == null)
            {
                return tags;
            }
            
            TileConnectionDataTable.SpawnerCalculatorTags.TryGetValue(tag, out var matchingTags);

            if (matchingTags != null)
            {
                var mainTag = Conditions.FirstOrDefault(c => c.TileTypeToCollect == tag ||
                                                             matchingTags.Tags.Contains(c.TileTypeToCollect));
                if (mainTag != null)
                {
                    TileConnectionDataTable.SpawnerCalculatorTags.TryGetValue(mainTag.TileTypeToCollect,out var toAdd);
                    if (toAdd != null)
                    {
                        tags.AddRange(toAdd.Tags);
                    }
                    else
                    {
                        tags.AddRange(matchingTags.Tags);
                    }

                }
                else
                {
                    tags.AddRange(matchingTags.Tags);
                }
            }

            return tags;
        }

        private int? GetMinRequiredTileCount(IEnumerable<TileCollectionCondition> conditions)
        {
            Func<TileCollectionCondition, int?> selector = (TileCollectionCondition condition) =>
                condition?.RemainingNumberOfTilesNeeded(condition.TileTypeToCollect);
            // Enumerable.Min over int? skips nulls and returns null for an empty sequence, which
            // is how "no matching condition" becomes null.
            return conditions.Min(selector);
        }

        public int TileTypeAmountRequiredToCollectWithContainers(string tag)
        {
            return AmountOfMatches(GetMatchingConditionTags(tag), true);
        }
      
        public int TileTypeAmountRequiredToCollect(string tag)
        {
            return AmountOfMatches(GetMatchingConditionTags(tag));
        }
      
        public int TileTypeAmountOnBoardWithContainers(string tag)
        {
            return AmountOfMatches(TileConnectionDataTable.GetSpawnerCalculatorTags(tag), true);
        }
      
        public int TileTypeAmountOnBoard(string tag)
        {
            return AmountOfMatches(TileConnectionDataTable.GetSpawnerCalculatorTags(tag));
        }

        private int AmountOfMatches(IEnumerable<string> matchingTags, bool withContainers = false)
        {
            return Level.TilesOnStageInSafeArea
                .Count(t =>
                {
                    // When containers count, a container is judged only by its contained tag,
                    // never by its own tags.
                    if (withContainers && t.GetComponent<Container>() is Container container)
                    {
                        return matchingTags.Contains(container.ContainedTag);
                    }
                    return matchingTags.Any(matchingTag => t.HasTag(matchingTag));
                });
        }
    }
}
