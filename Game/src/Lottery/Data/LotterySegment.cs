/*
 * One slice of a lottery wheel: a reward with its quantity, a chance weight and a wheel segment
 * number. The reward must be non-null, the weight greater than zero and the segment at least 1.
 */
using Game.Rewards;
using System;

namespace Game.Lottery.Data
{
  public class LotterySegment
  {
    public QuantifiedReward Reward { get; }

    public float Chance { get; }

    public int WheelSegment { get; }

    public LotterySegment(QuantifiedReward reward, float chance, int wheelSegment)
    {
      this.Reward = reward ?? throw new ArgumentNullException(nameof (reward));
      // The check is a negated greater-than, so NaN is rejected along with zero and negative
      // weights.
      if (!(chance > 0.0f))
        throw new ArgumentOutOfRangeException(nameof (chance));
      this.Chance = chance;
      if (wheelSegment < 1)
        throw new ArgumentOutOfRangeException(nameof (wheelSegment));
      this.WheelSegment = wheelSegment;
    }

    public override string ToString() => string.Format("({0}: Reward={1}, Chance={2}, WheelSegment={3})", nameof (LotterySegment), this.Reward, this.Chance, this.WheelSegment);
  }
}
