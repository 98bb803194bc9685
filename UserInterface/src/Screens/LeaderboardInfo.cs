/*
 * Shows the rules of a leaderboard event, filling a title, a description and an info panel with
 * localized texts built from the event's scoring. The score indicator tag supplies both the item
 * name and the icon loaded into the panel. First-try multiplier text and its icon appear only when
 * the scoring has a score multiplier. Close is wired only after the show animation completes, and
 * UI input under this menu's Name is disabled during the hide animation and enabled again before
 * the menu is removed.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.SocialEvents;
using Game.SocialEvents.Scoring;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;

namespace UserInterface.Screens {
    public class LeaderboardInfo : UIMenu {
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;

        public MovieClips.LeaderboardInfoPanel panel;
        public UIButton btnClose;
        
        private SocialEvent leaderboardEvent;
        
        public LeaderboardInfo(SocialEvent leaderboardEvent) {
            this.leaderboardEvent = leaderboardEvent;
        }

        protected override void OnAddedToStage(object sender, EventArgs e) {
            base.OnAddedToStage(sender, e);

            Anchor(HorizontalAnchor.Center, 0f);
            MovieClips.Topbar.Instance.Hide(true);
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            // The chained assignment sets Auto on all six text fields.
            textTitle.AntiSpillType = textDesc.AntiSpillType = panel.textOne.AntiSpillType = panel.textTwo.AntiSpillType = panel.textThree.AntiSpillType = panel.textFirstTry.AntiSpillType = AntiSpillType.Auto;

            // The event must implement IShowableEventContent, or the cast yields null and reading
            // EventTitle throws.
            string title = Root.Instance.Localization.FormatString((leaderboardEvent as IShowableEventContent).EventTitle);
            string scoreIndicatorTag = leaderboardEvent.GetScoring().ScoreIndicatorTag;
            // The same tag forms the localization key "Items." + tag here and is passed to
            // LoadItem for the panel icon.
            string scoreIndicator = Root.Instance.Localization.FormatString("Items." + scoreIndicatorTag);
            bool hasMultiplier = leaderboardEvent.GetScoring().HasScoreMultiplier;
            // An empty string lets the same description format run without the multiplier
            // sentence.
            string firstTryDesc = hasMultiplier ? Root.Instance.Localization.FormatString("UI.FirstTimeScoreMultiplier") : string.Empty;

            textTitle.HtmlText = title;
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoTopLeaderboard", scoreIndicator, firstTryDesc);

            FlashTools.VerticalCenterDisplayObject(panel, textDesc, btnClose);
            FlashTools.LoadItem(panel.render, scoreIndicatorTag, 2.5f, false, 150f, 0f);
            panel.textOne.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoLeftLeaderboard");
            panel.textTwo.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoRightLeaderboard", scoreIndicator);
            panel.textThree.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoBottomLeaderboard");
            panel.textFirstTry.HtmlText = hasMultiplier ? Root.Instance.Localization.FormatString("UI.FirstTry") : string.Empty;
            panel.iconDouble.Visible = hasMultiplier;
            
            // The tap handler is subscribed only in this callback, so a tap cannot start the hide
            // animation while the show animation is still running.
            FlashTools.StartShowAnimation(new DisplayObject[] { textTitle, textDesc }, new DisplayObject[] { panel }, new DisplayObject[] { btnClose }, new object[] { bg }, () => {
                btnClose.TouchTap += BtnClose_TouchTap;
                FlashTools.DisableUiInput(false, Name);
            });
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent) {
            // Input stays disabled for the whole hide animation, so repeated taps cannot start
            // another hide.
            FlashTools.DisableUiInput(true, Name);
            FlashTools.StartHideAnimation(new DisplayObject[] { textTitle, textDesc }, new DisplayObject[] { panel }, new DisplayObject[] { btnClose }, new object[] { bg }, () => {
                // Input is re-enabled before removal, since nothing else in this menu enables it
                // after the hide.
                FlashTools.DisableUiInput(false, Name);
                Root.Instance.MenuStack.Remove(this);
            });
        }

        /// <summary>
        /// The back key is routed to btnClose, so it follows the same hide-and-remove path.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
