/*
 * Random booster video ad sequence: binds VideoAdSequence to the booster giver, token and Booster
 * types, passing "IV_RandomBooster" to the base.
 */
using Game.Boosters;
using Game.Components;
using Game.Items.AdTokens;

namespace UserInterface.Utils
{
    public class RandomBoosterVideoSequence : VideoAdSequence<RandomBoosterRewardGiver, RandomBoosterToken, Booster>
    {
        public RandomBoosterVideoSequence() : base("IV_RandomBooster") { }
    }
}
