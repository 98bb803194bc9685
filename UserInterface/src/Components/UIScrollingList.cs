/*
 * Extends ScrollingList with four additions: optional back and forward arrow indicators, centering
 * of content smaller than the viewport, disposal of each item's display object, and display
 * starting from InitValue. Arrow visibility follows the scroll position through the MoveOffset and
 * ItemCountSet events. LayoutEnd hides both arrows when it centers the content.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Input;
using UserInterface.Buttons;

namespace UserInterface.Components
{
    public class UIScrollingList : ScrollingList
    {
        private int initValue;

        public int InitValue {
            get => initValue;
            // Settable only inside the assembly. DisplayList passes this value to the base as its
            // starting value.
            internal set => initValue = value;
        } 

        #region ShowArrows
        public ButtonArrow arrowBack;
        public ButtonArrow arrowForward;
        public bool ShowArrows
        {
            set
            {
                if (value)
                {
                    if (arrowBack == null)
                    {
                        // Arrows are built only while arrowBack is null. They take no mouse input
                        // and are drawn at half opacity.
                        arrowBack = new ButtonArrow();
                        arrowForward = new ButtonArrow();
                        arrowBack.MouseEnabled = arrowForward.MouseEnabled = false;
                        arrowForward.Alpha = arrowBack.Alpha = 0.5f;
                        AddChild(arrowBack);
                        AddChild(arrowForward);

                        // Removing each handler before adding it keeps it subscribed once, even
                        // when ShowArrows is set to true repeatedly.
                        RemovedFromStage -= RemoveArrowsWhenRemoved;
                        RemovedFromStage += RemoveArrowsWhenRemoved;
                        MoveOffset -= HandleArrows;
                        MoveOffset += HandleArrows;

                        if (Layout is HorizontalLayout)
                        {
                            // For example, with InnerBounds running from 0 to 300 and an arrow 20
                            // wide, back sits at X 10 and forward at 300 - 16 - 10 = 274. Both
                            // arrows are centered vertically.
                            arrowBack.RotationZ = -180;
                            arrowForward.RotationZ = 0;
                            arrowForward.Y = arrowBack.Y = InnerBounds.Height / 2;
                            arrowBack.X = InnerBounds.Left + arrowBack.Width / 2;
                            arrowForward.X = InnerBounds.Right - 16 - arrowBack.Width / 2;
                        }
                        else if (Layout is VerticalLayout)
                        {
                            arrowBack.RotationZ = -90;
                            arrowForward.RotationZ = 90;
                            arrowForward.X = arrowBack.X = InnerBounds.Width / 2;
                            arrowBack.Y = InnerBounds.Top + arrowBack.Height / 2;
                            arrowForward.Y = InnerBounds.Bottom - 16 - arrowBack.Height / 2;
                        }
                    }
                    // Refreshes arrow visibility for the current position. ItemCountSet is rewired
                    // on every true assignment, including when the arrows already exist.
                    HandleArrows();
                    ItemCountSet -= HandleArrowsOnItemCountSet;
                    ItemCountSet += HandleArrowsOnItemCountSet;
                }
                else
                {
                    // Turning the arrows off detaches their handlers, then removes and disposes
                    // the arrows immediately.
                    if (arrowBack != null)
                    {
                        RemovedFromStage -= RemoveArrowsWhenRemoved;
                        MoveOffset -= HandleArrows;
                        RemoveArrowsWhenRemoved();
                    }
                }
            }
        }

        public void HandleArrowsOnItemCountSet(object sender = null, EventArgs eventArgs = null)
        {
            this.HandleArrows();
        }

        public void HandleArrows(object sender = null, float x = 0, float y = 0)
        {
            if (arrowBack != null)
            {
                // Back shows once the list has scrolled past the start. Forward shows only while
                // the list is larger than its inner bounds along the layout axis and PositionRatio
                // is still below 1.
                arrowBack.Visible = PositionRatio > 0;
                if (Layout is HorizontalLayout)
                    arrowForward.Visible = Width > InnerBounds.Width && PositionRatio < 1f;
                else if (Layout is VerticalLayout)
                    arrowForward.Visible = Height > InnerBounds.Height && PositionRatio < 1f;
            }
        }

        private void RemoveArrowsWhenRemoved(object sender = null, EventArgs e = null)
        {
            // Parent?. lets this run even when an arrow is already detached.
            arrowBack.Parent?.RemoveChild(arrowBack);
            arrowForward.Parent?.RemoveChild(arrowForward);
            arrowBack.Dispose();
            arrowForward.Dispose();
        }

        #endregion ShowArrows
        public UIScrollBar scrollBar { get; }

        public UIScrollingList() : this(null) { }
        public UIScrollingList(System.Type itemType) : base(itemType)
        {
            this.ItemDisposed += DisposeItem;
            this.LayoutEnd += UIScrollingList_LayoutEnd;
            scrollBar = new UIScrollBar(this);
        }

        private void UIScrollingList_LayoutEnd(object sender, EventArgs e)
        {
            // Centers content narrower than the viewport when the horizontal layout anchors to
            // Center. For example, InnerBounds.Width 400 and holder.Width 300 give holder.X 50.
            // Everything then fits, so both arrows are hidden.
            if (this.Layout is HorizontalLayout hLayout && this.holder.Width < InnerBounds.Width && hLayout.HAnchor == HorizontalAnchor.Center)
            {
                holder.X = (InnerBounds.Width - holder.Width) / 2;
                if (arrowBack != null)
                {
                    arrowBack.Visible = false;
                    arrowForward.Visible = false;
                }
            }
            else if (this.Layout is VerticalLayout vLayout && this.holder.Height < InnerBounds.Height && vLayout.VAnchor == VerticalAnchor.Center)
            {
                holder.Y = (InnerBounds.Height - holder.Height) / 2;
                if (arrowBack != null)
                {
                    arrowBack.Visible = false;
                    arrowForward.Visible = false;
                }
            }
        }

        private void DisposeItem(object sender, ListViewItemEventArgs e)
        {
            // Wired to ItemDisposed in the constructor, so each item's display object is disposed
            // along with the item.
            e.DisplayItem.Dispose();
        }
   
        public override void DisplayList() 
        {
            base.DisplayList(InitValue);
        }
    }
}
