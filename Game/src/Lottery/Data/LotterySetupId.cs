/*
 * Non-empty string identifier for a lottery setup that only this assembly can construct. It does
 * not override equality, so dictionaries keyed by it match by instance.
 */
using System;

namespace Game.Lottery.Data
{
  public class LotterySetupId
  {
    public string Id { get; }

    internal LotterySetupId(string id)
    {
      if (!LotterySetupId.IsValid(id))
        throw new ArgumentNullException(nameof (id));
      this.Id = id;
    }

    public static bool IsValid(string id) => !string.IsNullOrEmpty(id);

    public override string ToString() => this.Id;
  }
}
