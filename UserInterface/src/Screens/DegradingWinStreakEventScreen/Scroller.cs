/*
 * Positions a scrolling list when the screen opens: either jumps straight to the current item or
 * plays a top-to-bottom scroll whose length scales with the item count. All properties must be set
 * before InitScroll is called.
 */
using Ixtarex.Util;
using System;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;

namespace UserInterface.Screens.DegradingWinStreakEventScreen
{
    public class Scroller
    {
        public UIScrollingList ScrollingList { get; set; }
        public int CurrentItemIndex { get; set; }
        public bool InitScrollFromTopToBottom { get; set; }
        public CancellationToken CancellationToken { get; set; }

        public void InitScroll()
        {
            if (InitScrollFromTopToBottom)
            {
                // Not awaited; InitScroll returns before the delayed scroll begins.
                ScrollFromTopToBottomAsync();
            }
            else
            {
                ScrollToCurrentItem();
            }
        }

        /// <summary>
        /// Snaps to the top, waits 200 ms, then scrolls to the last item. With 4 items the scroll
        /// lasts 12000 ms and input is blocked for 12000 / 2 + 1000 = 7000 ms. The cast binds
        /// before the division, so the halving is integer arithmetic.
        /// </summary>
        private async void ScrollFromTopToBottomAsync()
        {
            int scrollDelayMs = 200;
            float scrollDurationMsPerItem = 3000;
            float scrollDurationMs = ScrollingList.ItemCount * scrollDurationMsPerItem;

            ScrollUp(0);
            try
            {
                await Task.Delay(scrollDelayMs, CancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the delay leaves the list at the top and skips both the
                // scroll and the input block.
                return;
            }
            ScrollDown(scrollDurationMs);
            FlashTools.DisableUiInputAndEnableAfter((int)scrollDurationMs / 2 + 1000);
        }

        private void ScrollUp(float durationMsec)
        {
            var itemIndex = 0;
            ScrollingList.ScrollTo(itemIndex, durationMsec);
        }

        private void ScrollDown(float durationMsec)
        {
            var itemIndex = ScrollingList.ItemCount - 1;
            ScrollingList.ScrollTo(itemIndex, durationMsec);
        }

        /// <summary>
        /// Duration 0 positions the list instantly with no animation.
        /// </summary>
        private void ScrollToCurrentItem()
        {
            ScrollingList.ScrollTo(CurrentItemIndex, 0);
        }
    }
}
