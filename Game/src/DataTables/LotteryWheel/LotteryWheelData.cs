/*
 * Describes one lottery wheel entry: the reward and its amount, its weight in the random pick and
 * the wheel segment it occupies.
 */
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.LotteryWheel
{
    public class LotteryWheelData
    {
        public string RewardSetup            { get; private set; }
        public string Reward                 { get; private set; }
        public int RewardAmount              { get; private set; }
        public float RewardChanceWeight      { get; private set; }
        public int	 WheelSegment            { get; private set; }
    }
}
