/*
 * Base for battle-pass rewards. Each starts Locked with a fixed order and moves to Unlocked or
 * Claimed through Unlock. Subclasses supply the amount, the quantified reward, claiming and
 * granting, and the services are fetched from the world on each access.
 */
using Game.Components;
using Game.DataTables;
using Game.Rewards;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Newtonsoft.Json;

namespace Game.SideProgress.BattlePass
{
    public abstract class Reward
    {
        [TemplateIgnore(true)]
        public string Id { get; set; }

        public RewardState State { get; protected set; }
        public int Order { get; protected set; }
        public World World => GameApplication.Instance.World;

        protected TLELevelDataTable TLELevelDataTable => World.GetGlobalComponent<TLELevelDataTable>();
        protected PlayerSaveStorage playerSaveStorage => World.GetGlobalComponent<PlayerSaveStorage>();
        protected RewardFacade rewardFacade => World.GetGlobalComponent<RewardFacade>();

        public virtual int Amount { get; }

        public Reward(int order)
        {
            Order = order;
            State = RewardState.Locked;
        }

        /// <summary>
        /// Passing true marks the reward Claimed from any state. Passing false only moves Locked to
        /// Unlocked, so a Claimed reward stays Claimed.
        /// </summary>
        public void Unlock(bool claimed)
        {
            if (claimed)
            {
                State = RewardState.Claimed;
            }
            else if (State == RewardState.Locked)
            {
                State = RewardState.Unlocked;
            }
        }

        public virtual QuantifiedReward GetQuantifiedReward()
        {
            // The base has no quantified reward; RewardQuantified returns its own.
            return null;
        }

        public virtual void Claim()
        {
        }

        protected virtual void ReceiveRewards()
        {
        }
    }
}
