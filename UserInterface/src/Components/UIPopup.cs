/*
 * Provides a popup base that keeps the menu below it visible. When added to stage it darkens what
 * lies beneath with a fading cover and zooms itself in. The back key is mapped to its close
 * button.
 */
using UserInterface.Buttons;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;

namespace UserInterface.Components
{
    public class UIPopup : Menu, IBackKeyHandler
    {
        public ButtonCloseScreen btnClose = null;

        [PreserveAttribute]
        public UIPopup()
        {
            IsKeepingBelowVisible = true;
        }

        public virtual InteractiveObject BackKeyHandler
        {
            get
            {
                return btnClose;
            }
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            Y = Stage.LocalViewport.Height / 2;

            // The rectangle spans the full viewport centered on the popup's origin, which the Y
            // assignment above places at mid-height.
            Rectangle coverRect = new Rectangle(
                -Stage.LocalViewport.Width / 2,
                -Stage.LocalViewport.Height / 2,
                Stage.LocalViewport.Width,
                Stage.LocalViewport.Height);

            var cover = FlashTools.CreateCover(coverRect, 240);
            cover.Alpha = 0;

            // Index 0 places the cover behind all of the popup's content.
            AddChildAt(cover, 0);

            FlashTools.ResizeAndCenterBg(cover);

            cover.X = cover.Y = 0;

            Anchor(HorizontalAnchor.CENTER, 0);
            // btnClose must be assigned before the popup reaches the stage, since it is
            // dereferenced here.
            btnClose.Anchor(VerticalAnchor.TOP, Root.CloseButtonDistance);

            // Animates from half scale to the current values over 200, while the cover fades in
            // over 150 after a delay of 100.
            Tween.From(this, 200, new
            {
                Y = 0.5f,
                ScaleX = 0.5f,
                ScaleY = 0.5f
            });

            Tween.To(cover, 150, new
            {
                Alpha = 1f
            }, 100);
        }


        /// <summary>
        /// A null or hidden close button leads to the cannot-go-back message instead.
        /// </summary>
        void IBackKeyHandler.BackKeyReleased()
        {
            if (BackKeyHandler != null && BackKeyHandler.Visible)
            {
                BackKeyHandler.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TOUCH_TAP, true, true));
            }
            else
            {
                Root.Instance.ShowCannotGoBack();
            }
        }
    }
}
