/*
 * Stands in for real ads: every section reports a video as available, and showing one grants the
 * matching token at once without playing anything. Lottery and random-booster sections map to a
 * token item, and any other section yields false.
 */
using System;
using System.Threading.Tasks;
using Game.Inventories;
using Game.Items;
using Game.Items.AdTokens;
using Game.Online;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;

namespace Game.Ads
{
    public class FakeVideoProvider : IVideoProvider
    {
#pragma warning disable 0067
        // unused by this provider
        public event Action<string, bool> OnVideoAvailabilityChanged;
#pragma warning restore 0067
        
        public bool IsVideoAvailable(string section)
        {
            return true;
        }

        public Task<bool> ShowVideo(string section)
        {
            var success = false;
            var tokenItem = section switch
            {
                Sections.videoLottery => (IInventoryItem) new LotteryToken(),
                Sections.videoRandomBooster => new RandomBoosterToken(),
                _ => null
            };
            
            if (tokenItem != null)
            {
                var netMsg = new JObject
                {
                    ["item"] = tokenItem.Id,
                    ["amount"] = 1,
                };

                // The token is sent over the network with the cheat add-item message and also
                // added to the local inventory, both with an amount of 1.
                TypedNetworkMessage<JToken>.Send(ENetworkMessageType.CHEAT_ADD_ITEM, netMsg, 0);
                
                var world = GameApplication.Instance.World;
                var inventory = world.GetGlobalComponent<Inventory>();
                inventory.AddItem(tokenItem, 1);
                success = true;
            }

            // Completes synchronously, since nothing is awaited.
            return Task.FromResult(success);
        }
    }
}
