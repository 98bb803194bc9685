/*
 * Keeps the player's item counts in persistent save data and acts as the reward manager for
 * inventory items. InventoryItemParser turns reward names into items. AddItem and RemoveItem
 * change the stored count, drop entries that fall to zero or below, and raise the matching
 * EventManager event. On start, a profile with no stored inventory is filled from the
 * StartingInventory economy table through RewardFacade.
 */
namespace Game.Inventories
{
    using Game.Components;
    using Game.DataTables;
    using Game.Items;
    using Game.Online;
    using Game.Rewards;
    using Game.SaveData;
    using Game.Scripts.Events;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Diagnostics;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Linq;
    using static Game.Scripts.Events.EventManager;

    public class Inventory : PermanentComponent<InventorySaveData>, IRewardManager
    {
        public IReadOnlyDictionary<IInventoryItem, Pint> Items => SaveData.Items;

        /// <summary>
        /// Row shape of the StartingInventory table: an item id and how many of it to grant.
        /// </summary>
        private class StartingInventoryItem
        {
            public string Id { get; set; }
            public int Amount { get; set; }
        }

        /// <summary>
        /// Returns null when no parser in InventoryItemParser accepts the name.
        /// </summary>
        IReward IRewardManager.Parse(string rewardName)
        {
            var reward = InventoryItemParser.FromStr(rewardName);

            return reward;
        }

        /// <summary>
        /// Rewards that are not inventory items return false and leave the inventory untouched.
        /// </summary>
        bool IRewardManager.Add(IReward reward, int amount)
        {
            if (reward is IInventoryItem item)
            {
                AddItem(item, amount);

                return true;
            }

            return false;
        }

        /// <summary>
        /// A negative amount subtracts: holding 2 and adding -5 gives -3, which is not above zero,
        /// so the entry is removed. OnItemAdded fires in every case.
        /// </summary>
        public void AddItem(IInventoryItem item, int amount = 1)
        {
            Items.TryGetValue(item, out var currentAmount);
            currentAmount = currentAmount ?? new Pint();

            currentAmount += amount;

            if (currentAmount > 0)
            {
                SaveData.Items[item] = currentAmount;
            }
            else
            {
                SaveData.Items.Remove(item);
            }

            World.GetGlobalComponent<EventManager>().OnItemAdded?.Invoke(item);
        }

        /// <summary>
        /// Takes away one unit. If the item is absent nothing changes, but OnItemRemoved still
        /// fires.
        /// </summary>
        public void RemoveItem(IInventoryItem item)
        {
            if (Items.TryGetValue(item, out var currentAmount))
            {
                --currentAmount;
                if (currentAmount > 0)
                {
                    SaveData.Items[item] = currentAmount;
                }
                else
                {
                    SaveData.Items.Remove(item);
                }
            }

            World.GetGlobalComponent<EventManager>().OnItemRemoved?.Invoke(item);
        }

        /// <summary>
        /// Drops the entry whatever its count and raises no event.
        /// </summary>
        public void RemoveAllItem(IInventoryItem item)
        {
            SaveData.Items.Remove(item);
        }

        /// <summary>
        /// Scans the items one by one for a matching Id. With no match the default pair comes back,
        /// giving a null key and a value of 0.
        /// </summary>
        public KeyValuePair<IInventoryItem, int> GetKeyValuePair(string key)
        {
            var item = Items.FirstOrDefault(kv => kv.Key.Id == key);

            return new KeyValuePair<IInventoryItem, int>(item.Key, item.Value?.Get() ?? 0);
        }

        public void InitStartingInventory()
        {
            var rewardFacade = World.GetGlobalComponent<RewardFacade>();
            var economyDataTable = World.GetGlobalComponent<EconomyDataTable>().GetTable<Ixtarex.Engine.TableLoader.GenericListTable<StartingInventoryItem>>("StartingInventory");
            foreach (var item in economyDataTable.Table)
            {
                rewardFacade.Add(item.Id, item.Amount);
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            // Seeds the stock only on a profile whose save holds no inventory yet, so a player who
            // has used up every item does not get the starting stock again.
            if (!World.GetGlobalComponent<PermanentComponentStorage>().HasMember(SerializedName))
            {
                InitStartingInventory();
            }
        }

        #region Helpers

        public bool HasItem(IInventoryItem item)
        {
            return AmountOf(item) > 0;
        }

        public int AmountOf(IInventoryItem item)
        {
            Items.TryGetValue(item, out var amount);
            return (int)amount;
        }

        #endregion
    }
}
