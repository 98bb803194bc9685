/*
 * Forms the base for trading an inventory item, used as a price, for a reward granted by the
 * server. ClaimReward checks that the price is held, has the subclass send its use-token message,
 * parses the reply, and adds the reward. It then removes the price, saves all player data and
 * tracks the reward. Subclasses supply those four steps, and OnStart must run first so the
 * inventory is cached.
 */
using Game.Inventories;
using Game.Online;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;
using System.Reactive;
using System.Threading.Tasks;
using Game.SocialEvents;
using Game.Tracking;

namespace Game.Rewards
{
    public abstract class PricedRewardGiver<TPrice, TReward> : Component
        where TPrice: Items.IInventoryItem
        where TReward : class
    {
        private Inventory inventory;

        /// <summary>
        /// Caches the global Inventory. ClaimReward relies on this field being set.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            inventory = base.World.GetGlobalComponent<Inventory>();
        }

        public async Task<TReward> ClaimReward(TPrice price)
        {
            TReward reward = await ExchangePriceForReward(price);
            if(reward != null)
            {
                bool added = AddReward(reward);
                // When adding fails, null is returned before the price is removed or anything is
                // saved.
                if(!added)
                {
                    return null;
                }
                // The token is removed only after the server replied, the reply parsed and the
                // reward was added, so a failed claim leaves it in the inventory.
                inventory.RemoveItem(price);
                // Saving after the removal persists both the new reward and the spent price
                // together.
                base.World.GetGlobalComponent<Components.PlayerSaveStorage>().SerializeAll();
                TrackReward(reward);
            }

            return reward;
        }

        private async Task<TReward> ExchangePriceForReward(TPrice price)
        {
            TReward reward = default;
            // When the price is not held, no message is sent and the default of the class type,
            // null, is returned.
            if (inventory.HasItem(price))
            {
                var ack = await SafeSendUseTokenMessage();
                if(ack != null)
                {
                    reward = ParseReward(ack);
                }
            }

            return reward;
        }

        private async Task<NetworkMessage> SafeSendUseTokenMessage()
        {
            try
            {
                return await SendUseTokenMessage();
            }
            catch(TaskCanceledException)
            {
            }

            return null;
        }

        protected abstract Task<NetworkMessage> SendUseTokenMessage();

        protected abstract TReward ParseReward(NetworkMessage message);

        protected abstract bool AddReward(TReward reward);

        protected abstract void TrackReward(TReward reward);

        string NameOfClass() => nameof(PricedRewardGiver<TPrice, TReward>);
    }
}
