/*
 * Collapsible help entry made of a title, a divider line and a description, all clipped by a mask
 * whose height is the visible extent of the entry. Tapping the content tweens the mask between the
 * line's bottom and the description's bottom and rotates the arrow. Each step of that tween is
 * reported through OnSizeChanged, so a parent list can reflow around the entry. Entries without a
 * description get no tap handler and show no arrow.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.MovieClips
{
    public class HelpSectionItem : Control // HelpSectionItem
    {
        public MovieClip msk;
        public HelpSectionItemContent content;

        public bool isOpen { get; private set; } = false;

        public HelpSectionItem(string title, string desc, bool isOpen = false)
        {
            content.textTitle.AntiSpillType = content.textDesc.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.V;
            content.textTitle.HtmlText = title;
            content.textDesc.HtmlText = desc;

            // The parts stack top-down: the line sits below the title with a gap of 0.6 of the
            // line's height, and the description sits below the line with the same gap.
            content.line.Y = content.textTitle.GetBounds(this).Bottom + content.line.Height * 0.6f;
            content.textDesc.Y = content.line.GetBounds(this).Bottom + content.line.Height * 0.6f;

            content.iconArrow.MouseEnabled = false;
            if (string.IsNullOrEmpty(desc))
            {
                content.iconArrow.Visible = false;
                content.textDesc.Visible = false;

                content.textDesc.Y = 0;
            }
            else
            {
                content.TouchTap += HelpSectionItem_TouchTap;
                msk.MouseEnabled = false;
            }

            this.isOpen = isOpen;
            if (isOpen)
            {
                // Open height ends at the bottom of the description; closed height ends at the bottom
                // of the line.
                msk.Height = content.textDesc.GetBounds(this).Bottom;
            }
            else
            {
                msk.Height = content.line.GetBounds(this).Bottom;
            }

            content.Mask = msk;

            // No one can have subscribed yet inside the constructor, so this call only sets
            // AnchorBounds from the initial mask height.
            SizeChanged();
        }

        public delegate void HelpSectionItemSizeChangedHandler(HelpSectionItem sender);
        public event HelpSectionItemSizeChangedHandler OnSizeChanged;

        private TweenCancellationToken tweenCancellationToken;

        private void HelpSectionItem_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // A tween still running from a previous tap is cancelled before new ones start, so two
            // tweens never drive the arrow and mask at once.
            tweenCancellationToken?.Invoke(false);
            tweenCancellationToken = new TweenCancellationToken();

            if (isOpen)
            {
                Tween.To(content.iconArrow, 200, new { rotation = 0f }, tweenCancellationToken);
                Tween.To(msk, 200, new TweenProperties(new { height = content.line.GetBounds(this).Bottom }) { OnUpdate = _ => SizeChanged(), OnComplete = _ => SizeChanged() }, tweenCancellationToken);
            }
            else
            {
                Tween.To(content.iconArrow, 200, new { rotation = 180f }, tweenCancellationToken);
                Tween.To(msk, 200, new TweenProperties(new { height = content.textDesc.GetBounds(this).Bottom }) { OnUpdate = _ => SizeChanged(), OnComplete = _ => SizeChanged() }, tweenCancellationToken);
            }

            // The flag flips at the tap rather than when the tween ends, so a tap during the
            // animation heads for the opposite state.
            isOpen = !isOpen;
        }

        private void SizeChanged()
        {
            // Layout sees only the masked height, not the full content, so a closed entry takes up
            // space only down to its line.
            AnchorBounds = new Rectangle(0, 0, Width, msk.Height);
            OnSizeChanged?.Invoke(this);
        }
    }
}
