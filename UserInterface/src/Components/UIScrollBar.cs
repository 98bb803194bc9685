/*
 * Draws a rounded scroll thumb beside a scrollable container and keeps it in step with the scroll
 * position, optionally fading it out after movement. Attached to a UIScrollingList, it listens for
 * offset and item-count events, sizing itself from the list's view ratio and placing itself from
 * the position ratio. Given a plain container instead, it is driven by UpdateManually with ratios
 * the caller supplies. Movements go through RestartFade, which resets Alpha to 1 and cancels any
 * fade in progress.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using System;

namespace UserInterface.Components
{
    public class UIScrollBar : Sprite
    {
        public const float kScrollBarWidth = 16f;

        private bool _hideAutomatically = false;

        /// <summary>
        /// Setting this restarts the fade immediately, so turning it on starts hiding the bar.
        /// </summary>
        public bool HideAutomatically
        {
            get { return _hideAutomatically; }
            set
            {
                _hideAutomatically = value;
                RestartFade();
            }
        }

        DisplayObjectContainer _container;
        UIScrollingList _ScrollingList;
        TweenCancellationToken cancellationToken = new TweenCancellationToken();

        /// <summary>
        /// The vertical thumb sits left of the sprite's origin and the horizontal one above it, so
        /// placing X or Y at the container's right or bottom edge keeps the thumb inside.
        /// </summary>
        Rectangle verticalRect = new Rectangle(-kScrollBarWidth, 0f, kScrollBarWidth, kScrollBarWidth);
        Rectangle horizontalRect = new Rectangle(0f, -kScrollBarWidth, kScrollBarWidth, kScrollBarWidth);

        public UIScrollBar(DisplayObjectContainer container)
        {
            _container = container;
            Alpha = 0.5f;
            RestartFade();
        }

        public UIScrollBar(UIScrollingList ScrollingList)
        {
            if (_ScrollingList != null)
            {
                _ScrollingList.MoveOffset -= _ScrollingList_MoveOffset;
                _ScrollingList.ItemCountSet -= _ScrollingList_ItemCountSet;
                _container = null;
            }

            _ScrollingList = ScrollingList;

            if (_ScrollingList == null)
            {
                Parent?.RemoveChild(this);
                return;
            }

            _ScrollingList_MoveOffset();

            _ScrollingList.AddChild(this);

            _ScrollingList.MoveOffset += _ScrollingList_MoveOffset;
            _ScrollingList.ItemCountSet += _ScrollingList_ItemCountSet;
            _container = ScrollingList;
        }

        private void _ScrollingList_ItemCountSet(object sender, EventArgs e)
        {
            Tween.DelayedCall(10, Repaint);
        }

        public void Repaint(object s = null)
        {
            Graphics.Clear();
            // Draws only when part of the content is hidden; at ViewRatio 1 or more the graphics
            // stay cleared. Thumb length is ViewRatio times the inner extent, e.g. 0.25 of 400
            // gives 100.
            if (_ScrollingList != null && _ScrollingList.ViewRatio < 1f)
            {
                Graphics.BeginFill(new Color32(Color32.White, 255));

                if (_ScrollingList.Layout is HorizontalLayout)
                {
                    horizontalRect.Width = _ScrollingList.ViewRatio * _ScrollingList.InnerBounds.Width;
                    Graphics.DrawRoundRect(horizontalRect, kScrollBarWidth);
                    Y = _ScrollingList.Mask == null ? _ScrollingList.Height : _ScrollingList.Mask.GetBounds(_ScrollingList).Bottom;
                }
                else
                {
                    verticalRect.Height = _ScrollingList.ViewRatio * _ScrollingList.InnerBounds.Height;
                    Graphics.DrawRoundRect(verticalRect, kScrollBarWidth);
                    X = _ScrollingList.Mask == null ? _ScrollingList.Width : _ScrollingList.Mask.GetBounds(_ScrollingList).Right;
                }

                // Re-runs positioning because the thumb size just changed, which changes the track
                // length it moves along.
                _ScrollingList_MoveOffset();
            }
        }

        private void _ScrollingList_MoveOffset(object sender = null, float x = 0f, float y = 0f)
        {
            RestartFade();
            if (_ScrollingList.Layout is HorizontalLayout)
            {
                // A NaN ratio is treated as 0, and the result is clamped to the track, the inner
                // extent minus the thumb's own size.
                X = GameMath.Clamp(float.IsNaN(_ScrollingList.PositionRatio) ? 0 : _ScrollingList.PositionRatio, 0, 1) * (_ScrollingList.InnerBounds.Width - Width);
            }
            else
            {
                Y = GameMath.Clamp(float.IsNaN(_ScrollingList.PositionRatio) ? 0 : _ScrollingList.PositionRatio, 0, 1) * (_ScrollingList.InnerBounds.Height - Height);
            }
        }

        private void RestartFade()
        {
            Alpha = 1f;
            // Cancelling and resetting the shared token stops the previous fade so it cannot keep
            // lowering Alpha after this reset.
            cancellationToken.Invoke();
            cancellationToken.Reset();

            if (HideAutomatically)
            {
                Tween.To(this, 250, new TweenProperties(new { Alpha = 0f }, 1000), cancellationToken);
            }
        }

        /// <summary>
        /// With redraw set, the thumb is resized from viewRatio; the position updates either way.
        /// With viewRatio 0.25, a 400-high container and positionRatio 0.5, the thumb is 100 high
        /// and Y becomes 0.5 × (400 − 100) = 150.
        /// </summary>
        public void UpdateManually(float viewRatio, float positionRatio, bool redraw = false, bool horizontallyScrollable = false)
        {
            if (redraw)
            {
                Graphics.Clear();
                Graphics.BeginFill(new Color32(Color32.White, 255));

                if (horizontallyScrollable)
                {
                    horizontalRect.Width = viewRatio * _container.Width;
                    Graphics.DrawRoundRect(horizontalRect, kScrollBarWidth);
                }
                else
                {
                    verticalRect.Height = viewRatio * _container.Height;
                    Graphics.DrawRoundRect(verticalRect, kScrollBarWidth);
                }
            }

            if (horizontallyScrollable)
            {
                var newPos = GameMath.Clamp(positionRatio, 0f, 1f) * (_container.Width - horizontalRect.Width);

                // The fade restarts only when the thumb actually moves, so repeated calls with the
                // same ratio let it keep hiding.
                if (X != newPos)
                {
                    X = newPos;
                    RestartFade();
                }
            }
            else
            {
                var newPos = GameMath.Clamp(positionRatio, 0f, 1f) * (_container.Height - verticalRect.Height);

                if (Y != newPos)
                {
                    Y = newPos;
                    RestartFade();
                }
            }
        }

        public void Hide()
        {
            cancellationToken.Invoke(true);
            cancellationToken.Reset();
        }
	}
}
