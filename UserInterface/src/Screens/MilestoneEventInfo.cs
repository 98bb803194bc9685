/*
 * Displays an info screen for a collection saga map event. On entering the stage it blocks UI
 * input, fills the texts from the event's title, score indicator item, character and first-try
 * multiplier, and starts loading a character render in the background. It then plays a show
 * animation whose completion re-enables input and hooks up the close button. Closing unhooks the
 * button, plays the hide animation over the same object groups and then removes the screen from
 * the menu stack. The cancellation source made on stage entry is shared with the character load
 * and is canceled on removal from stage.
 */
namespace UserInterface.Screens
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Disposables;
    using System.Threading;
    using System.Threading.Tasks;
    using Game;
    using Game.Characters.Animators;
    using Game.DataTables;
    using Game.SocialEvents.ConcreteEvents;
    using Game.SocialEvents.Scoring;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Util;
    using UserInterface.Components;

    [FastAccess]
    public class MilestoneEventInfo : UIMenu
    {
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public Textfield textOne;
        public Textfield textTwo;
        public Textfield textThree;
        public Textfield textFirstTry;
        public UIProgressBar progressBar;
        public UIButton btnClose;

        public MovieClip render;
        public MovieClip reward;
        public MovieClip iconDouble;
        public MovieClip stars;
        public MovieClip iconChest;
        public MovieClip arrow1;
        public MovieClip arrow2;
        public MovieClip iconEvent;

        /// <summary>
        /// Created on each stage entry. Its token goes to the character load, and it is canceled in
        /// OnRemovedFromStage.
        /// </summary>
        private CancellationTokenSource cts;
        private DisplayObject[] topObjects;
        private DisplayObject[] bottomObjects;
        private DisplayObject[] buttonObjects;
        /// <summary>
        /// A list rather than an array because LoadCharacter appends the loaded character after the
        /// screen is set up.
        /// </summary>
        private List<object> fadeObjects;

        private CollectionSagaMapEvent milestoneEvent;

        public MilestoneEventInfo(CollectionSagaMapEvent milestoneEvent) => this.milestoneEvent = milestoneEvent;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Input stays blocked until the show animation's completion callback turns it back on,
            // so taps cannot land mid-animation.
            FlashTools.DisableUiInput(true, this.Name);
            base.OnAddedToStage(sender, e);

            // Must be set before LoadCharacter starts, because that method reads this.cts.Token
            // before its first await.
            this.cts = new CancellationTokenSource();
            // Not awaited. The rest of the screen builds and animates while the character loads.
            this.LoadCharacter().FireAndForgetTask();

            this.bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            UserInterface.MovieClips.Topbar.Instance.Hide(true);
            this.Anchor(HorizontalAnchor.RIGHT);

            this.progressBar.SetInitValue(0.7f);

            this.topObjects = new DisplayObject[] { this.textTitle, this.textDesc };
            this.bottomObjects = new DisplayObject[] { this.render, this.textOne, this.textTwo, this.textThree, this.textFirstTry, this.stars, this.arrow1, this.arrow2, this.iconChest, this.iconDouble, this.reward, this.progressBar, this.iconEvent };
            this.buttonObjects = new DisplayObject[] { this.btnClose };
            this.fadeObjects = new List<object>() { this.bg };

            this.textTitle.AntiSpillType = this.textDesc.AntiSpillType = this.textOne.AntiSpillType = this.textTwo.AntiSpillType = this.textThree.AntiSpillType = AntiSpillType.ListItem;

            var title = Root.Instance.Localization.FormatString(this.milestoneEvent.EventTitle);
            // The cast requires the event's Scoring to be a TileCollectScoring and throws
            // otherwise.
            var scoreIndicator = ((TileCollectScoring)this.milestoneEvent.Scoring).ScoreIndicatorTag;
            var scoreIndicatorTextId = Root.Instance.Localization.FormatString($"Items.{scoreIndicator}");
            var character = Root.Instance.Localization.FormatString($"Characters.{this.milestoneEvent.ShowableCharacter}");
            var hasFTM = this.milestoneEvent.GetScoring().HasScoreMultiplier;
            // The translated first-try wording is passed as a format argument, and the empty string leaves that
            // slot blank when there is no multiplier.
            var ftm = hasFTM ? Root.Instance.Localization.FormatString("UI.FirstTimeScoreMultiplier") : string.Empty;

            // The event icon is loaded only for a non-empty tag. Otherwise iconEvent keeps
            // whatever it already shows.
            if (!string.IsNullOrEmpty(scoreIndicator))
            {
                FlashTools.LoadItem(this.iconEvent, scoreIndicator);
            }

            this.textTitle.HtmlText = title;
            this.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoTopSagaMapCollection", scoreIndicatorTextId, ftm);
            this.textOne.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoLeftSagaMapCollection", scoreIndicatorTextId);
            this.textTwo.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoRightSagaMapCollection");
            this.textThree.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoBottomSagaMapCollection", character);
            // The first-try text and the double icon are shown together, and only when the scoring
            // has a multiplier.
            this.textFirstTry.HtmlText = hasFTM ? Root.Instance.Localization.FormatString("UI.FirstTry") : string.Empty;
            this.iconDouble.Visible = hasFTM;

            // The close handler is subscribed only once the show animation ends, so closing cannot
            // start during it.
            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                FlashTools.DisableUiInput(false, Name);
                this.btnClose.TouchTap += BtnClose_TouchTap;
            }, null);
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unsubscribing first means further taps during the hide animation cannot start a
            // second hide.
            this.btnClose.TouchTap -= BtnClose_TouchTap;
            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                Root.Instance.MenuStack.Remove(this);
            }, null);
        }

        private async Task LoadCharacter()
        {
            // If the event, its main character, the reward or its Id is null, the pattern fails
            // and no character is loaded.
            if (this.milestoneEvent?.MainCharacter?.Reward?.Id is string rewardId)
            {
                var charDataTable = Root.GetGlobalComponent<CharacterDataTable>();
                var data = charDataTable.Characters[rewardId];
                var go = await FlashTools.LoadCharacterAsync(this.render, data, false, null, this.cts.Token);
                // A null result means nothing was created, so nothing is added to the fade group
                // or posed.
                if (go != null)
                {
                    // Adding the character to the fade group lets the hide animation fade it along
                    // with the background.
                    this.fadeObjects.Add(go);
                    go.GetComponent<CharacterAnimationController>().ForceAnimation("pose_neutral", 0.0f);
                }
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // The null-conditional covers the case where the screen is removed without ever having
            // been added, so cts was never created.
            this.cts?.Cancel();
        }

        /// <summary>
        /// The back key is routed to the close button, which gives it the same hide-and-remove
        /// path.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
