/*
 * Shows a header with a localized location name, a completed-out-of-required stories count and a
 * location render that loads in the background, and animates it in and out. Init must run before
 * Show, since it picks the header frame, sets both texts and starts the render load. Calling Init
 * again cancels the token given to the previous load through the shared token source before
 * starting a new one. Show and Hide run opposite alpha and scale tweens over the same duration.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System.Threading;
using Ixtarex.Util;

namespace UserInterface.MovieClips
{
    public class PhotoWallHeader : MovieClip
    {
        public Textfield            textLocation    = null;
        public Textfield            textPage        = null;
        public Components.UIButton  btnRight        = null;
        public Components.UIButton  btnLeft         = null;
        public MovieClip            locationRender  = null;
        public MovieClip            header          = null;

        /// <summary>
        /// Holds the source for the render load in progress, so the next Init call can cancel it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// This single duration is passed to both tweens, so Show and Hide always take equally
        /// long.
        /// </summary>
        private const  float            kAnimTime = 1000;

        internal void Init(string locationFolder, string locationId, int completedStoriesCount, int storiesCount)
        {
            // Only a negative storiesCount selects the "event" frame. A count of 0 still uses
            // "normal" but leaves the page text empty, as the check below shows.
            header.GotoAndStop(storiesCount >= 0 ? "normal" : "event");

            textLocation.AntiSpillType = textPage.AntiSpillType = AntiSpillType.Hard;
            textLocation.VAlign = textPage.VAlign = TextFormatVAlign.CENTER;

            textLocation.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(locationId));
            // A count of zero or below means there is no stories fraction to show, so the page
            // text is cleared instead of reading something like 0/0.
            if (storiesCount <= 0)
            {
                textPage.HtmlText = string.Empty;
            }
            else
            {
                textPage.HtmlText = Root.Instance.Localization.FormatString("common.AvailablePerRequired", completedStoriesCount, storiesCount);
            }
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            FlashTools.LoadLocationRenderAsync(locationRender, locationFolder, cancellationTokenSource.Token).FireAndForgetTask();
        }

        internal void Show()
        {
            // Show grows from transparent at double scale to opaque at normal scale with a
            // quadratic ease in-out. Hide below is its exact reverse.
            Ixtarex.Engine.UI.Animation.Tween.FromTo(this, 
                kAnimTime, 
                new Ixtarex.Engine.UI.Animation.TweenProperties(null, 0, Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseInOut),
                new { Alpha = 0f, ScaleX = 2f, ScaleY = 2f },
                new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f });
        }

        internal void Hide()
        {
            Ixtarex.Engine.UI.Animation.Tween.FromTo(this, 
                kAnimTime, 
                new Ixtarex.Engine.UI.Animation.TweenProperties(null, 0, Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseInOut),
                new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f },
                new { Alpha = 0f, ScaleX = 2f, ScaleY = 2f });
        }
    }

}
