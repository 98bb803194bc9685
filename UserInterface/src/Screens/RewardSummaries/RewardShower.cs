/*
 * Base for the summary's reward display. Init stores the screen and the data's reward list, and
 * overrides of Init must call it before ShowReward reads Screen or Rewards.
 */
using System.Collections.Generic;
using Game.Rewards;

namespace UserInterface.Screens.RewardSummaries
{
    public abstract class RewardShower
    {
        protected PurchaseSummary Screen { get; private set; }

        protected IReadOnlyList<QuantifiedReward> Rewards { get; private set; }

        public virtual void Init(PurchaseSummary screen, Data data)
        {
            Screen = screen;
            Rewards = data.Rewards;
        }

        public abstract void ShowReward();
    }
}
