/*
 * Named wheel configuration pairing a setup id with its list of segments. Passing null for either
 * throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace Game.Lottery.Data
{
  public class LotterySetup
  {
    public LotterySetupId Id { get; }

    public IReadOnlyList<LotterySegment> Segments { get; }

    public LotterySetup(LotterySetupId id, IReadOnlyList<LotterySegment> segments)
    {
      this.Id = id ?? throw new ArgumentNullException(nameof (id));
      this.Segments = segments ?? throw new ArgumentNullException(nameof (segments));
    }
  }
}
