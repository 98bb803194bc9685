/*
 * Moves shuffled tiles each frame from their start to their end positions, each tile starting
 * after a delay set by where it starts. CalculateTileOffsets places each start within the span of
 * all starts and turns that ratio into a delay per axis. Animate then turns elapsed time into
 * clamped per-tile progress, eased through separate X and Y curves, until the most delayed tile
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Utils;

namespace Game.Scripts.Shuffling
{
    [Component("Scripts/Shuffling/PartitioningShuffleAnimator", false)]
    public class PartitioningShuffleAnimator : ShuffleAnimatorBase
    {
        /// <summary>
        /// Hermite keys at (0,0) and (1,1) give the default easing that maps progress 0 to 1 onto a
        /// blend 0 to 1.
        /// </summary>
        private static readonly Curve SmoothCurve = new Curve
        {
            { Vector2.Zero, CurveInterpolation.Hermite },
            { Vector2.One, CurveInterpolation.Hermite }
        };
        /// <summary>
        /// Keys at (0,0) and (1,0), so by default the position ratio adds no delay.
        /// </summary>
        private static readonly Curve FlatCurve = new Curve
        {
            { Vector2.Zero, CurveInterpolation.Linear },
            { new Vector2(1.0f, 0.0f), CurveInterpolation.Linear }
        };
        
        public Curve MovementCurveX { get; set; } = SmoothCurve;
        public Curve MovementCurveY { get; set; } = SmoothCurve;

        public Time MarchDuration { get; set; } = Time.FromMilliseconds(750.0f);
        public Time MarchOffset { get; set; } = Time.FromMilliseconds(7.5f);
        public Time MarchStartOffset { get; set; } = Time.Zero;

        public Time MarchStartOffsetX { get; set; } = Time.Zero;
        public Curve MarchStartOffsetXRatio { get; set; } = FlatCurve;
        
        public Time MarchStartOffsetY { get; set; } = Time.Zero;
        public Curve MarchStartOffsetYRatio { get; set; } = FlatCurve;

        private IDictionary<Tile, Time> tileOffsets = null;
        
        protected override IEnumerator Animate(IDictionary<Tile, ShuffleChange> changes)
        {
            tileOffsets = CalculateTileOffsets(changes);

            Time maxTileOffset = tileOffsets.Values.Max();
            Time startTime = World.TotalTime + MarchStartOffset;
            // Starts negative by the start delay while startTime is pushed forward by the same
            // amount, so every tile is held at its start until that delay has passed.
            var elapsedTime = -MarchStartOffset;
            
            // Covers the largest tile delay plus one full march; e.g. 750 ms, 3 changes, a 7.5 ms
            // offset and a 100 ms largest delay give 750 + 15 + 100 = 865 ms.
            Time marchTime = MarchDuration + (changes.Count - 1)*MarchOffset + maxTileOffset;
            
            while (elapsedTime < marchTime)
            {
                foreach (KeyValuePair<Tile, ShuffleChange> kv in changes)
                {
                    Tile tile = kv.Key;
                    ShuffleChange change = kv.Value;
                    Time startOffset = tileOffsets[tile];

                    // Before a tile's delay the ratio is negative and clamps to 0, so the tile
                    // stays put; e.g. a 100 ms delay at 475 ms elapsed gives (475 - 100) / 750 =
                    // 0.5.
                    float timeRatio = GameMath.Clamp01((elapsedTime - startOffset)/MarchDuration);

                    float X = GameMath.Lerp(change.StartPosition.X, change.EndPosition.X, MovementCurveX.Evaluate(timeRatio));
                    float Y = GameMath.Lerp(change.StartPosition.Y, change.EndPosition.Y, MovementCurveY.Evaluate(timeRatio));

                    var position = new Vector3(X, Y, 0.0f);
                    tile.SetVisualWorldPosition(position);
                }
                
                yield return null;
                elapsedTime = World.TotalTime - startTime;
            }

            
        }

        private IDictionary<Tile, Time> CalculateTileOffsets(IDictionary<Tile, ShuffleChange> changes)
        {
            // An empty change set makes the Min calls below throw InvalidOperationException.
            var offsets = new Dictionary<Tile, Time>();
            
            // All numbers needed to calculate offsets
            float sxMin = changes.Values.Min(change => change.StartPosition.X);
            float syMin = changes.Values.Min(change => change.StartPosition.Y);
            float sxMax = changes.Values.Max(change => change.StartPosition.X);
            float syMax = changes.Values.Max(change => change.StartPosition.Y);

            foreach (KeyValuePair<Tile, ShuffleChange> kv in changes)
            {
                Tile tile = kv.Key;
                ShuffleChange change = kv.Value;

                // Calculate ratio from 0 to 1 (0 on one end of the range, 1 on the other end, and 0.5 in the middle)
                float ratioX = sxMin.InvLerp(sxMax, change.StartPosition.X);
                float ratioY = syMin.InvLerp(syMax, change.StartPosition.Y);

                // Each axis's maximum delay is scaled by its curve at the tile's ratio; with both
                // maxima at zero all tiles start together.
                offsets[tile] =
                    MarchStartOffsetX * MarchStartOffsetXRatio.Evaluate(ratioX) +
                    MarchStartOffsetY * MarchStartOffsetYRatio.Evaluate(ratioY);
            }

            return offsets;
        }
    }
}
