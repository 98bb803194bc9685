/*
 * Moves every shuffled tile from its start position to its end position along two-key Hermite
 * curves, one per axis. Each tile starts MarchOffset later than the one before it in the
 * dictionary's enumeration order. Animate stores the curves in the curves field, then on each
 * resume sets every live tile's visual position from its own eased time ratio until the last tile
 * has finished.
 */
using System.Collections;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Scripts.Shuffling
{
    [Component("Scripts/Shuffling/MarchingShuffleAnimator", false)]
    public class MarchingShuffleAnimator : ShuffleAnimatorBase
    {
        [FastAccessible(2)] public Time MarchDuration { get; set; } = Time.FromMilliseconds(750);
        [FastAccessible(3)] public Time MarchOffset { get; set; } = Time.FromMilliseconds(7.5f);
        [FastAccessible(4)] public Time MarchStartOffset { get; set; } = Time.Zero;

        [FastAccessible(1)] private IDictionary<Tile, Curves> curves = null;

        protected override IEnumerator Animate(IDictionary<Tile, ShuffleChange> changes)
        {
            this.curves = ChangesToCurves(changes);

            // A positive MarchStartOffset makes elapsedTime start negative, so every ratio stays
            // clamped at 0 and tiles hold their start positions for that long.
            Time startTime = this.World.TotalTime + this.MarchStartOffset;
            Time elapsedTime = -this.MarchStartOffset;

            // The last tile starts at (Count - 1) * MarchOffset and needs MarchDuration more; for
            // example, 10 tiles with the defaults finish after 750 + 9 * 7.5 = 817.5 ms.
            while (elapsedTime < this.MarchDuration + (changes.Count - 1) * this.MarchOffset)
            {
                float oneOffset = this.MarchOffset / this.MarchDuration;
                int index = 0;

                foreach (var entry in this.curves)
                {
                    var tile = entry.Key;

                    // Destroyed tiles still use up an index, so the remaining tiles keep their
                    // stagger slots.
                    if (tile.Destroyed)
                    {
                        ++index;
                        continue;
                    }

                    // Tile i starts moving at i * MarchOffset, and SmoothStep then eases the
                    // clamped 0-to-1 ratio.
                    float timeRatio = GameMath.Clamp01((elapsedTime - (index * this.MarchOffset)) / this.MarchDuration);
                    timeRatio = GameMath.SmoothStep(timeRatio);

                    var curves = entry.Value;
                    var position = new Vector3(curves.CurveX.Evaluate(timeRatio), curves.CurveY.Evaluate(timeRatio), 0f);

                    tile.SetVisualWorldPosition(position);

                    ++index;
                }

                yield return null;

                elapsedTime = this.World.TotalTime - startTime;
            }

            yield break;
        }

        private IDictionary<Tile, Curves> ChangesToCurves(IDictionary<Tile, ShuffleChange> changes)
        {
            var result = new Dictionary<Tile, Curves>();

            foreach (var entry in changes)
            {
                result[entry.Key] = this.ChangeToCurves(entry.Value);
            }

            return result;
        }

        /// <summary>
        /// Keys at ratio 0 and 1 hold the start and end coordinates, so evaluating at the eased
        /// ratio carries the tile from start to end.
        /// </summary>
        private Curves ChangeToCurves(ShuffleChange change)
        {
            var curveX = new Curve();
            var curveY = new Curve();

            curveX.Add(new Vector2(0f, change.StartPosition.X), CurveInterpolation.Hermite);
            curveX.Add(new Vector2(1f, change.EndPosition.X), CurveInterpolation.Hermite);

            curveY.Add(new Vector2(0f, change.StartPosition.Y), CurveInterpolation.Hermite);
            curveY.Add(new Vector2(1f, change.EndPosition.Y), CurveInterpolation.Hermite);

            return new Curves
            {
                CurveX = curveX,
                CurveY = curveY,
            };
        }

        private class Curves
        {
            public Curve CurveX { get; set; }
            public Curve CurveY { get; set; }
        }
    }
}
