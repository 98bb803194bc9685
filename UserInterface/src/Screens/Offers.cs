/*
 * Shows a full-screen carousel of in-app purchase offers, one panel at a time, with a buy button,
 * arrow buttons, page dots and swipe support. The constructor trims expired offers and adjusts the
 * start index. When the screen reaches the stage, it lays out its controls, hooks up input and
 * plays a staggered reveal animation. Each frame it decides whether the shown offer can be bought,
 * based on the current index. Swiping or tapping an arrow replaces the panel with a new one and
 * wraps the index around the list.
 */
using Game.Components;
using Game.Tracking;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using StoreItem = Ixtarex.CaptainPlanet.IapStoreItem;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Utils;
using UserInterface.MainMenuCommands;
using UserInterface.Redirections;
using Game.Characters.Utils;
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace UserInterface.Screens
{
    public class Offers : UIMenu
    {
        /// <summary>
        /// Carries the parameters of a show-offers command so a redirection can target this screen.
        /// </summary>
        public class Redirection : UserInterface.Redirections.Redirection
        {
            public readonly MainMenuCommands.ShowOffersCommand.Parameters Parameters;

            public Redirection(MainMenuCommands.ShowOffersCommand.Parameters parameters)
            {
                Parameters = parameters;
            }
        }

        private const float AnimTime = 400;

        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public UIButton btnBuy;
        public UIButton btnLeft;
        public UIButton btnRight;
        public UIButton btnClose;
        public OffersPanel panel;

        private List<StoreItem> StoreItems;
        private int CurrentIndex;

        private Ixtarex.Engine.Vector2 LastTouchPos;
        private PageDots pageDots;

        /// <summary>
        /// The list must hold at least one item, because OnAddedToStage and the frame handler both
        /// index it at CurrentIndex.
        /// </summary>
        public Offers(List<StoreItem> StoreItems, int DefaultIndex = 0)
        {
            this.StoreItems = StoreItems;
            this.CurrentIndex = DefaultIndex;

            // Remove expired offers.
            int expiredOffersCountBeforeDefaultIndex = StoreItems.Take(CurrentIndex + 1).Count(item => item.IsExpired());
            // Shift the start index back by the number of expired offers at or before it, so it
            // still points at the same live offer after removal. Example: default index 3 with two
            // expired entries among items 0 to 3 becomes 1. The clamp to zero covers the case
            // where the default offer was itself expired.
            // This removes from the caller's list, not a copy, so the caller also loses the
            // expired entries. If every offer is expired nothing is removed, so there is still an
            // offer to show and buying stays disabled for it.
            if (StoreItems.Any(item => !item.IsExpired()))
            {
                CurrentIndex = GameMath.Max(0, CurrentIndex - expiredOffersCountBeforeDefaultIndex);
                StoreItems.RemoveAll(item => item.IsExpired());
            }
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            this.bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            this.Anchor(HorizontalAnchor.CENTER, 0);

            this.btnBuy.Anchor(VerticalAnchor.BOTTOM, 228);
            this.btnBuy.LabelID = "UI.OffersBuyButton";

            this.textTitle.Y += Root.topNotchSize;
            // The description is placed 16 units below the title's bottom edge, after the title
            // has been shifted down by the top notch height.
            this.textDesc.Y = textTitle.GetBounds(this).Bottom - 16;
            this.textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.OffersTitle");
            this.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.OffersDesc");

            float topYBoundary = textDesc.GetBounds(this).Bottom + 16;
            // Despite its name, lowYBoundary holds the height of the gap between the description
            // and the buy button, not a position.
            float lowYBoundary = btnBuy.GetBounds(this).Top - topYBoundary;
            // Centres the panel in that gap, raised by 0.42 of an arrow's height. Example: a gap
            // from 300 to 900 with 100-high arrows gives 300 + 300 - 42 = 558. The arrows then sit
            // at panel.Y + half the panel height + 42.
            this.panel.Y = topYBoundary + lowYBoundary / 2 - btnLeft.Height * 0.42f;
            this.btnLeft.Y = this.btnRight.Y = panel.Y + panel.Height / 2 + btnLeft.Height * 0.42f;
            this.btnLeft.Anchor(HorizontalAnchor.LEFT, 16);
            this.btnRight.Anchor(HorizontalAnchor.RIGHT, 16);

            // With a single offer there is nothing to page through. Arrows are hidden, no page
            // dots or drag handler are created, and pageDots stays null, which later code checks
            // for.
            if (StoreItems.Count < 2)
            {
                this.btnLeft.Visible = this.btnRight.Visible = false;
                this.panel.Y += btnLeft.Height * 0.28f;
            }
            else
            {
                this.btnLeft.TouchTap += BtnLeft_TouchTap;
                this.btnRight.TouchTap += BtnRight_TouchTap;

                pageDots = new PageDots(StoreItems.Count, CurrentIndex);
                pageDots.X = panel.X - pageDots.Width / 2;
                pageDots.Y = btnLeft.Y - pageDots.Height / 2;
                this.AddChild(pageDots);
                this.panel.TouchBegin += Panel_TouchBegin;
            }
            this.panel.Init(StoreItems[CurrentIndex]);
            this.btnBuy.TouchTap += BtnBuy_TouchTap;
            this.btnClose.TouchTap += BtnClose_TouchTap;

            this.EnterFrame += Offers_EnterFrame;

            // The OutOfLives and IAP redirections are routed to their handlers while this screen
            // is open.
            SuspendLayout();
            RedirectionHandler.SetComplete<OutOfLives.Redirection>(HandleOutOfLivesRedirection);
            RedirectionHandler.SetComplete<IAP.Redirection>(HandleIAPRedirection);

            StartShowAnimation();
        }

        private void BtnBuy_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            this.panel.BuyIapItem(GameTrackingComponent.Screen.SPECIAL_OFFERS);
        }

        private void Offers_EnterFrame(object sender, EventArgs e)
        {
            // The active entry ids come back as a native string, which is copied to a managed
            // string and then released immediately.
            var pendingTransactions = Root.GetGlobalComponent<PlayerSave>().PendingTransactions;
            var activeTransactionEntryIds = GameApplication.Instance.GetSystem<IAPManager>().GetActiveTransactionEntryIds();
            var activeTransactionEntryIdsString = MoreMarshal.NativeStringToString(activeTransactionEntryIds);
            MoreMarshal.DestroyNativeString(activeTransactionEntryIds);

            string selectedEntryId = StoreItems[CurrentIndex].EntryId;
            // Buying is allowed only when the offer has an entry id and no pending transaction id
            // ends with it. Its id must also not appear as a substring of the active ids string,
            // and the offer must not be expired.
            bool canPurchaseItemInEntry = !String.IsNullOrEmpty(selectedEntryId)
                && pendingTransactions.None(id => id.EndsWith(selectedEntryId))
                && !activeTransactionEntryIdsString.Contains(selectedEntryId)
                && !StoreItems[CurrentIndex].IsExpired()
                ;
            btnBuy.Enabled = canPurchaseItemInEntry;
        }

        /// <summary>
        /// Every child except the background and panel starts invisible. The panel starts
        /// off-screen to the left, and the background blur starts at zero.
        /// </summary>
        private void StartShowAnimation()
        {
            // Hide elements before revealing them.
            foreach (var child in this.Children)
            {
                if (child != bg && child != panel)
                {
                    child.Alpha = 0;
                }
            }
            var blurFade = bg.gameObject.GetComponent<MaterialFade>();
            blurFade.Fade = 0;
            panel.X = -Root.Instance.LocalViewport.Width + panel.Width / 2;

            FlashTools.CenterPivot(textTitle);
            FlashTools.CenterPivot(textDesc);

            // Delay on this shared reveal object is raised by 50 between groups. That orders the
            // reveal as title, then description, then panel, arrows and dots, then buy, then
            // close.
            var revealTween = new TweenProperties(new { Alpha = 1f });

            var sequence = new TweenSequence();
            sequence.Add(new Tween(blurFade, AnimTime, new TweenProperties(new { Fade = 1f })));
            sequence.Add(new Tween(textTitle, 150, revealTween));
            revealTween.Delay += 50;
            sequence.Add(new Tween(textDesc, 150, revealTween));
            revealTween.Delay += 50;
            // The panel's resting X is the buy button's X. It slides in with the delay built up so
            // far, which is 100 at this point.
            sequence.Add(new Tween(panel, 150, new TweenProperties(new { X = btnBuy.X }, revealTween.Delay)));
            sequence.Add(new Tween(btnLeft, 150, revealTween));
            sequence.Add(new Tween(btnRight, 150, revealTween));
            if (pageDots != null)
            {
                sequence.Add(new Tween(pageDots, 150, revealTween));
            }
            revealTween.Delay += 50;
            sequence.Add(new Tween(btnBuy, 150, revealTween));
            revealTween.Delay += 50;
            sequence.Add(new Tween(btnClose, 150, revealTween));

            // Re-enables UI input only once the whole reveal sequence has finished.
            sequence.OnComplete = (_) => FlashTools.DisableUiInput(false);

            sequence.Play();
        }

        private async void HandleOutOfLivesRedirection(OutOfLives.Redirection obj)
        {
            await FlashTools.SwitchScreenWithBlurAsync(new OutOfLives(OutOfLives.OpenLocation.MainMenu, obj.LifeType));
        }

        private async void HandleIAPRedirection(IAP.Redirection obj)
        {
            await FlashTools.SwitchScreenWithBlurAsync(new IAP());
        }

        private void Panel_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            // Move and end are watched on the stage rather than the panel, so a drag keeps
            // tracking after the finger leaves the panel.
            this.Stage.TouchMove += Stage_TouchMove;
            this.Stage.TouchEnd += Stage_TouchEnd;

            LastTouchPos = touchEvent.GlobalPos;
        }

        private void Stage_TouchMove(object sender, TouchEventArgs touchEvent)
        {
            // Horizontal movement is scaled by the stage's ScaleX and doubled. Example: a 10-unit
            // move at scale 1 shifts the panel by 20.
            var diff = (touchEvent.GlobalPos.X - LastTouchPos.X) * Stage.ScaleX * 2;
            this.panel.X += diff;

            LastTouchPos = touchEvent.GlobalPos;
        }

        private void Stage_TouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // A drag past 20% of the viewport width from the resting X changes the offer; anything
            // shorter snaps back. Example: with a viewport 1000 wide and a resting X of 500,
            // releasing below 300 goes to the next offer and releasing above 700 goes to the
            // previous one.
            if (panel.X < (btnBuy.X - Root.Instance.LocalViewport.Width * 0.2f))
            {
                BtnRight_TouchTap(sender, touchEvent);
            }
            else if (panel.X > btnBuy.X + Root.Instance.LocalViewport.Width * 0.2f)
            {
                BtnLeft_TouchTap(sender, touchEvent);
            }
            else
            {
                CenterPanel();
            }
            // Drag tracking lasts only one gesture, so the stage handlers are removed once it
            // ends.
            this.Stage.TouchMove -= Stage_TouchMove;
            this.Stage.TouchEnd -= Stage_TouchEnd;
        }

        private void CenterPanel()
        {
            FlashTools.DisableUiInput();
            // Input stays disabled for the quarter-length snap-back tween, which takes 100.
            Tween.To(panel, AnimTime / 4, new TweenProperties(new { X = btnBuy.X }) { OnComplete = (_) => FlashTools.DisableUiInput(false) });
        }

        private async void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Blocks taps on child controls during the exit. The panel slides off left while the
            // whole screen fades over 150, and the menu is popped only after the fade completes.
            this.MouseChildren = false;
            Tween.To(panel, AnimTime / 4, new TweenProperties(new { X = -panel.Width }, 0f, Easing.Cubic.EaseIn));
            await Tween.To(this, AnimTime * 0.375f, new TweenProperties(new { Alpha = 0f })).WhenComplete();
            Root.Instance.MenuStack.Pop();
        }

        private void BtnRight_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The buy handler is removed here and added back in SwipeAnimatePanel, so it stays
            // subscribed exactly once across a swipe.
            this.btnBuy.TouchTap -= BtnBuy_TouchTap;
            this.SwipeAnimatePanel(true);
        }

        private void BtnLeft_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            this.btnBuy.TouchTap -= BtnBuy_TouchTap;
            this.SwipeAnimatePanel(false);
        }

        /// <summary>
        /// When toTheLeft is true, the old panel exits to the left, the index advances, and the new
        /// panel enters from the right; false does the reverse.
        /// </summary>
        private void SwipeAnimatePanel(bool toTheLeft)
        {
            FlashTools.DisableUiInput();
            var panelHalfWidth = panel.Width / 2;
            // startX is just beyond the viewport's right edge by half a panel, so a panel placed
            // at plus or minus startX is fully off-screen.
            var startX = Root.Instance.LocalViewport.Width + panelHalfWidth;

            OffersPanel oldPanel = this.panel;
            oldPanel.TouchBegin -= Panel_TouchBegin;
            var oldPanelTween = new TweenProperties(new { X = startX * (toTheLeft ? -1 : 1) }, 0f, Easing.Cubic.EaseOut);
            // The outgoing panel is detached only after its slide finishes.
            oldPanelTween.OnComplete = (_) => this.RemoveChild(oldPanel);
            Tween.To(oldPanel, AnimTime, oldPanelTween);

            // The index wraps at both ends. Example: with 3 offers, advancing from 2 gives 0, and
            // going back from 0 gives 2.
            CurrentIndex += toTheLeft ? 1 : -1;
            if (CurrentIndex < 0)
            {
                CurrentIndex = StoreItems.Count - 1;
            }
            else if (CurrentIndex > StoreItems.Count - 1)
            {
                CurrentIndex = 0;
            }
            pageDots?.SetSelectedDot(CurrentIndex);

            panel = new OffersPanel();
            panel.Init(StoreItems[CurrentIndex]);
            btnBuy.TouchTap += BtnBuy_TouchTap;

            panel.X = startX * (toTheLeft ? 1 : -1);
            panel.Y = oldPanel.Y;

            // The new panel is inserted at the old panel's child index, so it keeps the same
            // stacking order relative to the buttons and dots.
            this.AddChildAt(panel, this.GetChildIndex(oldPanel));

            panel.TouchBegin += Panel_TouchBegin;
            var newPanelTween = new TweenProperties(new { X = btnBuy.X }, 0f, Easing.Cubic.EaseOut);
            // Input, disabled at the start of the swipe, comes back only when the new panel has
            // settled at the buy button's X.
            newPanelTween.OnComplete = (_) => FlashTools.DisableUiInput(false);
            Tween.To(panel, AnimTime, newPanelTween);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // This detaches the handlers added in OnAddedToStage and SwipeAnimatePanel from the
            // current panel and buttons.
            this.EnterFrame -= Offers_EnterFrame;
            this.btnLeft.TouchTap -= BtnLeft_TouchTap;
            this.btnRight.TouchTap -= BtnRight_TouchTap;
            this.btnBuy.TouchTap -= BtnBuy_TouchTap;
            this.panel.TouchBegin -= Panel_TouchBegin;
        }

        /// <summary>
        /// Routes the device back key to the close button, so it runs the same fade-out and pop.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
