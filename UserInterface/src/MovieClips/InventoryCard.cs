/*
 * Shows one inventory item as a card with its id, its count in the global inventory and a Use
 * button. The count is refreshed after each use and whenever the global event manager reports an
 * added item with the same id. The button is hidden for items that cannot be used.
 */
using Game;
using Game.Inventories;
using Game.Items;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class InventoryCard : Ixtarex.Engine.UI.Controls.Control
    {
        public Textfield textName;
        public Textfield textAmount;
        public UIButton btnBuy;
        public MovieClip render;

        Game.Inventories.Inventory inventory;

        public InventoryCard(IInventoryItem item)
        {
            inventory = Root.GetGlobalComponent<Game.Inventories.Inventory>();

            Game.Scripts.Events.EventManager eventManager = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
            eventManager.OnItemAdded += addedItem =>
            {
                if (item.Id == addedItem.Id)
                {
                    RefreshAmount(item);
                }
            };
            

            textName.Text = item.Id;
            RefreshAmount(item);

            btnBuy.Text = "Use";
            // Items that are not InventoryItemBase, or that report they cannot be used, hide the
            // button.
            if ((item as InventoryItemBase)?.CanUse() != true)
                btnBuy.Visible = false;
            btnBuy.TouchTap += (sender, touchEvent) =>
            {
                // Use runs only while the inventory holds at least one of the item.
                if (inventory.Items.TryGetValue(item, out Pint itemCount) && itemCount > 0)
                {
                    (item as InventoryItemBase)?.Use();
                    RefreshAmount(item);
                }
            };
        }

        private void RefreshAmount(IInventoryItem item)
        {
            // A missing entry and a count of zero or less both show "0".
            if (inventory.Items.TryGetValue(item, out Pint itemCount) && itemCount > 0)
            {
                textAmount.Text = itemCount.ToString();
            }
            else
            {
                textAmount.Text = "0";
            }
        }
    }
}
