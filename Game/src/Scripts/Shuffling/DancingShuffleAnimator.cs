/*
 * Animates a shuffle as a dance. Each tile stands at its start spot while its hop grows, slides to
 * its end spot hopping at full height, then settles. The coroutine writes every tile's visual
 * position on each resume until StandDuration + MoveDuration + AdditionalDuration have passed on
 * World.TotalTime.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Scripts.Shuffling
{
    [Component("Scripts/Shuffling/DancingShuffleAnimator", false)]
    public class DancingShuffleAnimator : ShuffleAnimatorBase
    {
        [FastAccessible(1)] public Time AdditionalDuration { get; set; } = Time.FromSeconds(0f);
        [FastAccessible(2)] public Time StandDuration { get; set; } = Time.FromSeconds(2f);
        [FastAccessible(3)] public Time MoveDuration { get; set; } = Time.FromSeconds(2f);
        [FastAccessible(4)] public Time JumpDuration { get; set; } = Time.FromSeconds(0.4f);
        [FastAccessible(5)] public float JumpHeight { get; set; } = 5f;

        protected override IEnumerator Animate(IDictionary<Tile, ShuffleChange> changes)
        {
            Time duration = this.StandDuration + this.MoveDuration + this.AdditionalDuration;

            Time startTime = this.World.TotalTime;
            Time elapsedTime = Time.Zero;

            while (elapsedTime < duration)
            {
                foreach (var (index, entry) in changes.Indexed())
                {
                    var (tile, change) = (entry.Key, entry.Value);
                    Vector2 roughPosition;
                    float jumpRatio;

                    // Stand phase: the hop ratio follows t*2 and is clamped, so it reaches full
                    // height halfway through StandDuration.
                    if (elapsedTime < this.StandDuration)
                    {
                        roughPosition = change.StartPosition;
                        float t = elapsedTime / this.StandDuration;
                        jumpRatio = GameMathExtension.InvLerpClamped(0f, 1f, t * 2);
                    }
                    else if (elapsedTime < this.StandDuration + this.MoveDuration)
                    {
                        float t = (elapsedTime - this.StandDuration) / this.MoveDuration;
                        roughPosition = GameMath.Lerp(change.StartPosition, change.EndPosition, t);
                        jumpRatio = 1f;
                    }
                    else
                    {
                        // Only reached when AdditionalDuration is above zero, since the loop ends
                        // at duration. t is still scaled by StandDuration, so with a 2 s stand and
                        // a 2 s AdditionalDuration the hop stays full for 1 s, then fades to zero
                        // over the next 1 s.
                        roughPosition = change.EndPosition;
                        float t = (elapsedTime - this.StandDuration - this.MoveDuration) / this.StandDuration;
                        jumpRatio = GameMathExtension.InvLerpClamped(1f, 0f, t * 2 - 1);
                    }

                    // Gives each tile's hop-cycle position from 0 to 1. Time is scaled by 1 -
                    // index*0.003 around the end time, so all tiles are in the same phase at
                    // elapsed == duration and drift apart before that; for example, index 100 runs
                    // at 0.7 speed.
                    float jumpPart = (((elapsedTime - duration) * (1f - index * 0.003f)) + duration) / this.JumpDuration % 1f;
                    // The hop height is zero at both ends of the cycle and 1 at its middle, where
                    // jumpPart*2-1 is zero.
                    float jumpUp = 1 - GameMath.Pow2(jumpPart * 2 - 1);
                    var jumpOffset = new Vector2(0f, jumpUp * this.JumpHeight * jumpRatio);

                    // Grounded tiles sit at z 0 and tiles hopping at full height sit at z 1.
                    float z = jumpRatio;

                    tile.SetVisualWorldPosition(new Vector3(roughPosition + jumpOffset, z));
                }

                yield return null;

                // Time is measured from the animation start rather than summed per frame.
                elapsedTime = this.World.TotalTime - startTime;
            }

            yield break;
        }
    }
}
