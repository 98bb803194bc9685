/*
 * Shows a full-screen battle pass info panel. When the panel is added to the stage, it fills seven
 * localized description lines, positions the content block, starts a per-frame countdown and
 * animates its elements in. The close button is hooked only after the show animation ends, and it
 * is unhooked on the first tap, so the hide animation that pops the menu runs once. Each frame,
 * the countdown reads the global battle pass data provider and time manager, and it stops once no
 * time remains. Removal from the stage detaches both handlers.
 */
using Game.Components;
using Game.SideProgress.BattlePass;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class BattlePassInfo : UIMenu
    {
        public TemplateBg bg;
        public UITimer timer;
        public Textfield textTitle;
        public MovieClip content;
        public MovieClip battlePassImage;
        public MovieClip stars;
        public UIButton btnClose;

        public override InteractiveObject BackKeyHandler => btnClose;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            Anchor(HorizontalAnchor.CENTER);
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();

            var featuredRewardId = battlePassDataProvider.PremiumFeaturedReward.Reward.Id;
            // The reward id is looked up under the "Characters." prefix, so the featured reward is
            // treated as a character for its display name.
            var featuredRewardName = Root.Instance.Localization.FormatString("Characters." + featuredRewardId);
            var unlockLevel = battlePassDataProvider.UnlockLevel.ToString();
            var eventTitle = Root.Instance.Localization.FormatString(battlePassDataProvider.GetActiveProvider().TitleText);
            // The layout must contain Textfields named textDesc_0 to textDesc_6. A missing or
            // differently typed child makes the cast yield null, and the next line then throws a
            // NullReferenceException.
            for (int i = 0; i < 7; i++)
            {
                var textDesc = content.GetChildByName("textDesc_" + i) as Textfield;
                textDesc.AntiSpillType = AntiSpillType.ANTI_SPILL_ALL;

                string argument = null;
                if (i == 0 || i == 1)
                {
                    argument = featuredRewardName;
                }
                else if (i == 5)
                {
                    argument = eventTitle;
                }
                else if (i == 6)
                {
                    argument = unlockLevel;
                }

                textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventVacationPassInfoDesc_" + i, argument);
            }

            timer.Anchor(HorizontalAnchor.RIGHT, 16);

            textTitle.AntiSpillType = AntiSpillType.ANTI_SPILL_ALL;
            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.EventVacationPassInfoTitle");

            // Places content halfway between the image bottom and the close button top, with both
            // measured in this menu's coordinates. For example, a button top of 900 and an image
            // bottom of 500 give 900 - (400 / 2) = 700.
            content.Y = btnClose.GetBounds(this).Top
                - ((btnClose.GetBounds(this).Top - battlePassImage.GetBounds(this).Bottom) / 2);

            // The handler refreshes the countdown label every frame until the time runs out or the
            // menu leaves the stage.
            EnterFrame += BuyBattlePassInfo_EnterFrame;
            StartShowAnimation();
        }

        void StartShowAnimation()
        {
            FlashTools.StartShowAnimation(
                new DisplayObject[] { textTitle, timer, battlePassImage, stars },
                new DisplayObject[] { content, btnClose },
                () =>
                {
                    // Attaching the tap handler only in the completion callback means taps during
                    // the show animation do nothing.
                    btnClose.TouchTap += BtnClose_TouchTap;
                });
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unsubscribing before the hide animation starts keeps further taps from starting a
            // second hide and a second Pop.
            btnClose.TouchTap -= BtnClose_TouchTap;
            StartHideAnimation();
        }

        void StartHideAnimation()
        {
            FlashTools.StartHideAnimation(
                new DisplayObject[] { textTitle, timer, battlePassImage, stars },
                new DisplayObject[] { content, btnClose },
                () =>
                {
                    Root.Instance.MenuStack.Pop();
                });
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // Both handlers are detached so that neither the countdown nor the button keeps this
            // removed menu alive or active.
            EnterFrame -= BuyBattlePassInfo_EnterFrame;
            btnClose.TouchTap -= BtnClose_TouchTap;
        }

        void BuyBattlePassInfo_EnterFrame(object sender, EventArgs e)
        {
            if (Stage == null)
            {
                // Hack: This should not happen.
                EnterFrame -= BuyBattlePassInfo_EnterFrame;
                return;
            }

            var timeManager = Root.GetGlobalComponent<TimeManager>();
            var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();

            // When the event is inactive, the remaining time stays zero. The label then shows
            // zero, and the check below stops further updates.
            TimeSpan timeRemaining = TimeSpan.Zero;
            if (battlePassDataProvider.IsEventActive)
            {
                timeRemaining = timeManager.GetRemainingServerTime(battlePassDataProvider.GetEventEndTime());
            }

            timer.Label = Root.Instance.Localization.FormatDuration(timeRemaining, 2);

            // A zero or negative remaining time detaches the handler, so the label keeps its last
            // formatted value.
            if (timeRemaining <= TimeSpan.Zero)
            {
                EnterFrame -= BuyBattlePassInfo_EnterFrame;
            }
        }
    }
}
