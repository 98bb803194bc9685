/*
 * A shop menu panel that builds its scrolling list the first time it is added to the stage. The
 * list sits between the top bar and the main menu's start button. Each item is made on demand by
 * CreateShopListItem, and the list starts empty. Close leaves the panel by popping the root menu
 * stack.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Components;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class ShopPanel : UIMenu
    {
        public MovieClip bg = null;

        UIScrollingList shopList;

        public ShopPanel()   
        {
            Name = "shopPanel";

            AddedToStage += ShopPanel_AddedToStage;
        }

        void ShopPanel_AddedToStage (object sender, EventArgs e)
        {
            // Unsubscribing first makes the list setup run only once, even if the panel is added
            // to the stage again.
            AddedToStage -= ShopPanel_AddedToStage;

            // The list's height is the viewport minus the top bar and the start button; for
            // example, 720 - 80 - 100 gives 540. This needs the parent's parent to be a MainMenu.
            var dropsListBounds = new Rectangle(bg.X, Topbar.Instance.Height, bg.Width, Stage.LocalViewport.Height - Topbar.Instance.Height - (((this.Parent as DisplayObjectContainer).Parent as UserInterface.Screens.MainMenu).btnStart).Height);

            shopList = new UIScrollingList(typeof(MovieClip));
            shopList.OuterBounds = dropsListBounds;
            shopList.InnerBounds = dropsListBounds;
            shopList.CreateItemFunction = CreateShopListItem;
            shopList.Layout = new VerticalLayout() { HAnchor = HorizontalAnchor.Center };
            shopList.ItemCount = 0;
            AddChild(shopList);
        }

        private MovieClip CreateShopListItem(int itemIndex, object[] args)
        {
            Separator dropItem;
            
            // The last index gets a dashed divider with no subtitle, and every other index gets a
            // chest entry.
            if (itemIndex == shopList.ItemCount - 1)
            {
                dropItem = new Separator("- - - - -", null);
            }
            else
            {
                dropItem = new Separator("Chests", "Contains a guranteed character");
            }
            
            return dropItem;
        }

        private void Close()
        {
            Root.Instance.MenuStack.Pop();
        }
    }
}
