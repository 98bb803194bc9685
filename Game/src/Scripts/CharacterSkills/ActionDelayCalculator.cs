/*
 * Works out when a skill's effect reaches each tile, as a delay after the skill fires. The delay
 * is a base offset, plus a share of a duration, plus an optional per-area offset. CreateFromSkill
 * copies a skill's timing settings into a calculator, and CalculateActionDelay is then called once
 * per tile. The share is a ratio picked by Direction: a position sweep across the safe area or the
 * tile's area bounds, a distance from the area centre, an angle around it, or an index in a list.
 * The sweep, spiral, clockwise and cluster modes read AreaOfEffect, so they need an area skill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.CharacterSkills;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Game.Utils;

namespace Game.Scripts.CharacterSkills
{
    public class ActionDelayCalculator
    {
        public enum TileLimit
        {
            SafeArea,
            AreaOfEffect
        }

        /// <summary>
        /// Read again on every access, so safe-area edges follow the level that is current when the
        /// delay is computed.
        /// </summary>
        private Level Level => GameApplication.Instance.World.GetGlobalComponent<Level>();

        /// <summary>
        /// The per-area stagger applies only with two or more areas and a positive offset, so a
        /// single area never adds a delay.
        /// </summary>
        private bool HasAreaActionOffset => AreaOfEffect != null && AreaOfEffect.NumberOfAreas > 1 && AreaActionOffset.Milliseconds > 0f;

        public Time TileActionOffset { get; set; } = Time.Zero;

        public Time TileActionDuration { get; set; } = Time.Zero;

        public Time AreaActionOffset { get; set; } = Time.Zero;

        public SkillDirection Direction { get; set; } = SkillDirection.Instant;

        public AreaOfEffect AreaOfEffect { get; set; } = null;

        public IEnumerable<Tile> AffectedTiles { get; set; } = Enumerable.Empty<Tile>();

        /// <summary>
        /// Selects the bounds for the four sweep directions: the level's safe area, or the bounding
        /// box of the tile's own area.
        /// </summary>
        public TileLimit TileLimitType { get; set; } = TileLimit.SafeArea;

        /// <summary>
        /// Example: offset 200 ms, duration 1000 ms and ratio 0.25 with no area offset give 450 ms.
        /// </summary>
        public Time CalculateActionDelay(Tile tile)
        {
            float ratio = CalculateRatio(tile);
            Time areaOffset = CalculateAreaActionOffset(tile);
            return TileActionOffset + TileActionDuration * ratio + areaOffset;
        }

        public static ActionDelayCalculator CreateFromSkill(CharacterSkill skill)
        {
            var calculator = new ActionDelayCalculator();

            calculator.TileActionOffset = skill.TileActionOffset;
            calculator.TileActionDuration = skill.TileActionDuration;
            calculator.Direction = skill.Direction;
            calculator.AffectedTiles = skill.GetAffectedTiles();
            calculator.AreaActionOffset = skill.AreaActionOffset;
            calculator.TileLimitType = skill.TileLimitType;
            // Stays null for skills that are not IAreaSkill; modes that read AreaOfEffect then
            // have nothing to work with.
            calculator.AreaOfEffect = (skill as IAreaSkill)?.AreaOfEffect;

            return calculator;
        }

        private Time CalculateAreaActionOffset(Tile tile)
        {
            if (!HasAreaActionOffset)
                return Time.Zero;

            // Areas are staggered in their order in SelectedAreas. With a 100 ms offset, the
            // tile's area at index 2 adds 200 ms.
            var tileArea = AreaOfEffect.GetAreaOfTile(tile);
            var index = AreaOfEffect.SelectedAreas.IndexOf(tileArea);
            var offset = AreaActionOffset * index;

            return offset;
        }

        private float CalculateRatio(Tile tile)
        {
            switch (Direction)
            {
                case SkillDirection.LeftToRight:
                    return CalculateRatioByLeftToRight(tile);
                case SkillDirection.RightToLeft:
                    return CalculateRatioByRightToLeft(tile);
                case SkillDirection.TopToBottom:
                    return CalculateRatioByTopToBottom(tile);
                case SkillDirection.BottomToTop:
                    return CalculateRatioByBottomToTop(tile);
                case SkillDirection.GroupIndex:
                    return CalculateRatioByGroupIndex(tile);
                case SkillDirection.Instant:
                    // Instant puts every tile at the full duration, so all tiles fire together at
                    // offset plus duration.
                    return 1.0f;
                case SkillDirection.SpiralOut:
                    return CalculateRatioBySpiralOut(tile);
                case SkillDirection.ClusterIndex:
                    return CalculateRatioByClusterIndex(tile);
                case SkillDirection.Clockwise:
                    return CalculateRatioByClockwise(tile);
                case SkillDirection.Counterclockwise:
                    // Mirrors the clockwise ratio, so the sweep starts where clockwise ends.
                    return 1.0f - CalculateRatioByClockwise(tile);
                default:
                    throw new NotSupportedException($"Unknown {nameof(SkillDirection)}: {Direction}");
            }
        }

        private float CalculateRatioByLeftToRight(Tile tile)
        {
            (Vector2 minEdge, Vector2 maxEdge) = GetTileAreaEdges(tile);
            // Tiles at the minimum X edge get 0 and those at the maximum get 1. Positions outside
            // the edges are clamped.
            var ratio = GameMathExtension.InvLerpClamped(minEdge.X, maxEdge.X, tile.GameObject.WorldPosition.X);
            return ratio;
        }

        private float CalculateRatioByRightToLeft(Tile tile)
        {
            (Vector2 minEdge, Vector2 maxEdge) = GetTileAreaEdges(tile);
            var ratio = GameMathExtension.InvLerpClamped(maxEdge.X, minEdge.X, tile.GameObject.WorldPosition.X);
            return ratio;
        }

        private float CalculateRatioByTopToBottom(Tile tile)
        {
            (Vector2 minEdge, Vector2 maxEdge) = GetTileAreaEdges(tile);
            // The edges are swapped, so the tile with the highest Y gets 0 and fires first.
            var ratio = GameMathExtension.InvLerpClamped(maxEdge.Y, minEdge.Y, tile.GameObject.WorldPosition.Y);
            return ratio;
        }

        private float CalculateRatioByBottomToTop(Tile tile)
        {
            (Vector2 minEdge, Vector2 maxEdge) = GetTileAreaEdges(tile);
            var ratio = GameMathExtension.InvLerpClamped(minEdge.Y, maxEdge.Y, tile.GameObject.WorldPosition.Y);
            return ratio;
        }

        /// <summary>
        /// A non-empty AffectedTiles list takes priority; otherwise the order comes from the area's
        /// clusters.
        /// </summary>
        private float CalculateRatioByGroupIndex(Tile tile) =>
            AffectedTiles != null && AffectedTiles.Any()
                ? CalculateRatioByAffectedTiles(tile)
                : CalculateRatioByAreaOfEffect(tile);

        /// <summary>
        /// Returns the tile's raw position in AffectedTiles, not a 0–1 share, so each later tile
        /// waits one more full TileActionDuration.
        /// </summary>
        private float CalculateRatioByAffectedTiles(Tile tile) =>
            AffectedTiles.FindIndex(x => x == tile);

        /// <summary>
        /// One-based cluster number, so tiles in the first cluster wait one full duration and each
        /// later cluster waits one more.
        /// </summary>
        private float CalculateRatioByAreaOfEffect(Tile tile) =>
            AreaOfEffect.AffectedTilesInClusters.FindIndex(cluster => cluster.TilesInCluster.Contains(tile)) + 1;

        private float CalculateRatioBySpiralOut(Tile tile)
        {
            var tileArea = AreaOfEffect.GetAreaOfTile(tile);
            Vector2 areaPosition = LevelEditorHelper.ToVector2(tileArea.WorldPosition);

            Vector2 maxEdge = AreaOfEffect.GetAreaBounding(tileArea).MaxEdge;
            // The distance from the area centre to its bounding box's max corner is the radius
            // where the ratio reaches 1.
            float areaDistance = Vector2.Distance(areaPosition, maxEdge);

            Vector2 tilePosition = LevelEditorHelper.ToVector2(tile.GameObject.WorldPosition);
            float tileDistance = Vector2.Distance(areaPosition, tilePosition);

            float ratio = GameMathExtension.InvLerpClamped(0, areaDistance, tileDistance);

            return ratio;
        }

        private float CalculateRatioByClusterIndex(Tile tile)
        {
            int clusterCount = AreaOfEffect.AffectedTiles.Count;
            int tileIndex = AreaOfEffect.AffectedTiles.IndexOf(tile);
            // Example: with 4 affected tiles, the tile at index 1 gets 0.5 and the last gets 1.
            float groupIndex = (tileIndex + 1) / (float)clusterCount;

            return groupIndex;
        }

        private float CalculateRatioByClockwise(Tile tile)
        {
            var areaObject = AreaOfEffect.GetAreaOfTile(tile);
            Vector3 areaPosition = areaObject.WorldPosition;

            Vector2 tilePositionRelativeToAreaObject = new Vector2(tile.GameObject.WorldPosition - areaPosition);
            tilePositionRelativeToAreaObject.Normalize();
            // A tile sitting on the area position has no direction, and its NaN result is treated
            // as angle zero.
            Angle angle = tilePositionRelativeToAreaObject.IsNaN 
                ? Angle.Zero 
                : -GameMath.Atan2(tilePositionRelativeToAreaObject.Y, tilePositionRelativeToAreaObject.X) + Angle.Pi * .5f;

            // The normalized angle is spread over a full turn, so a tile to the right yields 0.25.
            float ratio = GameMathExtension.InvLerpClamped(0f, GameMath.Tau, angle.Normalize().Radians);

            return ratio;
        }

        private (Vector2 minEdge, Vector2 maxEdge) GetTileAreaEdges(Tile tile)
        {
            if (TileLimitType == TileLimit.SafeArea)
            {
                return GetSafeAreaEdges();
            }

            var tileArea = AreaOfEffect.GetAreaOfTile(tile);
            var areaBounding = AreaOfEffect.GetAreaBounding(tileArea);
            return (areaBounding.MinEdge, areaBounding.MaxEdge);
        }

        private (Vector2 minEdge, Vector2 maxEdge) GetSafeAreaEdges()
        {
            var minEdge = Level.SafeArea.MinEdge.ToVector2();
            var maxEdge = Level.SafeArea.MaxEdge.ToVector2();
            return (minEdge, maxEdge);
        }
    }
}
