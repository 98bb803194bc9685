/*
 * Base for inventory items whose identity rests on Id alone: Equals and GetHashCode compare and
 * hash the Id, and the localization keys are built from it, so Id "x" gives "Items.x_Name". Use
 * spends one unit through the shared Inventory, saves all player data, then reports the use to the
 * server.
 */
using Game.Components.PiggyBank;
using Game.Inventories;
using Ixtarex.Engine;

namespace Game.Items
{
    using Game.Online;
    using Game.Rewards;

    public abstract class InventoryItemBase : IInventoryItem
    {
        private Inventory inventory;

        public abstract string Id { get; }

        public LocId NameLocId => "Items." + Id + "_Name";
        public LocId ShortDescLocId => "Items." + Id + "_ShortDesc";
        public LocId LongDescLocId => "Items." + Id + "_LongDesc";

        /// <summary>
        /// Looked up on first access and cached in the field.
        /// </summary>
        protected Inventory Inventory
        {
            get
            {
                if (inventory == null)
                {
                    inventory = GameApplication.Instance.World.GetGlobalComponent<Inventory>();
                }

                return inventory;
            }
        }

        public virtual bool Use()
        {
            if (!HasItem(1) || !CanUse()) { return false; }

            Inventory.RemoveItem(this);

            GameApplication.Instance.World.GetGlobalComponent<Components.PlayerSaveStorage>().SerializeAll();

            TypedNetworkMessage<string>.Send(ENetworkMessageType.USE_INVENTORY_ITEM, Id);

            return true;
        }

        /// <summary>
        /// Needs a positive count at least equal to amount, so HasItem(0) is still false for an
        /// item not held.
        /// </summary>
        public bool HasItem(int amount = 1)
        {
            return Inventory.Items.TryGetValue(this, out var v) && v > 0 && v >= amount;
        }

        // return true if this item can be used. By default, we always return true.
        public virtual bool CanUse() { return true; }

        public bool Equals(IInventoryItem other)
        {
            if (other == null) { return false; }

            return Id == other.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
