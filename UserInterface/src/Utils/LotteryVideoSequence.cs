/*
 * Lottery video ad sequence: binds VideoAdSequence to the lottery giver, token and reward types,
 * passing "IV_Lottery" to the base.
 */
using Game.Items.AdTokens;
using Game.Lottery;
using Game.Rewards;

namespace UserInterface.Utils
{
    public class LotteryVideoSequence : VideoAdSequence<LotteryRewardGiver, LotteryToken, QuantifiedReward>
    {
        public LotteryVideoSequence() : base("IV_Lottery") { }
    }
}
