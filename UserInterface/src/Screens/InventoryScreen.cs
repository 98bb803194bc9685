/*
 * Shows the inventory as a horizontal scrolling list of cards between the title text and the close
 * button. The list is given only an item count and builds each card on demand through
 * CreateinventoryListItem, which reads the entry at that index from the inventory. While the
 * screen is on stage it listens for items being added and removed, and resets the count only when
 * a kind of item appears or disappears. Closing unhooks the button and pops the menu stack, and
 * the back key is routed to the close button.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Scripts.Events;
using UserInterface.MovieClips;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine;
using Game.Items;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using Ixtarex.Engine.UI.Layout;
using Game.Rewards;
using System.Linq;
using Ixtarex.Aspects;
using Game.Inventories;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.CaptainPlanet;

namespace UserInterface.Screens
{
    public class InventoryScreen : UIMenu, IFastAccess
    {
        public Textfield textInventory = null;
        public MovieClip bg = null;
		public UIButton btnClose = null;

		private UIScrollingList inventoryList;


		private Inventory inventory;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
			// This section is entered here and exited in OnRemovedFromStage, so the two stay
			// paired while the screen is on stage.
			Pointcut.EnterSection("inventory");

            inventory = Root.GetGlobalComponent<Inventory>();
			Root.GetGlobalComponent<EventManager>().OnItemAdded += OnItemAdded;
			Root.GetGlobalComponent<EventManager>().OnItemRemoved += OnItemRemoved;

			// The list area takes the background's x and width and runs from the bottom of the
			// title down to the top of the close button.
			Rectangle innerBounds = new Rectangle(bg.X, textInventory.Y + textInventory.Height, bg.Width, btnClose.Y - (textInventory.Y + textInventory.Height));

			inventoryList = new UIScrollingList(typeof(InventoryCard));
            inventoryList.InnerBounds = innerBounds;
			// The outer bounds reach 500 units past each side of the inner area horizontally.
			innerBounds.Left -= 500;
			innerBounds.Right += 500;
			inventoryList.OuterBounds = innerBounds;
            inventoryList.CreateItemFunction = CreateinventoryListItem;
            inventoryList.Layout = new HorizontalLayout 
            {
                VAnchor = VerticalAnchor.CENTER,
                HSpacing = 20,
            };

			FillFromInventory(inventoryList);
			AddChild(inventoryList);

            btnClose.TouchTap += BtnClose_TouchTap;
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

			Pointcut.ExitSection("inventory");
			Root.GetGlobalComponent<EventManager>().OnItemAdded -= OnItemAdded;
			Root.GetGlobalComponent<EventManager>().OnItemRemoved -= OnItemRemoved;
		}

		private void OnItemAdded(IInventoryItem item)
		{
			// A value of 1 means the first copy of that item just arrived; adding a second potion
			// makes it 2, which changes no card count and is ignored.
			if (inventory.GetKeyValuePair(item.Id).Value == 1)
			{
				FillFromInventory(inventoryList);
			}
		}

		private void OnItemRemoved(IInventoryItem item)
		{
			// A value of 0 means the last copy was removed, so its card must go.
			if (inventory.GetKeyValuePair(item.Id).Value == 0)
			{
				FillFromInventory(inventoryList);
			}
		}

		private void FillFromInventory(ScrollingList inventoryList)
		{       

			// Only the count is set; cards come from CreateinventoryListItem per index, so the
			// order of inventory.Items must not change between the two.
			inventoryList.ItemCount = inventory.Items.Count;            
		}


		private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        public override InteractiveObject BackKeyHandler { get { return btnClose; } }

		private InventoryCard CreateinventoryListItem(int itemIndex, object[] args)
		{
			// The items are copied into a list on every call so that the entry can be picked by
			// its position.
			IInventoryItem item = inventory.Items.ToList()[itemIndex].Key;

			InventoryCard movie = new InventoryCard(item);

			return movie;
		}

        private void Close()
        {
            // The tap handler is unhooked before popping, so the menu is popped only once even if
            // the button is tapped again.
            btnClose.TouchTap -= BtnClose_TouchTap;
            Root.Instance.MenuStack.Pop();
        }
    }
}
