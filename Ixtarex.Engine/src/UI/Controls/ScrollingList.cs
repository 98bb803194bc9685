/*
 * Shows a scrolling list that keeps display objects only for the data indices that fall inside the
 * outer bounds. It creates them through the base list's AddDisplayItem and SetItem and removes
 * them again as the content holder moves. Items are grouped into blocks of indexIncrement items,
 * such as one row or column of a grid, and laid out along the main axis. A BoundsTracker stores
 * each data index's bounds and cached position, so an item that is recreated lands where it was.
 * Drags and the mouse wheel go through MoveBy, and throws, swipes and index jumps start tweens
 * toward a relative position. Every move shifts the holder, adds and trims blocks, runs the
 * ItemDistance callback and fires the move and change events.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Templates;

 #endregion Using directives

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// A list that scrolls its contents.
    /// </summary>
    public class ScrollingList : ListView, IValueProvider<int>
    {
        #region Fields

        /// <summary>
        /// Gesture source for drags, throws and swipes. It is always replaced through SetInput so
        /// its handlers are moved from the old detector to the new one.
        /// </summary>
        private GestureDetector input;
        /// <summary>
        /// Data index of the block at the list's leading edge, refreshed after every MoveBy and
        /// compared before and after so TriggerChange can report the change.
        /// </summary>
        private int dataIndex = -1;
        /// <summary>
        /// Data index of items[0]. GetItemIndex, GetItemByDataIndex and the add and trim methods
        /// all convert between list positions and data indices through this value, so it must
        /// change together with every insertion or removal at the front.
        /// </summary>
        private int firstItemIndex;
        private UILayout layout;
        private Orientation orientation;
        private Tween scrollTween;
        /// <summary>
        /// Number of items per block, which is 1 for plain lists and the number of cells across the
        /// cross axis for grids. Valid first-item indices are multiples of it.
        /// </summary>
        private int indexIncrement = 1;
        /// <summary>
        /// Gap along the main axis between consecutive blocks, taken from the layout's HSpacing or
        /// VSpacing.
        /// </summary>
        private float blocksSpacing = 0;
        /// <summary>
        /// Stores per-data-index bounds in holder space, cached item translations, content size and
        /// edge positions. Every positional computation in the list reads it.
        /// </summary>
        private BoundsTracker boundsTracker = new BoundsTracker();
        private Flash.Geom.Rectangle innerBounds = Flash.Geom.Rectangle.Invalid;
        private Flash.Geom.Rectangle outerBounds = Flash.Geom.Rectangle.Invalid;
        private Borders stretchBorders;
        /// <summary>
        /// Parallel to items, same order and same count: the laid-out transform of each displayed
        /// item. ItemDistance handlers may alter items' matrices, so these copies are restored
        /// before items are measured or passed to the handler again.
        /// </summary>
        private List<Flash.Geom.Matrix> itemsMatrices = new List<Flash.Geom.Matrix>();
        /// <summary>
        /// Re-entrancy guard for Add and the trim methods. Laying out, or reading bounds during
        /// those calls, can lead back into them, and the guard makes such nested calls return at
        /// once.
        /// </summary>
        private bool isAlteringList = false;
        /// <summary>
        /// Item whose SetItem call is running inside Add. UpdateItemSize only raises
        /// updateItemBeingSetSize for it, because Add lays the block out right afterwards.
        /// </summary>
        private DisplayObject itemBeingSet;
        private bool updateItemBeingSetSize;
        /// <summary>
        /// True after a throw that is left to the detector's own updates rather than a tween.
        /// IsScrolling counts it, and OnInputEnd, StopMoving and SnapBackToEdges clear it.
        /// </summary>
        private bool isFollowingThrownTouch;
        /// <summary>
        /// Pixels moved per mouse wheel event. Only the wheel's sign is used, never its magnitude.
        /// </summary>
        private float speedMouseScroll = 50f;
        /// <summary>
        /// Fetched from the application's InputManager when the field is initialised, so that
        /// system must exist before a list is constructed.
        /// </summary>
        private Mouse mouse = GameApplication.Instance.GetSystem<InputManager>().Mouse;
        private bool allowDrag = true;
        private bool isAllowScrolling = true;

        #endregion Fields

        #region Delegates

        /// <summary>
        /// Signature of the ItemDistance callback. The distanceRatio and distancePixels arguments
        /// come from GetItemDistance, and moveOffset is the offset of the move that caused the
        /// call, or 0 when the call follows a layout refresh.
        /// </summary>
        public delegate void ItemDistanceDelegate(
            DisplayObject displayItem,
            float distanceRatio,
            float distancePixels,
            float moveOffset
        );

        #endregion Delegates

        #region Properties

        /// <summary>
        /// The index (from the beginning of the data source) of the first item of the first block in the list.
        /// </summary>
        [TemplateIgnore]
        public int Value
        {
            // Scans the displayed items for the one whose leading edge is closest to the inner
            // bounds, so the result reflects what is on screen rather than the dataIndex field.
            get { return GetDataIndex(); }
            // Resolves to the public ScrollTo(int, float), so the list animates to the block
            // holding the value over AutoScrollDuration instead of jumping there.
            set { ScrollTo(value, float.NaN); }
        }

        /// <summary>
        /// The position of the holder. Lists positions are the opposite of the position of their holder based on the boundaries of the list.
        /// </summary>
        [TemplateIgnore]
        public float Position
        {
            // Converts the tracker's main-axis content offset into the tracker's relative position
            // space.
            get { return boundsTracker.ToRelativePosition(boundsTracker.ContentMainAxisOffset); }
            // Moves by the difference through MoveBy, so the usual stretch limits, item adding and
            // trimming and events all apply, and the final position can fall short of the value
            // that was set.
            set { MoveBy(value - Position, false); }
        }

        /// <summary>
        /// Gets or sets the position ratio of the list.
        /// </summary>
        /// <value>The position ratio.</value>
        [TemplateIgnore]
        public float PositionRatio
        {
            get { return boundsTracker.PositionRatio; }
            // An empty content size forces position 0. Otherwise the ratio scales the tracker's
            // travel range, for example 0.5 of a 1200 px range gives a position of 600.
            set { Position = boundsTracker.ContentSize == 0 ? 0 : boundsTracker.TravelRange * value; }
        }

        /// <summary>
        /// Gets or sets the view ratio of the list.
        /// </summary>
        /// <value>The view ratio.</value>
        [TemplateIgnore]
        [Browsable(false)]
        public float ViewRatio
        {
            get { return boundsTracker.ViewRatio; }
        }

        /// <summary>
        /// Gets a value indicating whether the list is being dragged.
        /// </summary>
        [TemplateIgnore]
        [Browsable(false)]
        public bool IsDragging
        {
            // Counts touches the detector is still using, so the list is dragging for as long as
            // any finger holds it.
            get { return input.UsedTouchsCount > 0; }
        }
        

        /// <summary>
        /// Gets a value indicating whether the list is scrolling or being scrolled.
        /// </summary>
        [TemplateIgnore]
        [Browsable(false)]
        public bool IsScrolling
        {
            // A running scroll tween or a throw that follows the detector both count as scrolling.
            get { return (scrollTween?.IsRunning() ?? false) || isFollowingThrownTouch; }
        }


        /// <summary>
        /// Gets a value indicating whether the list is being moved or dragged.
        /// </summary>
        [TemplateIgnore]
        [Browsable(false)]
        public bool IsMoving
        {
            get { return IsDragging || IsScrolling; }
        }

        /// <summary>
        /// The position of the holder along the main axis of the list.
        /// </summary>
        protected float HolderPosition
        {
            // Reads the holder's Y for vertical lists and its X for horizontal ones.
            get { return orientation == Orientation.Vertical ? holder.Y : holder.X; }
            set
            {
                // Only the main-axis coordinate changes, and the cross-axis placement of the
                // holder is left alone.
                if (orientation == Orientation.Vertical)
                {
                    holder.Y = value;
                }
                else
                {
                    holder.X = value;
                }

                // Keeps the tracker's content offset in step with the holder. Every holder move in
                // this class goes through this setter so that offset-based lookups such as
                // Position and OffsettedContentBounds stay correct.
                boundsTracker.ContentOffset = holder.Translation;
            }
        }


        #endregion Properties

        #region Configuration properties

        /// <summary>
        /// Gets or sets the gesture detector that determines user input and list response to user interaction.
        /// </summary>
        /// <value>The gesture detector.</value>
        [Category("Configuration - Input")]
        public GestureDetector Input
        {
            get { return input; }
            // Moves the drag, update, throw, swipe and wheel handlers from the old detector to the
            // new one.
            set { SetInput(value); }
        }

        /// <summary>
        /// Gets or sets the inner bounds of the list.
        /// Inner bounds define the point at the minor axis which the items are between.
        /// </summary>
        /// <value>The inner bounds.</value>
        [Category("Configuration - Bounds")]
        public Flash.Geom.Rectangle InnerBounds
        {
            get { return innerBounds; }
            // Setting new inner bounds shifts the holder and the stored item positions so content
            // stays aligned with the new leading edge.
            set { SetInnerBounds(value); }
        }

        /// <summary>
        /// Gets or sets the outer bounds of the list.
        /// Outer bounds define the point at the minor axis where items should start being "cut", in case they are kept outside the list.
        /// </summary>
        /// <value>The outer bounds.</value>
        [Category("Configuration - Bounds")]
        public Flash.Geom.Rectangle OuterBounds
        {
            get { return outerBounds; }
            // Changing outer bounds adds or trims items on whichever side the bounds grew or
            // shrank.
            set { SetOuterBounds(value); }
        }

        /// <summary>
        /// Gets or sets the sliding list easing method.
        /// </summary>
        /// <value>The sliding list easing method.</value>
        [Browsable(false)]
        public Tween.EaseDelegate ScrollEase { get; set; } = new Tween.EaseDelegate(Ixtarex.Engine.UI.Animation.Easing.Quintic.EaseOut);

        /// <summary>
        /// Gets or sets the easing method used after thrown.
        /// </summary>
        /// <value>The throw ease.</value>
        public Tween.EaseDelegate ThrowEase { get; set; }

        /// <summary>
        /// Gets or sets the auto scroll duration in ms.
        /// </summary>
        [Category("Configuration - Scroll")]
        public float AutoScrollDuration { get; set; } = 1000f;

        /// <summary>
        /// Gets or sets the amount of pixels the list can stretch by when dragged past the borders.
        /// </summary>
        [Category("Configuration - Bounds")]
        public float BoundsStretch
        {
            // Returns a single side because the setter always makes all four stretch borders
            // equal.
            get { return orientation == Orientation.Vertical ? stretchBorders.Top : stretchBorders.Left; }
            // The same value on every side lets MoveBy's KeepInScrollingArea stretch equally at
            // both ends of either axis.
            set { stretchBorders.Left = stretchBorders.Right = stretchBorders.Top = stretchBorders.Bottom = value; }
        }

        /// <summary>
        /// If the list is scrolling swiftly, should it go directly to the next item or let itself stop by itself first?
        /// Similarly, if the list is almost at the last item that fits, should it automatically pass to the next one or let itself stop by itself first?
        /// </summary>
        [Category("Configuration - Input")]
        public bool Snap { get; set; }

        /// <summary>
        /// On a swipe, if this is true it will scroll the list up/down/left/right depending on the direction of the swipe.
        /// </summary>
        [Category("Configuration - Input")]
        public bool AllowSwipe { get; set; }

        /// <summary>
        /// If this is set to false, the list will not be draggable. Input will always stop after being grabbed.
        /// </summary>
        [Category("Configuration - Input")]
        public bool AllowDrag
        {
            // Backed by a field so the setter can also stop input.
            get
            {
                return allowDrag;
            }
            set
            {
                allowDrag = value;
                
                // Stopping the detector here ends a drag that is in progress at the moment
                // dragging is disabled.
                if (!allowDrag)
                {
                    input.Stop();
                }
            }
        }

        /// <summary>
        /// Checked only by MouseScroll, so turning it off ignores the wheel but leaves dragging,
        /// throws and swipes working.
        /// </summary>
        public bool IsAllowScrolling
        {
            get { return isAllowScrolling; }
            set { isAllowScrolling = value; }
        }

        /// <summary>
        /// The layout to use.
        /// </summary>
        /// <value>The layout.</value>
        [Category("Layout")]
        public override ILayout Layout
        {
            get { return layout; }
            // A layout that is not a UILayout leaves layout null, and SetLayoutProperties then
            // returns without configuring orientation or blocks.
            set
            {
                layout = value as UILayout;
                // Orientation, block size and spacing have to be known before the items are laid
                // out again, and the distance callback runs on the final positions.
                SetLayoutProperties();
                UpdateListLayout();
                DistanceCallback();
            }
        }

        #endregion Configuration properties


        /// <summary>
        /// Same Mouse instance that MouseScroll is subscribed to through InputReceived.
        /// </summary>
        public Mouse Mouse { get { return mouse; } }

        #region Debug mode

        /// <summary>
        /// Indicates if DebugMode is enabled.
        /// If enabled, there will be a debug layer showing the inner bounds, the outer bounds, the average content bounds and the content origin position.
        /// </summary>
        /// <value><c>true</c> if debug mode is enabled; otherwise, <c>false</c>.</value>
        public bool DebugMode { get; set; }

        #endregion Debug mode

        #region Events

        /// <summary>
        /// DragBegin and DragEnd bracket touch-driven dragging, ScrollBegin and ScrollEnd bracket
        /// tweens and followed throws, and MoveBegin and MoveEnd wrap both. Move and MoveOffset
        /// fire only when MoveBy actually shifted the holder.
        /// </summary>
        public event MoveDelegate DragBegin;
        public event MoveDelegate DragEnd;
        public event MoveDelegate ScrollBegin;
        public event MoveDelegate ScrollEnd;
        public event MoveDelegate MoveBegin;
        public event MoveDelegate Move;
        public event MoveCoordsDelegate MoveOffset;
        public event MoveDelegate MoveEnd;

        /// <summary>
        /// Event fired when the list moves past its bounds and its content distance from the inner bounds can be controlled.
        /// </summary>
        public ItemDistanceDelegate ItemDistance;

        /// <summary>
        /// Event fired when the list moves past its bounds and is stretching the content.
        /// </summary>
        public OutOfBoundsDelegate OutOfBounds;
        /// <summary>
        /// Receives the out-of-bounds amount that GoingOutOfBounds reports for a move.
        /// </summary>
        public delegate void OutOfBoundsDelegate(object sender, float offset);

        #endregion Events

        #region Constructors

        /// <summary>
        /// Passes a null item type through to the type-taking constructor.
        /// </summary>
        public ScrollingList() : this((System.Type)null)
        {
        }

        public ScrollingList(System.Type itemType)
            : base(itemType)
        {
            // Assigning through the Input property runs SetInput, which wires the gesture handlers
            // and the mouse wheel. Touch propagation starts enabled and is only stopped once a
            // drag passes the tap threshold.
            Input = new GestureDetector(this)
            {
                Friction = 0.95f,
                Smoothing = 0.85f,
                StopTouchEventsPropagation = false,
            };

            // Keeps the tracker's count equal to the data count so index-based lookups cover every
            // item.
            ItemCountSet += OnCountSet;

            // Makes the tracker express bounds in this list's coordinate space.
            boundsTracker.CoordinateSpace = this;

            RemovedFromStage += OnRemovedFromStage;
            AddedToStage += OnAddedToStage;
        }

        /// <summary>
        /// Re-subscribes to the wheel each time the list joins the stage. Unsubscribing first
        /// prevents a double subscription when SetInput has already added the handler.
        /// </summary>
        private void OnAddedToStage(object sender, EventArgs e)
        {
            if (input == null) return;

            Mouse.InputReceived -= MouseScroll;
            Mouse.InputReceived += MouseScroll;
        }

        /// <summary>
        /// Leaving the stage drops the wheel handler and ends any drag, tween or followed throw,
        /// firing their end events.
        /// </summary>
        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            Mouse.InputReceived -= MouseScroll;

            StopMoving();
        }

        #endregion Constructors

        #region Methods - Public

        /// <summary>
        /// Redisplays from the first block.
        /// </summary>
        public override void DisplayList()
        {
            DisplayList(0);
        }

        /// <summary>
        /// Rebuilds the displayed items so the block containing index sits at the leading edge,
        /// dropping any motion in progress first. The change event fires if the displayed data
        /// index differs from before.
        /// </summary>
        public void DisplayList(int index)
        {
            StopMoving();

            int originalIndex = this.GetDataIndex();

            // With no data, the indices are reset to 0, every display object is removed, and a
            // change is reported if the old index differed.
            if (this.ItemCount == 0)
            {
                this.firstItemIndex = 0;
                this.dataIndex = 0;
                this.ClearItems();

                if (originalIndex != this.dataIndex)
                    this.TriggerChange<int>(originalIndex, this.dataIndex);
                return;
            }

            // Rounds the index down to its block's first item and caps it at the last item. With 3
            // items per block, index 7 becomes 6.
            index = this.firstItemIndex = this.dataIndex = this.GetValidFirstBlockItemIndex(index);

            float overshoot;
            // The returned position is already clamped to the stretch limits. The overshoot is not
            // used here, so a request near the end lands at the furthest reachable position.
            var scrollpos = this.GetPositionAtIndex(index, out overshoot);


            // Index 0 always starts the holder at 0 rather than at the tracker's stored position.
            if (index == 0)
            {
                this.HolderPosition = (0);
            }
            else
            {
                this.HolderPosition = (scrollpos);
            }


            // Removes the old display objects before refilling, so Add measures content edges only
            // from the new items.
            this.ClearItems();

            // When the tracker has not measured this index yet, its stored bounds are flagged
            // dirty so they get remeasured as items are added.
            if (!this.boundsTracker.IsIndexInKnownRange(index))
                this.boundsTracker.FlagDirty();

            // Filling toward the end first means the leading block is created at the holder
            // position set above. The backward fill then adds blocks before it until the outer
            // bounds are covered.
            index = this.AddToEnd();
            index = this.AddToBeginning();

            // A position beyond the end of the travel range is pulled back to the end.
            if (PositionRatio > 1f)
            {
                PositionRatio = 1f;
                originalIndex = this.GetDataIndex();
            }

            this.DistanceCallback();

            if (originalIndex != this.dataIndex)
                this.TriggerChange<int>(originalIndex, this.dataIndex);
        }

        /// <summary>
        /// Gets the index of the item (not of the item's first item).
        /// </summary>
        /// <param name="item">The item to get the index of.</param>
        /// <returns></returns>
        public override int GetItemIndex(DisplayObject item)
        {
            // Converts a displayed item to its data index by adding firstItemIndex to its list
            // position, or returns -1 when it is not displayed.
            return items.IndexOf(item) != -1 ? (firstItemIndex + items.IndexOf(item)) : -1;
        }

        public override DisplayObject GetItemByDataIndex(int index)
        {
            // ElementAtOrDefault gives null for data indices outside the displayed range,
            // including those before firstItemIndex.
            return items.ElementAtOrDefault(index - firstItemIndex);
        }

        /// <summary>
        /// GetPositionAtIndex clamps to the stretch limits. Adding the overshoot back passes the
        /// unclamped target to ScrollTo(float), which then uses the overshoot to shorten the
        /// animation.
        /// </summary>
        public void ScrollTo(int index, float durationMsec = float.NaN)
        {
            float overshoot;
            var newPosition = GetPositionAtIndex(index, out overshoot);
            ScrollTo(newPosition + overshoot, durationMsec);
        }

        /// <summary>
        /// An item that is not displayed gives index -1, which GetPositionAtIndex passes on to the
        /// tracker unchanged.
        /// </summary>
        public void ScrollTo(DisplayObject item, float durationMsec = float.NaN)
        {
            int index = GetItemIndex(item);
            ScrollTo(index, durationMsec);
        }

        /// <summary>
        /// Moves one block forward from the block currently at the leading edge. The target is
        /// capped at the last block and returned before the scroll finishes.
        /// </summary>
        public int Next()
        {
            var currentIndex = GetDataIndex();
            var nextIndex = GetValidFirstBlockItemIndex(currentIndex + indexIncrement);
            ScrollTo(nextIndex);
            return nextIndex;
        }

        /// <summary>
        /// Moves one block back. The target is not clamped below zero here, but the scroll position
        /// is still limited by GetPositionAtIndex.
        /// </summary>
        public int Previous()
        {
            var currentIndex = GetDataIndex();
            var previousIndex = GetValidFirstBlockItemIndex(currentIndex - indexIncrement);
            ScrollTo(previousIndex);
            return previousIndex;
        }

        /// <summary>
        /// Ends any drag, tween or followed throw and fires DragEnd, ScrollEnd and MoveEnd as they
        /// apply. Unhooking OnInputEnd first keeps a later End from snapping the list again.
        /// </summary>
        public void StopMoving()
        {
            input.End -= OnInputEnd;

            // Nothing is dispatched when the list is still, so calling this repeatedly is
            // harmless.
            if (IsMoving)
            {
                if (IsDragging)
                {
                    input.Stop();
                    DispatchDragEnd();
                }
                if (IsScrolling)
                {
                    input.Stop();
                    scrollTween?.Kill(false);
                    DispatchScrollEnd();
                }
                isFollowingThrownTouch = false;
                DispatchMoveEnd();
            }

            // Re-enables touch propagation that OnMove may have turned off during a drag.
            input.StopTouchEventsPropagation = false;
        }

        /// <summary>
        /// Re-lays out the displayed items from their stored starts before the base layout runs.
        /// </summary>
        public override void UpdateLayout()
        {
            UpdateListLayout();
            DistanceCallback();
            

            base.UpdateLayout();

        }

        /// <summary>
        /// Setting the count to zero through the base property.
        /// </summary>
        public void Clear()
        {
            ItemCount = 0;
        }

        /// <summary>
        /// Positions the list at value without animation or scroll events.
        /// </summary>
        public void SetInitValue(int value)
        {
            DisplayList(value);
        }

        /// <summary>
        /// Informs the list to update item's layout. Only applies to the item being created when setting it up. Do not abuse this.
        /// </summary>
        /// <param name="item">The item whose size will be updated.</param>
        public void UpdateItemSize(DisplayObject item)
        {
            // While Add is running SetItem for this item, only the flag is raised. Add then lays
            // the block out with stored bounds refreshed.
            if (item == itemBeingSet)
            {
                updateItemBeingSetSize = true;
                return;
            }

            int index = GetItemIndex(item);
            if (index == -1) return;

            // Works on the whole block because the items of a block share one main-axis extent.
            var block = GetBlockAt(index);

            // A block that is not the last one and is only partly displayed is skipped, since its
            // bounds cannot be measured as a whole.
            if (index < ItemCount - indexIncrement && block.Length < indexIncrement)
            {
                return;
            }

            // Stored bounds are accepted even if dirty, because they give the block's old start
            // and old trailing edge. Without them, nothing can be compared.
            Flash.Geom.Rectangle originalBlockBounds = GetBlockStoredBounds(index, true);
            if (originalBlockBounds == Flash.Geom.Rectangle.Invalid) return;

            int begginingOfBlock = GetValidFirstBlockItemIndex(index);

            float blockStartingPos = 0;

            if (block != null)
            {
                if (orientation == Orientation.Vertical)
                {
                    blockStartingPos = originalBlockBounds.Top;
                }
                else
                {
                    blockStartingPos = originalBlockBounds.Left;
                }
            }

            // Re-lays the block from its old leading edge, updating the stored bounds, so only the
            // trailing edge moves.
            var newBlockBounds = GetBlockRegionBounds(item, block, blockStartingPos);
            LayThisOut(newBlockBounds, item, block, true);

            var newNewBlockBounds = block.GetAlignmentBounds(holder);

            float offset = 0;

            if (orientation == Orientation.Vertical)
            {
                // Change of the block's trailing edge. For example, if the bottom was 300 and is
                // now 340, the offset is 40.
                offset = newNewBlockBounds.Bottom - originalBlockBounds.Bottom;
            }
            else
            {
                offset = newNewBlockBounds.Right - originalBlockBounds.Right;
            }

            // Pushes every following block by the size change so blocks keep their spacing. The
            // last block has nothing after it.
            if (offset != 0 && begginingOfBlock + indexIncrement < ItemCount)
            {
                OffsetItems(begginingOfBlock + indexIncrement, offset);
            }
        }

        #endregion Methods - Public

        #region Methods - Private/protected

        #region Methods - Private/protected - Draw method, used for debugging

        /// <summary>
        /// Debug view. It dims the holder so the green inner bounds, red outer bounds, white known
        /// content bounds, holder origin and yellow position marker stay visible.
        /// </summary>
        private void DrawBounds()
        {
            holder.Alpha = 0.25f;

            Graphics.Clear();

            Graphics.LineStyle(Color32.Green, 0.5f);
            Graphics.DrawRect(GetInnerBounds());

            Graphics.LineStyle(Color32.Red, 0.5f);
            Graphics.DrawRect(GetOuterBounds());

            Graphics.LineStyle(Color32.White, 3);
            Graphics.DrawRect(GlobalToLocal(holder.LocalToGlobal(boundsTracker.KnownContentBounds)));

            Graphics.LineStyle(Color32.White, 1);
            Graphics.DrawCircle(holder.X, holder.Y, 4);

            Graphics.LineStyle(Color32.Yellow, 1);
            if (orientation == Orientation.Vertical)
            {
                Graphics.DrawCircle(holder.X, Position, 8);
            }
            else
            {
                Graphics.DrawCircle(Position, holder.Y, 8);
            }

            // Scrollbar outline along the viewport's right edge.
            Graphics.DrawRect(LocalViewport.Right - 10, LocalViewport.Top, 10, LocalViewport.Height);

            Graphics.BeginFill(Color32.White);

            // Thumb length is the viewport height scaled by the visible fraction, and its offset
            // is the remaining height scaled by PositionRatio. With a 400 px height, ViewRatio
            // 0.25 and PositionRatio 0.5, the thumb is 100 px long and starts 150 px down.
            var viewPos = LocalViewport.Height * ViewRatio;
            Graphics.DrawRect(LocalViewport.Right - 10, LocalViewport.Top + (LocalViewport.Height - viewPos) * PositionRatio, 10, viewPos);

            Graphics.EndFill();


            // The quarter-scale mini display is created once and found by name afterwards. It
            // takes no mouse input, so it never intercepts touches meant for the list.
            Sprite mini = GetChildByName("debugBoundsMiniDisplay") as Sprite;
            if (mini == null)
            {
                mini = new Sprite();
                mini.MouseChildren = mini.MouseEnabled = false;
                mini.Name = "debugBoundsMiniDisplay";
                mini.ScaleX = mini.ScaleY = 0.25f;

                AddChild(mini);
            }


            boundsTracker.Draw(mini.Graphics);
        }

        #endregion Methods - Private/protected - Draw method, used for debugging

        #region Methods - Private/protected - Getters

        /// <summary>
        /// Gets the index of the item that is currently at first position of the list
        /// </summary>
        /// <returns>The data index.</returns>
        private int GetDataIndex()
        {
            // Chooses the displayed item whose leading edge is closest to the inner bounds'
            // leading edge, then rounds its data index down to the start of its block.
            DisplayObject itemToBeOrigin = null;
            float minDistance = float.MaxValue;

            foreach (DisplayObject item in items)
            {
                var itemBounds = GetItemBoundsInList(item);

                float distance = 0;
                if (orientation == Orientation.Vertical)
                {
                    distance = System.Math.Abs(itemBounds.Top - InnerBounds.Top);
                }
                else
                {
                    distance = System.Math.Abs(itemBounds.Left - InnerBounds.Left);
                }

                if (distance < minDistance)
                {
                    itemToBeOrigin = item;
                    minDistance = distance;
                }
            }

            // List.IndexOf(null) is -1, so with no items displayed this evaluates to
            // firstItemIndex - 1.
            int i = firstItemIndex + items.IndexOf(itemToBeOrigin);

            // Rounds down to a block start. For example, data index 10 with 3 items per block
            // gives 9.
            return i - i % indexIncrement;
        }

        /// <summary>
        /// Gets the position at index.
        /// </summary>
        /// <returns>The position at index.</returns>
        /// <param name="index">Index.</param>
        /// <param name="overshoot">OutOfBounds.</param>
        private float GetPositionAtIndex(int index, out float overshoot)
        {
            // Positions are only defined for block starts, so the index is normalised first.
            index = GetValidFirstBlockItemIndex(index);

            overshoot = 0;
            float position = boundsTracker.GetContentPositionAtIndex(index);
            float trimmedPosition = position;

            // Larger positions lie toward the beginning. The position is clamped into
            // [PositionAtEnd - BoundsStretch, PositionAtBeginning + BoundsStretch], and overshoot
            // records how far the original lay outside that range.
            if (position > boundsTracker.PositionAtBeginning + BoundsStretch)
            {
                position = boundsTracker.PositionAtBeginning + BoundsStretch;
                overshoot = GetOvershootValue(trimmedPosition);
            }
            else if (position < boundsTracker.PositionAtEnd - BoundsStretch)
            {
                position = boundsTracker.PositionAtEnd - BoundsStretch;
                overshoot = GetOvershootValue(trimmedPosition);
            }

            return position;
        }

        /// <summary>
        /// Finds the block at a content position and, during throws, moves one block in the throw
        /// direction once the position has passed the middle of the found item.
        /// </summary>
        private int GetIndexAtPosition(float position, float scrollOffset = 0)
        {
            var index = boundsTracker.GetIndexAtContentPosition(position);

            var bounds = boundsTracker[index];

            if (bounds.IsValid)
            {
                //Need to display the item in the middle
                float offset = 0;

                if (orientation == Orientation.Vertical)
                {
                    // Distance of the item's centre from the negated position. For example, with
                    // top 200 and height 100 the centre is 250, and position -270 gives an offset
                    // of 20.
                    offset = position * -1 - (bounds.Top + bounds.Height * 0.5f);
                }
                else
                {
                    offset = position * -1 - (bounds.Left + bounds.Width * 0.5f);
                }

                // A positive offset with a negative throw moves to the next block, and a negative
                // offset with a positive throw moves to the previous one. The result is not
                // range-checked here.
                if (offset > 0 && scrollOffset < 0)
                {
                    index += indexIncrement;
                }
                else if (offset < 0 && scrollOffset > 0)
                {
                    index -= indexIncrement;
                }
            }

            return index;
        }

        /// <summary>
        /// Returns how far position lies beyond the stretch limits. For example, with a beginning
        /// of 0 and a stretch of 50, position 80 gives 30. Inside the limits it returns 0.
        /// </summary>
        private float GetOvershootValue(float position)
        {
            float overshoot = 0, trimmedPosition = 0;

            if (position > boundsTracker.PositionAtBeginning + BoundsStretch)
            {
                trimmedPosition = boundsTracker.PositionAtBeginning + BoundsStretch;
                overshoot = position - trimmedPosition;
            }
            else if (position < boundsTracker.PositionAtEnd - BoundsStretch)
            {
                trimmedPosition = boundsTracker.PositionAtEnd - BoundsStretch;
                overshoot = position - trimmedPosition;
            }

            return overshoot;
        }

        /// <summary>
        /// Animates toward a content position. ScrollBegin fires only when the list is not already
        /// scrolling, so chained scrolls report one begin.
        /// </summary>
        private void ScrollTo(float position, float durationMsec = float.NaN, Animation.Tween.EaseDelegate ease = null)
        {
            if (!IsScrolling) DispatchScrollBegin();

            if (float.IsNaN(durationMsec))
            {
                durationMsec = AutoScrollDuration;
            }

            // Only one scroll tween runs at a time.
            scrollTween?.Kill(false);

            float toOvershoot = GetOvershootValue(position);

            // When the target is effectively the current position, the list jumps there and
            // finishes at once without creating a tween.
            if (System.Math.Round(position + toOvershoot - Position) == 0 || position == Position)
            {
                Position = boundsTracker.ToRelativePosition(position);
                DispatchScrollEnd();
                DispatchMoveEnd();
                return;
            }

            // If we are already in overshoot, then take that into account while calculating the duration
            if (toOvershoot > 0) // Beyond bottom/right
            {
                // Shortens the duration in proportion to the part of the distance inside the
                // limits. For example, travelling 300 of a 400 px total distance uses 0.75 of the
                // duration.
                durationMsec *= (position - Position) / (position + toOvershoot - Position);
            }
            else if (toOvershoot < 0) // Beyond top/left
            {
                durationMsec *= (position - Position) / (position + toOvershoot - Position);
            }

            // Durations below 33 ms jump straight to the target and let SnapBackToEdges settle any
            // overshoot.
            if (durationMsec < 33)
            {
                Position = boundsTracker.ToRelativePosition(position);
                SnapBackToEdges();
                return;
            }

            // The tween uses the given ease or ScrollEase, and its completion hands over to
            // SnapBackToEdges, so every animated scroll ends with the edge check.
            scrollTween = Tween.To(this, durationMsec, new TweenProperties()
            {
                Ease = ease ?? ScrollEase,
                ToValues = boundsTracker.ToRelativePosition(position),
                OnComplete = SnapBackToEdges
            });
        }

        /// <summary>
        /// Runs when a movement finishes. Content past either edge is brought back to that edge,
        /// otherwise Snap aligns to the current block or the end events are fired. The moving flags
        /// are captured first because killing the tween and stopping input would clear them.
        /// </summary>
        private void SnapBackToEdges(object obj = null)
        {
            bool isMoving = IsMoving;
            bool isScrolling = IsScrolling;
            // Holder positions at or past PositionAtBeginning, or at or before PositionAtEnd,
            // count as outside the normal range. Sitting exactly on an edge takes the quick path
            // below.
            bool isAfterBeginning = HolderPosition >= boundsTracker.PositionAtBeginning;
            bool isBeforeEnd = HolderPosition <= boundsTracker.PositionAtEnd;

            // Out of Range
            if (isAfterBeginning || isBeforeEnd)
            {
                bool closeToStart = isAfterBeginning && HolderPosition - boundsTracker.PositionAtBeginning <= 1;
                bool closeToEnd = isBeforeEnd && boundsTracker.PositionAtEnd - HolderPosition <= 1;

                // All motion sources are stopped before the correction so a throw or tween cannot
                // fight the snap-back.
                scrollTween?.Kill(false);
                isFollowingThrownTouch = false;

                input.End -= OnInputEnd;
                input.Stop();

                float newPosition = isAfterBeginning ? boundsTracker.PositionAtBeginning : boundsTracker.PositionAtEnd;

                // Within 1 px of the edge, the list jumps there and fires the end events using the
                // captured flags.
                if (closeToStart || closeToEnd)
                {
                    Position = boundsTracker.ToRelativePosition(newPosition);

                    if (isMoving)
                    {
                        if (isScrolling)
                        {
                            DispatchScrollEnd();
                        }
                        DispatchMoveEnd();
                    }
                    return;
                }

                // Farther away, the list eases back over AutoScrollDuration, and
                // OnSnapBackComplete fires the end events when the tween completes.
                scrollTween = Tween.To(this, AutoScrollDuration, new TweenProperties()
                {
                    Ease = ScrollEase,
                    ToValues = boundsTracker.ToRelativePosition(newPosition),
                    OnComplete = OnSnapBackComplete
                });
            }
            else
            {
                // Snap turns the end of a move into a scroll to the block nearest the leading
                // edge. That scroll's own completion returns here and then fires the end events.
                if (Snap)
                {
                    ScrollTo(GetDataIndex());
                    return;
                }

                if (IsMoving)
                {
                    if (IsScrolling)
                    {
                        DispatchScrollEnd();
                    }
                    DispatchMoveEnd();
                }
            }
        }

        /// <summary>
        /// Tween completion for the snap-back. End events fire only if a movement is still reported
        /// at that point.
        /// </summary>
        private void OnSnapBackComplete(object obj)
        {
            if (IsMoving)
            {
                if (IsScrolling)
                {
                    DispatchScrollEnd();
                }
                DispatchMoveEnd();
            }
        }

        /// <summary>
        /// Gets a valid index value.
        /// The list can only use indexes that are a multiple of the blocks that it has.
        /// </summary>
        /// <returns>The valid index.</returns>
        private int GetValidFirstBlockItemIndex(int index)
        {
            // Caps the index at the last item, then rounds it down to a block start. For example,
            // ItemCount 10 with 3 items per block turns 12 into 9 and 7 into 6. Negative values
            // keep their sign, so -4 becomes -3.
            if (index >= ItemCount)
            {
                index = ItemCount - 1;
            }

            index -= index % indexIncrement;

            return index;
        }

        /// <summary>
        /// Returns the displayed items of the block that contains index, in data order. It returns
        /// null when the block holds no data items, and the array is shorter when some members are
        /// not displayed.
        /// </summary>
        private DisplayObject[] GetBlockAt(int index)
        {
            int firstItem = GetValidFirstBlockItemIndex(index);
            // The last block can be partial. For example, 10 items in blocks of 3 give a final
            // block of one item.
            int blocksAmount = System.Math.Min(indexIncrement, itemCount - firstItem);

            DisplayObject[] objects = null;
            bool containsNull = false;

            if (blocksAmount > 0)
            {
                objects = new DisplayObject[blocksAmount];
                for (int i = 0, n = blocksAmount; i < n; i++)
                {
                    if (GetItemByDataIndex(firstItem + i) != null)
                    {
                        objects[i] = GetItemByDataIndex(firstItem + i);
                    }
                    else
                    {
                        containsNull = true;
                    }
                }
            }

            if (containsNull)
            {
                return objects.Where(o => o != null).ToArray();
            }

            return objects;
        }

        /// <summary>
        /// Union of the tracker's stored bounds for the items of a block. It returns Invalid as
        /// soon as any member has no stored bounds, and evenIfDirty allows bounds flagged for
        /// remeasuring.
        /// </summary>
        private Flash.Geom.Rectangle GetBlockStoredBounds(int index, bool evenIfDirty = false)
        {
            int firstItem = GetValidFirstBlockItemIndex(index);
            int blocksAmount = System.Math.Min(indexIncrement, itemCount - firstItem);

            Flash.Geom.Rectangle restrictionBounds = Flash.Geom.Rectangle.Invalid;

            if (blocksAmount > 0)
            {
                // Get region boundaries
                Flash.Geom.Rectangle storedBounds;
                for (int i = 0, n = blocksAmount; i < n; i++)
                {
                    storedBounds = boundsTracker.GetAtIndex(firstItem + i, evenIfDirty);
                    if (storedBounds != Flash.Geom.Rectangle.Invalid)
                    {
                        restrictionBounds.Left = System.Math.Min(storedBounds.Left, restrictionBounds.Left);
                        restrictionBounds.Top = System.Math.Min(storedBounds.Top, restrictionBounds.Top);
                        restrictionBounds.Right = System.Math.Max(storedBounds.Right, restrictionBounds.Right);
                        restrictionBounds.Bottom = System.Math.Max(storedBounds.Bottom, restrictionBounds.Bottom);
                    }
                    else
                    {
                        return Flash.Geom.Rectangle.Invalid;
                    }
                }
            }

            return restrictionBounds;
        }

        /// <summary>
        /// Restores each item's laid-out matrix, then asks the ItemDistance handler to reshape it.
        /// Because of the restore, handler effects never accumulate across calls.
        /// </summary>
        private void DistanceCallback(float offset = 0)
        {
            if (ItemDistance == null) return;

            for (int i = 0, n = items.Count; i < n; i++)
            {
                DisplayObject item = items[i];
                item.Matrix = itemsMatrices[i];

                float displace;
                ItemDistance?.Invoke(item, GetItemDistance(item, out displace), displace, offset);
            }
        }

        /// <summary>
        /// Gives 0 for items overlapping the inner bounds. Before the inner bounds the ratio runs
        /// from 0 at the inner edge to -1 at the outer edge, and after them from 0 to 1.
        /// pixelsValue receives the gap to the inner bounds.
        /// </summary>
        private float GetItemDistance(DisplayObject displayObject, out float pixelsValue)
        {
            Flash.Geom.Rectangle displayObjectBounds = GetItemBoundsInList(displayObject);
            pixelsValue = 0;

            if (orientation == Orientation.Vertical)
            {
                if (displayObjectBounds.Bottom < InnerBounds.Top)
                {
                    pixelsValue = InnerBounds.Top - displayObjectBounds.Bottom;
                    // For example, with inner top 100, outer top 0 and item bottom 50, the result
                    // is -(1 + 50 / -100) = -0.5.
                    return -(1f + (displayObjectBounds.Bottom - OuterBounds.Top) / (OuterBounds.Top - InnerBounds.Top));
                }

                if (displayObjectBounds.Top > InnerBounds.Bottom)
                {
                    pixelsValue = displayObjectBounds.Top - InnerBounds.Bottom;
                    // For example, with inner bottom 500, outer bottom 600 and item top 550, the
                    // result is 50 / 100 = 0.5.
                    return (displayObjectBounds.Top - InnerBounds.Bottom) / (OuterBounds.Bottom - InnerBounds.Bottom);
                }
            }
            else
            {
                if (displayObjectBounds.Right < InnerBounds.Left)
                {
                    pixelsValue = InnerBounds.Left - displayObjectBounds.Right;
                    return -(1f + (displayObjectBounds.Right - OuterBounds.Left) / (OuterBounds.Left - InnerBounds.Left));
                }

                if (displayObjectBounds.Left > InnerBounds.Right)
                {
                    pixelsValue = displayObjectBounds.Left - InnerBounds.Right;
                    return (displayObjectBounds.Left - InnerBounds.Right) / (OuterBounds.Right - InnerBounds.Right);
                }
            }

            return 0;
        }
        #endregion Methods - Private/protected - Getters

        #region Methods - Private/protected - Setters

        /// <summary>
        /// Derives orientation, block size and block spacing from the layout. It detaches the
        /// layout from any container, since the list positions its items itself.
        /// </summary>
        private void SetLayoutProperties()
        {
            layout = Layout as UILayout;
            if (layout == null) return;

            if (layout.Container != null)
            {
                layout.Container = null;
            }

            System.Type layoutType = layout.GetType();
            float cellRatio = 1f;
            blocksSpacing = 0;

            // Unset anchors default to left and top, which LayThisOut then uses to place items.
            if (layout.HAnchor == HorizontalAnchor.None)
            {
                layout.HAnchor = HorizontalAnchor.Left;
            }

            if (layout.VAnchor == VerticalAnchor.None)
            {
                layout.VAnchor = VerticalAnchor.Top;
            }

            // Exact type checks, so only these layout classes are accepted, and a grid's own
            // orientation decides the main axis.
            if (layoutType == typeof(HorizontalLayout) || layoutType == typeof(GridLayout) && ((GridLayout)layout).Orientation == GridLayout.GridLayoutOrientation.Horizontal)
            {
                orientation = Orientation.Horizontal;
                boundsTracker.MainOrientation = Orientation.Horizontal;
                blocksSpacing = layout.HSpacing;

                if (layoutType == typeof(GridLayout))
                {
                    var gridLayout = (GridLayout)layout;
                    // A cell size above 1 is read as pixels relative to the inner bounds'
                    // cross-axis size. Otherwise it is read as a fraction, and 0 is replaced by 1,
                    // which gives single-item blocks.
                    if (gridLayout.CellHeight > 1)
                    {
                        cellRatio = gridLayout.CellHeight / GetInnerBounds(holder).Height;
                    }
                    else
                    {
                        if (gridLayout.CellHeight == 0) gridLayout.CellHeight = 1;
                        cellRatio = gridLayout.CellHeight;
                    }
                }
            }
            else if (layoutType == typeof(VerticalLayout) || layoutType == typeof(GridLayout) && ((GridLayout)layout).Orientation == GridLayout.GridLayoutOrientation.Vertical)
            {
                orientation = Orientation.Vertical;
                boundsTracker.MainOrientation = Orientation.Vertical;
                blocksSpacing = layout.VSpacing;

                if (layoutType == typeof(GridLayout))
                {
                    var gridLayout = (GridLayout)layout;
                    if (gridLayout.CellWidth > 1)
                    {
                        cellRatio = gridLayout.CellWidth / GetInnerBounds(holder).Width;
                    }
                    else
                    {
                        if (gridLayout.CellWidth == 0) gridLayout.CellWidth = 1;
                        cellRatio = gridLayout.CellWidth;
                    }
                }
            }
            else
            {
                // Any other layout is rejected because blocks and orientation could not be
                // derived.
                throw new NotSupportedException(string.Format("Layout of type {0} is not supported in {1}.", layout.GetType(), GetType()));
            }

            // The detector only reports movement along the list's main axis.
            input.LockXAxis = orientation == Orientation.Vertical;
            input.LockYAxis = orientation == Orientation.Horizontal;

            // Items per block is the rounded inverse of the cell ratio, at least 1. For example, a
            // 200 px cell in 600 px inner bounds gives a ratio of 1/3 and 3 items per block, and a
            // ratio of 0.25 gives 4.
            indexIncrement = System.Math.Max((int)System.Math.Round(1f / cellRatio), 1);
            boundsTracker.BoundsPerGroup = indexIncrement;
            boundsTracker.MainOrientationBoundsSpacing = blocksSpacing;
        }

        /// <summary>
        /// Re-lays every displayed block from its stored leading edge, or from 0 when none is
        /// stored, and refreshes the stored bounds. Matrices are restored first so handler effects
        /// do not distort the measurements.
        /// </summary>
        private void UpdateListLayout()
        {
            ResetMatrices();
            boundsTracker.FlagDirty();

            for (int index = firstItemIndex; index < firstItemIndex + items.Count; index += indexIncrement)
            {
                var block = GetBlockAt(index);

                float blockStartingPos = 0;
                var storedBlockBounds = GetBlockStoredBounds(index, true);
                if (storedBlockBounds != Flash.Geom.Rectangle.Invalid)
                {
                    blockStartingPos = storedBlockBounds.GetMinEdge(orientation);
                }

                var blockBounds = GetBlockRegionBounds(null, block, blockStartingPos);
                LayThisOut(blockBounds, null, block, true);
            }
        }

        /// <summary>
        /// Unhooks every handler from the old detector before hooking the new one, so events from a
        /// replaced detector no longer reach the list. End is hooked only during throws.
        /// </summary>
        private void SetInput(GestureDetector value)
        {
            if (input == value) return;

            if (input != null)
            {
                input.Target = null;
                input.Begin -= OnStartDrag;
                input.Update -= OnMove;
                input.Throw -= OnStartThrow;
                input.End -= OnInputEnd;
                input.Swipe -= OnSwipe;
                Mouse.InputReceived -= MouseScroll;
            }

            input = value;

            if (input != null)
            {
                input.Target = this;
                input.Begin += OnStartDrag;
                input.Update += OnMove;
                input.Throw += OnStartThrow;
                input.Swipe += OnSwipe;
                Mouse.InputReceived += MouseScroll;
            }
        }

        /// <summary>
        /// The tracker's view bounds always mirror the inner bounds.
        /// </summary>
        private void SetInnerBounds(Flash.Geom.Rectangle value)
        {
            if (innerBounds == value) return;

            Flash.Geom.Rectangle previousBounds = innerBounds;
            innerBounds = boundsTracker.ViewBounds = value;

            // After the first assignment, a move of the leading edge shifts the items' stored
            // positions by the offset and the holder by the opposite amount, and then the items
            // are laid out again.
            if (previousBounds != Flash.Geom.Rectangle.Invalid)
            {
                float offset = orientation == Orientation.Vertical ? value.Top - previousBounds.Top : value.Left - previousBounds.Left;

                if (offset != 0)
                {
                    HolderPosition -= offset;
                    OffsetItems(0, offset, false);
                }

                UpdateListLayout();
                DistanceCallback();
            }
        }

        private void SetOuterBounds(Flash.Geom.Rectangle value)
        {
            // The tracker receives the same outer bounds used for adding and trimming.
            if (value == outerBounds) return;

            Flash.Geom.Rectangle previousBounds = OuterBounds;
            boundsTracker.OutBounds = outerBounds = value;

            // On the first assignment there is no previous edge to compare against, so both ends
            // are trimmed and then both are filled.
            if (previousBounds == Flash.Geom.Rectangle.Invalid)
            {
                TrimFromBeginning();
                TrimFromEnd();
                AddToBeginning();
                AddToEnd();
                return;
            }

            // Outer bounds whose leading edge moved outward get more items at the beginning, and
            // an edge that moved inward trims items there. The trailing edge is handled the same
            // way below.
            if (value.GetMinEdge(orientation) < previousBounds.GetMinEdge(orientation))
            {
                AddToBeginning();
            }
            else if (value.GetMinEdge(orientation) > previousBounds.GetMinEdge(orientation))
            {
                TrimFromBeginning();
            }

            if (value.GetMaxEdge(orientation) > previousBounds.GetMaxEdge(orientation))
            {
                AddToEnd();
            }
            else if (value.GetMaxEdge(orientation) < previousBounds.GetMaxEdge(orientation))
            {
                TrimFromEnd();
            }
        }

        /// <summary>
        /// Places a new item at the front or back of items, itemsMatrices and the holder's children
        /// together, so the three stay in data order. A prepend decrements firstItemIndex
        /// beforehand, which makes its index compare below the end.
        /// </summary>
        protected override internal void AddItem(DisplayObject item, int index)
        {
            if (index < firstItemIndex + items.Count)
            {
                items.Insert(0, item);
                itemsMatrices.Insert(0, item.Matrix);
                holder.AddChildAt(item, 0);
            }
            else
            {
                items.Add(item);
                itemsMatrices.Add(item.Matrix);
                holder.AddChild(item);
            }
        }

        /// <summary>
        /// Fills in whichever of the item or its data index is missing. The item's laid-out matrix
        /// is restored before the base class takes it, and the matching itemsMatrices entry is
        /// removed afterwards.
        /// </summary>
        protected override internal void RemoveItem(DisplayObject item, int itemIndex = -1)
        {
            if (itemIndex == -1)
            {
                itemIndex = GetItemIndex(item);
            }
            else if (item == null)
            {
                item = GetItemByDataIndex(itemIndex);
            }

            // The list position has to be read before base.RemoveItem takes the item out of items.
            int index = items.IndexOf(item);
            item.Matrix = itemsMatrices[index];

            base.RemoveItem(item, itemIndex);

            itemsMatrices.RemoveAt(index);
        }

        /// <summary>
        /// Builds the layout rectangle for an item or block. The cross axis spans the inner bounds
        /// in holder space, and the main axis starts at startingPos with the content's size. For
        /// backward placement it ends there instead, so a 120 px vertical block at 400 spans 281 to
        /// 401.
        /// </summary>
        private Flash.Geom.Rectangle GetBlockRegionBounds(
            DisplayObject obj = null,
            DisplayObject[] objs = null,
            float startingPos = 0,
            bool toBeginning = false
        )
        {
            Flash.Geom.Rectangle restrictionBounds = GetInnerBounds(holder);

            if (orientation == Orientation.Vertical)
            {
                if (toBeginning)
                {
                    restrictionBounds.Bottom = startingPos + 1;
                    if (objs != null)
                        restrictionBounds.Top = restrictionBounds.Bottom - objs.GetAlignmentBounds().Height;
                    else
                        restrictionBounds.Top = restrictionBounds.Bottom - obj.GetAlignmentBounds().Height;
                }
                else
                {
                    restrictionBounds.Top = startingPos;
                    if (objs != null)
                        restrictionBounds.Height = objs.GetAlignmentBounds().Height;
                    else
                        restrictionBounds.Height = obj.GetAlignmentBounds().Height;
                }
            }
            else
            {
                if (toBeginning)
                {
                    restrictionBounds.Right = startingPos;
                    if (objs != null)
                        restrictionBounds.Left = restrictionBounds.Right - objs.GetAlignmentBounds().Width;
                    else
                        restrictionBounds.Left = restrictionBounds.Right - obj.GetAlignmentBounds().Width;
                }
                else
                {
                    restrictionBounds.Left = startingPos;
                    if (objs != null)
                        restrictionBounds.Width = objs.GetAlignmentBounds().Width;
                    else
                        restrictionBounds.Width = obj.GetAlignmentBounds().Width;
                }
            }

            return restrictionBounds;
        }

        /// <summary>
        /// Adds a block (or a single item) at the beginning or at the end of the list
        /// </summary>
        /// <returns>The last item index</returns>
        private int Add(bool toBeginning = false)
        {
            // A nested call made while the list is being altered returns at once without adding.
            if (isAlteringList) return firstItemIndex;
            isAlteringList = true;

            DisplayObject item = null;
            // Prepending starts one block before the first displayed item, and appending starts
            // right after the last one.
            int index = toBeginning ? firstItemIndex - indexIncrement : firstItemIndex + items.Count;

            int nextItemIndex = index;
            bool isSizeSet = false;

            while (CanAdd(toBeginning, index))
            {
                // Matrices are restored once, before the first measurement, so content edges come
                // from laid-out transforms.
                if (!isSizeSet)
                {
                    ResetMatrices();
                    isSizeSet = true;
                }

                // Backward filling creates items from the one just before firstItemIndex downward.
                if (toBeginning)
                    index = firstItemIndex - 1;

                // The new block starts at the current content edge in holder space, one block
                // spacing away. The spacing is skipped when appending to an empty list, so the
                // first block starts at the inner bounds' edge.
                float startingPos = toBeginning ? GetVisibleContentMinEdge(holder) : GetVisibleContentMaxEdge(holder);
                float positionModifier = toBeginning ? -blocksSpacing : blocksSpacing;

                if (items.Count > 0 | toBeginning)
                    startingPos += positionModifier;
                
                DisplayObject[] objects = null;

                // Prepended blocks are always full. Appended blocks shrink to the data left, so 10
                // items in blocks of 3 end with a single-item block.
                int blocksAmount = toBeginning ? indexIncrement : System.Math.Min(indexIncrement, itemCount - index);

                // A single-item block is laid out through the single-item path, so no array is
                // needed.
                if (blocksAmount > 1)
                    objects = new DisplayObject[blocksAmount];

                int mod = toBeginning ? -1 : 1;

                for (nextItemIndex = index; (toBeginning && nextItemIndex > index - blocksAmount) || (!toBeginning && nextItemIndex < index + blocksAmount); nextItemIndex += mod)
                {
                    item = AddDisplayItem(nextItemIndex);
                    item.X = 0;
                    item.Y = 0f;

                    if (toBeginning)
                    {
                        // Decrementing before AddItem lets AddItem see the index as before the end
                        // and insert it at the front.
                        firstItemIndex--;
                    }

                    AddItem(item, nextItemIndex);

                    isAlteringList = true;
                    
                    // Marks the item so an UpdateItemSize call made during SetItem only raises
                    // updateItemBeingSetSize.
                    itemBeingSet = item;
                    SetItem(item, nextItemIndex);
                    itemBeingSet = null;

                    isAlteringList = false;

                    if (objects != null)
                    {
                        if (toBeginning)
                        {
                            // Backward creation fills the array from its end so it stays in data
                            // order. With index 8 and 3 per block, items 8, 7 and 6 land in slots
                            // 2, 1 and 0.
                            objects[blocksAmount - (index - nextItemIndex) - 1] = item;
                        }
                        else
                        {
                            objects[nextItemIndex - index] = item;
                        }
                    }
                }

                Flash.Geom.Rectangle newBlockBounds;

                if (objects != null)
                {
                    newBlockBounds = GetBlockRegionBounds(null, objects, startingPos, toBeginning);
                    // Stored bounds are refreshed only if the item asked for a size update during
                    // SetItem. Otherwise cached positions are reused where present.
                    LayThisOut(newBlockBounds, null, objects, updateItemBeingSetSize, toBeginning);
                }
                else
                {
                    newBlockBounds = GetBlockRegionBounds(item, null, startingPos, toBeginning);
                    LayThisOut(newBlockBounds, item, null, updateItemBeingSetSize);
                }
                
                updateItemBeingSetSize = false;

                if (DebugMode)
                {
                    holder.Graphics.Clear();
                }

                // Next block to try: before the new first item, or after the new last one.
                index = toBeginning ? firstItemIndex - blocksAmount : firstItemIndex + items.Count;

                if (DebugMode)
                {
                    DrawBounds();

                    holder.Graphics.Clear();
                    holder.Graphics.LineStyle(Color32.Yellow, 0.25f);
                    holder.Graphics.DrawRect(newBlockBounds.X + 1f, newBlockBounds.Y + 1f, newBlockBounds.Width - 2f, newBlockBounds.Height - 2f);
                }
            }

            isAlteringList = false;

            // Returns the last data index the inner loop reached.
            return nextItemIndex;
        }

        /// <summary>
        /// Adds the block/item to the beginning of the list if there is vacancy 
        /// </summary>
        /// <returns>The last item index</returns>
        private int AddToBeginning()
        {
            return Add(true);
        }

        /// <summary>
        /// Adds the block/item to the end of the list if there is vacancy. 
        /// </summary>
        /// <returns>The last item index</returns>
        private int AddToEnd()
        {
            return Add();
        }

        /// <summary>
        /// There is room at the beginning while data remains before index 0 and the content's
        /// leading edge is still inside the outer bounds. The end is handled the same way against
        /// the data count and the outer trailing edge.
        /// </summary>
        private bool CanAdd(bool toBeginning, int index)
        {
            if (toBeginning)
            {
                return index >= 0 && GetVisibleContentMinEdge() > GetOuterBounds().GetMinEdge(orientation);
            }
            return index < itemCount && GetVisibleContentMaxEdge() < GetOuterBounds().GetMaxEdge(orientation);
        }

        private bool CanAddToBeginning(int index)
        {
            return CanAdd(true, index);
        }
        
        private bool CanAddToEnd(int index)
        {
            return CanAdd(false, index);
        }

        /// <summary>
        /// If the content moves past its outer limit at the beginning, start trimming items
        /// </summary>
        private void TrimFromBeginning()
        {
            // Removes whole blocks from the front while the item checked does not fit the outer
            // bounds. firstItemIndex is advanced before each removal, and the old value is passed
            // as the removed item's data index.
            if (isAlteringList) return;
            isAlteringList = true;

            for (int i = 0; i < items.Count; i = 1)
            {
                if (boundsTracker.BoundsFits(GetItemBoundsInList(items[i]), GetOuterBounds())) break;

                if (DebugMode)
                {
                    holder.Graphics.Clear();
                }

                for (int j = 0, k = System.Math.Min(indexIncrement, items.Count); j < k && j < items.Count; j++)
                {
                    firstItemIndex++;
                    RemoveItem(items[0], firstItemIndex - 1);
                }
            }

            isAlteringList = false;
        }

        /// <summary>
        /// If the content moves past its outer limit at the end, start trimming items
        /// </summary>
        private void TrimFromEnd()
        {
            // Removes blocks from the back while the last displayed item does not fit the outer
            // bounds.
            if (isAlteringList) return;
            isAlteringList = true;

            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (boundsTracker.BoundsFits(GetItemBoundsInList(items[i]), GetOuterBounds())) break;

                if (DebugMode)
                {
                    holder.Graphics.Clear();
                }

                // The first removal takes the partial final block. For example, with items ending
                // at data index 10 and 3 per block, only item 9 goes. Later removals take full
                // blocks.
                int amountToTrim = (firstItemIndex + items.Count) % indexIncrement;

                if (amountToTrim == 0) amountToTrim = indexIncrement;

                for (int j = 0; j < amountToTrim; j++)
                {
                    if (items.Count > 0) RemoveItem(items[items.Count - 1], -1);
                }

                // Re-checks the new last item after each removal.
                i = items.Count - 1;
            }

            isAlteringList = false;
        }

        /// <summary>
        /// Walks the holder's children backward so removing one does not shift the ones still to be
        /// visited. RemoveItem looks up each data index.
        /// </summary>
        private void ClearItems()
        {
            for (int i = holder.NumChildren - 1; i >= 0; i--)
            {
                RemoveItem(holder.GetChildAt(i), -1);
            }
        }

        /// <summary>
        /// Positions an item or block inside bounds and records the result. Cached positions are
        /// reused when every member has one, and after fresh placement the gap to the neighbouring
        /// block is corrected to blocksSpacing.
        /// </summary>
        private void LayThisOut(
            Flash.Geom.Rectangle bounds,
            DisplayObject obj = null,
            DisplayObject[] objs = null,
            bool updateStoredBounds = false,
            bool backward = false
        )
        {
            bool cachedUsed = true;
            if (objs != null)
            {
                foreach (var o in objs)
                {
                    int index = GetItemIndex(o);
                    if (boundsTracker.HasCachedPositionAtIndex(index))
                    {
                        o.Translation = boundsTracker.GetCachedPositionAtIndex(index);
                    }
                    else
                    {
                        cachedUsed = false;
                        break;
                    }
                }
                // Fresh placement spreads the block's items across the cross axis with the
                // layout's anchor and spacing, then positions the group on the main axis within
                // bounds.
                if (!cachedUsed || updateStoredBounds)
                {
                    objs.Distribute(bounds, orientation == Orientation.Horizontal ? layout?.VAnchor ?? VerticalAnchor.Center : VerticalAnchor.None, layout?.VSpacing ?? 0, alwaysUseSpacing: false, orientation == Orientation.Vertical ? layout?.HAnchor ?? HorizontalAnchor.Center : HorizontalAnchor.None, layout?.HSpacing ?? 0, false);
                    objs.PositionRelativeTo(bounds, orientation == Orientation.Vertical ? layout?.VAnchor ?? VerticalAnchor.Center : VerticalAnchor.None, 0, keepInsideInnerSpace: true, orientation == Orientation.Horizontal ? layout?.HAnchor ?? HorizontalAnchor.Center : HorizontalAnchor.None, 0, true);
                }

                // Backward blocks are stored last item first, matching the order in which they
                // were created.
                if (backward)
                {
                    for (int i = objs.Length - 1; i > -1; i--)
                    {
                        StoreItemTransform(objs[i]);
                    }
                }
                else
                {
                    for (int i = 0, n = objs.Length; i < n; i++)
                    {
                        StoreItemTransform(objs[i]);
                    }
                }

                // Only freshly placed blocks after the first block get a gap check against the
                // neighbour before them, or after them when placing backward.
                if (!cachedUsed)
                {
                    int itemIndex = GetItemIndex(objs[0]);

                    if (cachedUsed != boundsTracker.HasCachedPositionAtIndex(itemIndex) && itemIndex >= indexIncrement)
                    {
                        float offset = 0;
                        var storedBlockBounds = GetBlockStoredBounds(itemIndex);
                        var storedBlockBounds2 = backward ? GetBlockStoredBounds(itemIndex + indexIncrement) : GetBlockStoredBounds(itemIndex - indexIncrement);

                        if (storedBlockBounds == Flash.Geom.Rectangle.Invalid || storedBlockBounds2 == Flash.Geom.Rectangle.Invalid) return;

                        if (orientation == Orientation.Vertical)
                        {
                            offset = storedBlockBounds.Top - storedBlockBounds2.Bottom;
                        }
                        else
                        {
                            offset = storedBlockBounds.Left - storedBlockBounds2.Right;
                        }
                        // Correction toward the configured spacing. For example, spacing 10 with a
                        // measured gap of 5 gives a diff of 5, so later items move 5 px and the
                        // holder moves -5 px to keep the view still.
                        float diff = blocksSpacing - offset;

                        if (System.Math.Round(diff) != 0)
                        {
                            OffsetItems(itemIndex, diff);
                            HolderPosition -= diff;
                        }
                    }
                }
            }
            else if (obj != null)
            {
                // A single item reuses its cached translation when there is one. Otherwise it is
                // anchored within bounds using the layout's anchors, or centred when there is no
                // layout.
                int index = GetItemIndex(obj);
                cachedUsed = boundsTracker.HasCachedPositionAtIndex(index);
                if (cachedUsed)
                {
                    obj.Translation = boundsTracker.GetCachedPositionAtIndex(index);
                }
                else
                {
                    obj.PositionRelativeTo(bounds, layout?.VAnchor ?? VerticalAnchor.Center, 0, keepInsideInnerSpace: true, layout?.HAnchor ?? HorizontalAnchor.Center, 0, true);
                }
                StoreItemTransform(obj);

                // A newly cached item that follows a cached neighbour has its gap to that
                // neighbour corrected the same way as blocks.
                if (cachedUsed != boundsTracker.HasCachedPositionAtIndex(index) && index > 0 && boundsTracker.HasCachedPositionAtIndex(index - 1))
                {
                    float offset = 0;

                    if (orientation == Orientation.Vertical)
                    {
                        offset = boundsTracker[index].Top - boundsTracker[index - 1].Bottom;
                    }
                    else
                    {
                        offset = boundsTracker[index].Left - boundsTracker[index - 1].Right;
                    }

                    float diff = blocksSpacing - offset;
                    if (System.Math.Round(diff) != 0)
                    {
                        OffsetItems(index, diff);
                        HolderPosition -= diff;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the content along the main axis by offset pixels, limited by the stretch borders,
        /// then adds and trims items. When onlyEvaluateSizes is true, callbacks and events are
        /// suppressed.
        /// </summary>
        private void MoveBy(float offset, bool onlyEvaluateSizes = false)
        {
            int previousDataIndex = dataIndex;

            // Offsets larger than the view are split into view-sized steps so items get created
            // and trimmed along the way. For example, view 500 and offset -1200 gives steps of
            // -500 and -500, then -200 in the main pass.
            while (System.Math.Abs(offset) > boundsTracker.ViewSize)
            {
                float step = boundsTracker.ViewSize;
                if (offset < 0)
                {
                    step *= -1;
                }

                MoveBy(step, true);
                offset -= step;
            }

            float previousX = holder.X;
            float previousY = holder.Y;
            float outOfBoundsOffset = 0;

            if (offset != 0)
            {
                var moveVector = new Vector2(orientation == Orientation.Vertical ? 0 : offset, orientation == Orientation.Vertical ? offset : 0);
                Flash.Geom.Rectangle contentBounds = boundsTracker.OffsettedContentBounds;

                // Limits the move so content may pass its edges only by the stretch borders.
                moveVector = contentBounds.KeepInScrollingArea(boundsTracker.ViewBounds, moveVector, stretchBorders, HorizontalAnchor.None, VerticalAnchor.None);
                offset = orientation == Orientation.Vertical ? moveVector.Y : moveVector.X;

                // The out-of-bounds amount is only computed when something uses it: a scroll in
                // progress or an OutOfBounds handler.
                if (IsScrolling || OutOfBounds != null)
                {
                    Vector2 outOfBoundsVector = contentBounds.GoingOutOfBounds(boundsTracker.ViewBounds, moveVector);
                    outOfBoundsOffset = orientation == Orientation.Vertical ? outOfBoundsVector.Y : outOfBoundsVector.X;
                }
            }

            // Tweens and thrown scrolls that would leave the bounds stop at the edge and snap
            // back, so only drags stretch the content.
            if (IsScrolling && outOfBoundsOffset != 0)
            {
                if (outOfBoundsOffset < 0 && HolderPosition > boundsTracker.PositionAtEnd)
                {
                    HolderPosition = boundsTracker.PositionAtEnd;
                }
                else if (outOfBoundsOffset > 0 && HolderPosition < boundsTracker.PositionAtBeginning)
                {
                    HolderPosition = boundsTracker.PositionAtBeginning;
                }

                SnapBackToEdges();
                return;
            }

            HolderPosition += offset;

            // Content moving toward the start reveals space at the end, so items are appended
            // there and removed from the front. The reverse applies for positive moves.
            if (offset < 0)
            {
                AddToEnd();
                TrimFromBeginning();
            }
            else if (offset > 0)
            {
                AddToBeginning();
                TrimFromEnd();
            }

            if (!onlyEvaluateSizes)
            {
                if (offset != 0 && ItemDistance != null)
                {
                    DistanceCallback(offset);
                }

                if (outOfBoundsOffset != 0)
                {
                    OutOfBounds?.Invoke(this, outOfBoundsOffset);
                }
            }

            // The data index is updated even during the split steps, while the change and move
            // events fire only for the main pass.
            dataIndex = GetDataIndex();

            if (!onlyEvaluateSizes)
            {
                if (Move != null || MoveOffset != null)
                {
                    // Move and MoveOffset fire only if the holder actually moved, and they carry
                    // the per-axis deltas.
                    if (holder.X - previousX != 0 || holder.Y - previousY != 0)
                    {
                        DispatchMove(float.NaN, float.NaN, holder.X - previousX, holder.Y - previousY);
                    }
                }

                this.TriggerChange<int>(previousDataIndex, dataIndex);

                if (DebugMode)
                {
                    DrawBounds();
                }
            }
        }

        /// <summary>
        /// Shifts the stored bounds from fromIndex onward, along with the laid-out matrices of
        /// displayed items from there. Then it adds or trims at the end to match the new content
        /// extent.
        /// </summary>
        private void OffsetItems(int fromIndex, float offset, bool applyDistance = true)
        {
            boundsTracker.OffsetFromIndex(fromIndex, offset);

            if (fromIndex < firstItemIndex) fromIndex = firstItemIndex;

            // fromIndex was clamped above, so the loop starts at the first affected displayed
            // item, or at items[0] when the shift begins before the displayed range.
            for (int i = fromIndex - firstItemIndex, n = itemsMatrices.Count(); i < n; i++)
            {
                var matrix = itemsMatrices[i];
                matrix *= Flash.Geom.Matrix.TranslationMatrix(new Vector3(orientation == Orientation.Vertical ? 0 : offset, orientation == Orientation.Vertical ? offset : 0, 0));
                itemsMatrices[i] = matrix;

                // With an ItemDistance handler and applyDistance set, the DistanceCallback call
                // below applies the matrices instead.
                if (ItemDistance == null || !applyDistance) items[i].Matrix = matrix;
            }

            // Content pushed toward the end may now pass the outer bounds there, and content
            // pulled back leaves room to fill.
            if (offset > 0)
            {
                TrimFromEnd();
            }
            else if (offset < 0)
            {
                AddToEnd();
            }

            if (applyDistance) DistanceCallback();
        }

        /// <summary>
        /// Records an item's current matrix in itemsMatrices, and its holder-space bounds and
        /// translation in the tracker under its data index.
        /// </summary>
        private void StoreItemTransform(DisplayObject item)
        {
            int index = items.IndexOf(item);
            itemsMatrices[index] = item.Matrix;

            int dataIndex = GetItemIndex(item);
            boundsTracker[dataIndex] = item.GetAlignmentBounds(holder);
            boundsTracker.SetCachedPositionAtIndex(dataIndex, item.Translation);
        }

        /// <summary>
        /// Sets all the items' transform.
        /// </summary>
        private void ResetMatrices()
        {
            // Puts back each item's laid-out matrix, undoing changes made by ItemDistance
            // handlers.
            foreach (var item in items)
            {
                item.Matrix = itemsMatrices[items.IndexOf(item)];
            }
        }

        #endregion Methods - Private/protected - Setters

        #region Methods - Private/protected - Getters and Setters

        /// <summary>
        /// Stored holder-space bounds shifted by the holder's main-axis position give the item's
        /// bounds in list space without reading its live transform, which a handler may have
        /// changed.
        /// </summary>
        private Flash.Geom.Rectangle GetItemBoundsInList(DisplayObject item)
        {
            Flash.Geom.Rectangle bounds = boundsTracker[GetItemIndex(item)];

            // Fallback for OutOfBounds
            if (bounds == Flash.Geom.Rectangle.Invalid) return item.GetAlignmentBounds(this);

            if (orientation == Orientation.Vertical)
            {
                bounds.Y += HolderPosition;
            }
            else
            {
                bounds.X += HolderPosition;
            }

            return bounds;
        }

        /// <summary>
        /// Falls back from the inner bounds to the outer bounds, then the anchor bounds, then the
        /// viewport, then a 600 by 600 rectangle. An invalid InnerBounds is assigned the fallback,
        /// which also sets the tracker's view bounds.
        /// </summary>
        private Flash.Geom.Rectangle GetInnerBounds(DisplayObject scope = null)
        {
            Flash.Geom.Rectangle restrictionBounds =
                InnerBounds.IsValid ? InnerBounds : OuterBounds.IsValid ? OuterBounds : AnchorBounds.IsValid ? AnchorBounds : LocalViewport.IsValid ? LocalViewport : new Flash.Geom.Rectangle(0, 0, 600, 600);

            if (!InnerBounds.IsValid)
                InnerBounds = restrictionBounds;

            if (scope == null || scope == this)
                return restrictionBounds;
            // Converts through global space when another coordinate space such as the holder is
            // requested.
            return scope.GlobalToLocal(LocalToGlobal(restrictionBounds));
        }

        private Flash.Geom.Rectangle GetOuterBounds(DisplayObject scope = null)
        {

            // Same fallback chain, starting from the outer bounds. Assigning OuterBounds here runs
            // SetOuterBounds, whose adds and trims return at once while isAlteringList is raised.
            Flash.Geom.Rectangle restrictionBounds = OuterBounds.IsValid ? OuterBounds : InnerBounds.IsValid ? InnerBounds : AnchorBounds.IsValid ? AnchorBounds : LocalViewport.IsValid ? LocalViewport : new Flash.Geom.Rectangle(0, 0, 600, 600);

            if (!OuterBounds.IsValid)
                OuterBounds = restrictionBounds;

            if (scope == null || scope == this)
                return restrictionBounds;
            return scope.GlobalToLocal(LocalToGlobal(restrictionBounds));

        }

        /// <summary>
        /// Leading edge of all holder children in scope's space. With no children it falls back to
        /// the inner bounds' leading edge, so the first block starts there.
        /// </summary>
        private float GetVisibleContentMinEdge(DisplayObject scope = null)
        {
            if (scope == null) scope = this;

            Flash.Geom.Rectangle contentBounds = holder.Children.GetAlignmentBounds(scope);
            bool hasValidContent = contentBounds.IsValid && holder.NumChildren > 0;

            if (orientation == Orientation.Vertical)
            {
                if (!hasValidContent) return GetInnerBounds(scope).Y;
                return contentBounds.Top;
            }

            if (!hasValidContent) return GetInnerBounds(scope).X;
            return contentBounds.Left;
        }

        /// <summary>
        /// The empty-list fallback also uses the inner bounds' leading edge, so appending to an
        /// empty list starts at the inner bounds' start.
        /// </summary>
        private float GetVisibleContentMaxEdge(DisplayObject scope = null)
        {
            if (scope == null) scope = this;

            Flash.Geom.Rectangle contentBounds = holder.Children.GetAlignmentBounds(scope);
            bool hasValidContent = contentBounds.IsValid && holder.NumChildren > 0;

            if (orientation == Orientation.Vertical)
            {
                if (!hasValidContent) return GetInnerBounds(scope).Y;
                return contentBounds.Bottom;
            }

            if (!hasValidContent) return GetInnerBounds(scope).X;
            return contentBounds.Right;
        }

        /// <summary>
        /// Each wheel event moves the content by a fixed 50 px in the wheel's direction, through
        /// MoveBy with its limits and events.
        /// </summary>
        private void MouseScroll(object sender, EventArgs e)
        {
            if (mouse != null && mouse.Wheel != 0 && isAllowScrolling)
            {
                int direction = (Mouse.Wheel < 0) ? -1 : 1;
                float offset = speedMouseScroll * direction;

                MoveBy(offset, false);
            }
        }

        #endregion Methods - Private/protected - Getters and Setters

        #region Methods - Private/protected - Event Handlers

        /// <summary>
        /// The tracker's count follows every change of the data count.
        /// </summary>
        private void OnCountSet(object sender, EventArgs e)
        {
            boundsTracker.Count = ItemCount;
        }

        /// <summary>
        /// A new touch cancels any tween or followed throw and fires their end events first, so
        /// begin and end events stay paired. The End handler is dropped because it only serves
        /// throws.
        /// </summary>
        private void OnStartDrag(object sender, TransformInputEventArgs e)
        {
            input.End -= OnInputEnd;

            if (!allowDrag) return;

            if (IsScrolling)
            {
                DispatchScrollEnd(e.LocalPos.X, e.LocalPos.Y);
                DispatchMoveEnd(e.LocalPos.X, e.LocalPos.Y);
                isFollowingThrownTouch = false;
            }

            scrollTween?.Kill(false);

            DispatchMoveBegin(e.LocalPos.X, e.LocalPos.Y);
            DispatchDragBegin(e.LocalPos.X, e.LocalPos.Y);
        }

        /// <summary>
        /// Turns a release with velocity into motion. With Snap, the list tweens to the block
        /// nearest the predicted stop. With ThrowEase, it tweens to the predicted stop itself.
        /// Otherwise the detector's further updates keep moving the list.
        /// </summary>
        private void OnStartThrow(object sender, TransformInputEventArgs e)
        {
            input.StopTouchEventsPropagation = false;

            if (!AllowDrag) return;

            DispatchDragEnd(e.LocalPos.X, e.LocalPos.Y);

            input.End -= OnInputEnd;
            // Removing before adding keeps a single End subscription across repeated throws.
            input.End += OnInputEnd;

            float throwDuration;
            Vector2 currentPosition = input.GetTranslationPosition(this);
            Vector2 predictedEndPosition = input.GetPredictedEndPosition(this, out throwDuration);

            // A throw with no predicted duration ends the move at once.
            if (throwDuration == 0)
            {
                DispatchMoveEnd(e.LocalPos.X, e.LocalPos.Y);
                return;
            }

            // Predicted holder position after the throw, given by the current holder position plus
            // the throw's main-axis travel.
            float targetPosition = HolderPosition;
            float throwOffset = orientation == Orientation.Vertical ? predictedEndPosition.Y - currentPosition.Y : predictedEndPosition.X - currentPosition.X;
            targetPosition += throwOffset;

            int targetIndex = GetIndexAtPosition(targetPosition, throwOffset);

            if (Snap)
            {
                input.Stop();

                float overshoot;
                float snapPosition = GetPositionAtIndex(targetIndex, out overshoot);
                // Snap targets the clamped position of the block, animated over the throw's
                // duration. A null ThrowEase falls back to ScrollEase.
                ScrollTo(snapPosition, throwDuration, ThrowEase);
                return;
            }

            if (ThrowEase != null)
            {
                input.Stop();
                ScrollTo(targetPosition, throwDuration, ThrowEase);
                return;
            }

            // Without a tween, the throw counts as scrolling until OnInputEnd runs.
            DispatchScrollBegin();
            isFollowingThrownTouch = true;
        }

        private void OnInputEnd(object sender = null, TransformInputEventArgs e = null)
        {
            input.StopTouchEventsPropagation = false;
            input.End -= OnInputEnd;

            // SnapBackToEdges runs while isFollowingThrownTouch is still set, so it still sees the
            // list as scrolling and fires ScrollEnd. A running tween finishes through its own
            // completion handler.
            if (!(scrollTween?.IsRunning() ?? false))
            {
                SnapBackToEdges();
            }

            isFollowingThrownTouch = false;
        }

        /// <summary>
        /// Swipes against the main axis go forward: up for vertical lists and left for horizontal
        /// ones.
        /// </summary>
        private void OnSwipe(object sender, GestureEventArgs e)
        {
            if (!AllowSwipe) return;

            if (orientation == Orientation.Vertical)
            {
                if (e.Direction == GestureEventArgs.SwipeDirection.Up)
                {
                    Next();
                }
                else if (e.Direction == GestureEventArgs.SwipeDirection.Down)
                {
                    Previous();
                }
            }
            else
            {
                if (e.Direction == GestureEventArgs.SwipeDirection.Left)
                {
                    Next();
                }
                else if (e.Direction == GestureEventArgs.SwipeDirection.Right)
                {
                    Previous();
                }
            }
        }

        private void OnMove(object sender, TransformInputEventArgs e)
        {
            if (!allowDrag) return;

            var detector = sender as GestureDetector;

            // Once the drag passes the tap displacement limit, touch propagation is stopped so
            // items under the finger do not take the gesture as a tap.
            if (System.Math.Abs(detector.Dx) >= detector.GestureConfiguration.Tap.DisplacementMax || System.Math.Abs(detector.Dy) >= detector.GestureConfiguration.Tap.DisplacementMax)
            {
                if (!detector.StopTouchEventsPropagation && IsDragging)
                {
                    detector.StopTouchEventsPropagation = true;
                }
            }

            // Only the main-axis delta moves the content.
            if (orientation == Orientation.Vertical)
            {
                MoveBy(detector.Dy, false);
            }
            else
            {
                MoveBy(detector.Dx, false);
            }
        }

        #endregion Methods - Private/protected - Event Handlers

        #endregion Methods - Private/protected

        #region Methods - Private/protected - Event Dispatchers
        /// <summary>
        /// Builds event data with the touch position, the holder's translation as content position,
        /// and the given offset.
        /// </summary>
        private MoveEventArgs GetMoveEventArgs(float touchPosX = float.NaN, float touchPosY = float.NaN, float offsetX = 0, float offsetY = 0)
        {
            return new MoveEventArgs(GetTouchPosition(touchPosX, touchPosY))
            {
                ContentPosition = new Vector2(holder.Translation),
                Offset = new Vector2(offsetX, offsetY)
            };
        }

        /// <summary>
        /// When no touch position is supplied, the detector's current translation position is used.
        /// </summary>
        private Vector2 GetTouchPosition(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            if (float.IsNaN(touchPosX) || float.IsNaN(touchPosY))
            {
                return input.GetTranslationPosition();
            }
            return new Vector2(touchPosX, touchPosY);
        }

        private void DispatchDragBegin(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            DragBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchDragEnd(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            DragEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchScrollBegin(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            ScrollBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchScrollEnd(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            ScrollEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchMoveBegin(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            MoveBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        private void DispatchMoveEnd(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            MoveEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        /// <summary>
        /// MoveOffset gets the raw deltas before Move gets the full event data.
        /// </summary>
        private void DispatchMove(float touchPosX = float.NaN, float touchPosY = float.NaN, float offsetX = 0f, float offsetY = 0)
        {
            MoveOffset?.Invoke(this, offsetX, offsetY);
            Move?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY, offsetX, offsetY));
        }
        #endregion Methods - Private/protected - Event Dispatchers
    }
}
