/*
 * Shows a full-screen carousel of feature pages, one at a time, with page dots, left/right buttons
 * and horizontal dragging. OnAddedToStage lays out the panel, dots and buttons, fills the first
 * page and wires input. Each page change builds a fresh content panel and slides it in while the
 * old one slides out and is removed, so the panel field refers to the incoming page from then on.
 * Closing either pushes a follow-up menu and closes instantly once focus returns, or slides the
 * children down before popping this menu. UI input is disabled while each tween runs and
 * re-enabled when it completes.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Templates;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class WhatsNew : UIMenu
    {
        /// <summary>
        /// Page swipe tween duration, in the same units as the 100 used by the snap-back tween and
        /// the 300 used by the hide tween.
        /// </summary>
        const float AnimTime = 400;

        public TemplateBg bg;

        public UIButton btnClose;
        public WhatsNewContent panel;

        public Textfield textWhatsNew;

        public UIButton btnLeft;
        public UIButton btnRight;
        public MovieClip dotsArea;
        /// <summary>
        /// Must match the cases in SetupPage (indices 0 to 2); an index with no case leaves the new
        /// panel unfilled. A value of 1 or less hides the paging controls.
        /// </summary>
        int pages = 3;
        int CurrentIndex = 0;

        PageDots pageDots;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            Topbar.Instance.Hide(true);

            Anchor(HorizontalAnchor.CENTER);
            panel.Anchor(VerticalAnchor.CENTER);
            dotsArea.Y = panel.GetBounds(this).Bottom + 16; //16 pixel gap between the panel and the selector
            // Both arrow buttons sit vertically centred on the dots row.
            btnLeft.Y = btnRight.Y = dotsArea.Y + dotsArea.Height / 2;

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            textWhatsNew.Y += Root.topNotchSize;

            // Created before SetupPage runs, because SetupPage calls pageDots.SetSelectedDot.
            pageDots = new PageDots(pages);
            var dotsPos = dotsArea.GetBounds(this).Center;
            pageDots.X = dotsPos.X - pageDots.Width / 2;
            pageDots.Y = dotsPos.Y - pageDots.Height / 2;

            AddChild(pageDots);

            textWhatsNew.HtmlText = Root.Instance.Localization.FormatString("UI.WhatsNewTitle");

            btnClose.TouchTap += BtnClose_TouchTap;

            SetupPage();

            // hide the bottom buttons for a single page entry
            SuspendLayout();
            if (pages <= 1)
                pageDots.Visible = btnLeft.Visible = btnRight.Visible = false;
            else
            {
                btnLeft.TouchTap += BtnLeft_TouchTap;
                btnRight.TouchTap += BtnRight_TouchTap;
                // Drag starts only on the current panel; SwipeAnimatePanel moves this handler from
                // the outgoing panel to the incoming one.
                panel.TouchBegin += Panel_TouchBegin;
            }

            FlashTools.DisableUiInput(false);
        }
        void SetupPage() 
        {
            switch(CurrentIndex)
            {
                case 0: panel.SetContent(WhatsNewContent.ContentType.ImageAndText, "UI.WhatsNewUpd6Slide1Title",
                    "UI.WhatsNewUpd6Slide1Desc", "Menus/images/WhatsNew/upd6_magicwand.png"); break;

                case 1: panel.SetContent(WhatsNewContent.ContentType.ImageAndText, "UI.WhatsNewUpd6Slide2Title",
                    "UI.WhatsNewUpd6Slide2Desc", "Menus/images/WhatsNew/upd6_flyingdisc.png");break;

                case 2: panel.SetContent(WhatsNewContent.ContentType.ImageAndText, "UI.WhatsNewUpd6Slide3Title",
                    "UI.WhatsNewUpd6Slide3Desc", "Menus/images/WhatsNew/upd6_anchor.png");break;
            }
            pageDots.SetSelectedDot(CurrentIndex);
        }

        #region tree_panel_touch
        void BtnLeft_TouchTap(object sender, TouchEventArgs touchEvent) => SwipeAnimatePanel(false);
        void BtnRight_TouchTap(object sender, TouchEventArgs touchEvent) => SwipeAnimatePanel(true); 
        Vector2 LastTouchPos;
        /// <summary>
        /// Move and end are watched on the stage so a drag keeps tracking after the finger leaves
        /// the panel; both are detached again in Stage_TouchEnd.
        /// </summary>
        void Panel_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            Stage.TouchMove += Stage_TouchMove;
            Stage.TouchEnd += Stage_TouchEnd;
            LastTouchPos = touchEvent.GlobalPos;
        }
        void Stage_TouchMove(object sender, TouchEventArgs touchEvent)
        {
            var dx = touchEvent.GlobalPos.X - LastTouchPos.X;
            panel.X += dx * Stage.ScaleX * 2;//multiply by 2 in order to compensate the difference in how PC and mobile devices evaluate the touch tap
            LastTouchPos = touchEvent.GlobalPos;
        }

        void Stage_TouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // The panel rests at btnClose.X. With a 1000-wide viewport, a drop more than 200 left
            // of rest shows the next page, more than 200 right shows the previous one, and
            // anything in between snaps back.
            if (panel.X < btnClose.X - Root.Instance.LocalViewport.Width * 0.2f) BtnRight_TouchTap(sender, touchEvent);
            else if (panel.X > btnClose.X + Root.Instance.LocalViewport.Width * 0.2f) BtnLeft_TouchTap(sender, touchEvent);
            else CenterPanel();
            Stage.TouchMove -= Stage_TouchMove;
            Stage.TouchEnd -= Stage_TouchEnd;
        }

        void CenterPanel()
        {
            FlashTools.DisableUiInput();
            // Input stays off during the short snap-back so no new drag or tap starts mid-tween.
            Tween.To(panel, 100, new TweenProperties(new { X = btnClose.X }) { OnComplete = _ => FlashTools.DisableUiInput(false) });
        }
        #endregion

        void SwipeAnimatePanel(bool toTheLeft)
        {
            Root.GetGlobalComponent<Game.Tracking.GameTrackingComponent>().UiEvent(Game.Tracking.GameTrackingComponent.UiAction.WHAT_S_NEW_SWIPE_TO_OTHER_PAGE);  
            FlashTools.DisableUiInput();
            // Far enough to put the panel off screen. For example, a 1000-wide viewport and a
            // 600-wide panel give 1300: going to the next page sends the old panel to -1300 and
            // starts the new one at +1300.
            float offset = Root.Instance.LocalViewport.Width + panel.Width / 2;
            var oldPanel = panel;
            panel.TouchBegin -= Panel_TouchBegin; //prevent the panel from being swiped when its not on focus

            //remove the panel after the animation
            Tween.To(oldPanel, AnimTime, new TweenProperties(new { X = offset * (toTheLeft ? -1 : 1) }, 0, Easing.Cubic.EaseOut) { OnComplete = _ => RemoveChild(oldPanel) });

            CurrentIndex += toTheLeft ? 1 : -1;
            // Wraps around. Going next from index 2 gives 3, which becomes 0; going back from 0
            // gives -1, which becomes 2.
            if (CurrentIndex < 0) CurrentIndex = pages - 1;
            if (CurrentIndex >= pages) CurrentIndex = 0;
            pageDots?.SetSelectedDot(CurrentIndex);

            //create the new panel
            panel = new WhatsNewContent();
            // SetupPage fills whatever the panel field holds, so the field must be reassigned to
            // the new panel first.
            SetupPage();
            panel.X = offset * (toTheLeft ? 1 : -1);
            panel.Y = oldPanel.Y;
            // Inserted at the old panel's depth so it keeps the same stacking relative to the dots
            // and buttons.
            AddChildAt(panel, GetChildIndex(oldPanel));
            panel.TouchBegin += Panel_TouchBegin;
            Tween.To(panel, AnimTime, new TweenProperties(new { X = btnClose.X }, 0, Easing.Cubic.EaseOut) { OnComplete = e => FlashTools.DisableUiInput(false) });
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<Game.Tracking.GameTrackingComponent>().UiEvent(Game.Tracking.GameTrackingComponent.UiAction.WHAT_S_NEW_CONTINUE);
            // When ContentEnd.HasAllCharacters is true, that menu is shown on top, and this one
            // closes only after focus comes back to it.
            if (ContentEnd.HasAllCharacters())
            {
                Root.Instance.MenuStack.Push(new ContentEnd());
                FocusIn += OnContentEndPop;
            }
            else
                Close();
        }
        void OnContentEndPop(object sender, EventArgs args)
        {
            // Unsubscribes first so a later focus return cannot close the menu a second time.
            FocusIn -= OnContentEndPop;
            Close(true);
        }
        void Close(bool withoutAnim = false)
        {
            // Input is disabled under this menu's name and re-enabled with the same name once the
            // menu is removed or the hide sequence finishes.
            FlashTools.DisableUiInput(true, Name);
            if (withoutAnim)
            {
                FlashTools.DisableUiInput(false, Name);
                // Skips the slide-out and removes this menu from the stack directly.
                Root.Instance.MenuStack.Remove(this);
            }
            else
                StartHideAnim();
        }
        /// <summary>
        /// Slides every child except bg down by one viewport height over 300, then re-enables input
        /// under this menu's name and pops the menu stack.
        /// </summary>
        void StartHideAnim()
        {
            var seq = new TweenSequence();
            var p = new TweenProperties(null);
            p.Ease = Easing.Quadratic.EaseOut;

            //add all children of the menu to the tween sequence(without the bg)
            foreach (var child in Children)
                if (child != bg)
                {
                    p.ToValues = new { Y = child.Y + Root.Instance.LocalViewport.Height };
                    seq.Add(new Tween(child, 300, p));
                }

            seq.OnComplete = _ =>
            {
                FlashTools.DisableUiInput(false, Name);
                Root.Instance.MenuStack.Pop();
            };
            seq.Play();
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            btnClose.TouchTap -= BtnClose_TouchTap;
            btnLeft.TouchTap -= BtnLeft_TouchTap;
            btnRight.TouchTap -= BtnRight_TouchTap;
            // Only the current panel still has this handler; each replaced panel lost it in
            // SwipeAnimatePanel.
            panel.TouchBegin -= Panel_TouchBegin;
        }
    }
}
