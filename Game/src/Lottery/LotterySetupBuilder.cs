/*
 * Turns the flat wheel rows into one setup per distinct RewardSetup name. Rows with a null or
 * empty name are skipped. Each setup then gathers the rows carrying its name, in table order, as
 * segments. Each row's reward string is parsed by the reward facade and paired with its amount,
 * chance weight and wheel segment. A row with a non-positive weight or a segment below 1 throws
 * from the segment constructor.
 */
using Game.DataTables;
using Game.DataTables.LotteryWheel;
using Game.Lottery.Data;
using Game.Rewards;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Lottery
{
  public class LotterySetupBuilder
  {
    private readonly RewardFacade rewardFacade;
    private readonly IReadOnlyCollection<LotteryWheelData> lotteryWheelData;

    public LotterySetupBuilder(IReadOnlyCollection<LotteryWheelData> lotteryWheelData, RewardFacade rewardFacade)
    {
      this.lotteryWheelData = lotteryWheelData;
      this.rewardFacade = rewardFacade;
    }

    public Dictionary<LotterySetupId, LotterySetup> CreateSetups()
    {
      // Names are deduplicated as strings before wrapping. Ids compare by instance, so wrapping
      // first would let one name produce several separate keys and setups.
      IEnumerable<LotterySetupId> setupIds = this.lotteryWheelData.Select<LotteryWheelData, string>(data => data.RewardSetup).Distinct<string>().Where<string>(new Func<string, bool>(LotterySetupId.IsValid)).Select<string, LotterySetupId>(id => new LotterySetupId(id));
      return setupIds.ToDictionary<LotterySetupId, LotterySetupId, LotterySetup>(id => id, id => this.CreateSetup(this.lotteryWheelData, id));
    }

    private LotterySetup CreateSetup(
      IReadOnlyCollection<LotteryWheelData> lotteryWheelData,
      LotterySetupId id)
    {
      List<LotteryWheelData> list = lotteryWheelData.Where<LotteryWheelData>(data => data.RewardSetup == id.Id).ToList<LotteryWheelData>();
      List<LotterySegment> segments = this.CreateSegments(list);
      return new LotterySetup(id, segments);
    }

    private List<LotterySegment> CreateSegments(
      IEnumerable<LotteryWheelData> segmentDatas)
    {
      List<LotterySegment> lotterySegmentList = new List<LotterySegment>();
      foreach (LotteryWheelData segmentData in segmentDatas)
      {
        LotterySegment segment = this.CreateSegment(segmentData);
        lotterySegmentList.Add(segment);
      }
      return lotterySegmentList;
    }

    private LotterySegment CreateSegment(LotteryWheelData segmentData)
    {
      IReward reward = this.rewardFacade.Parse(segmentData.Reward);
      QuantifiedReward quantifiedReward = new QuantifiedReward(reward, segmentData.RewardAmount, false);
      return new LotterySegment(quantifiedReward, segmentData.RewardChanceWeight, segmentData.WheelSegment);
    }
  }
}
