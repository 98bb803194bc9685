/*
 * Shows a screen that offers the battle pass as an in-app purchase. ShowScreen opens it only when
 * a purchasable item exists and the pass is not yet owned; otherwise it shows a "try again later"
 * popup. When added to the stage, the screen swaps in an alternate close button under the no-IAP
 * restriction and shifts its layout groups. It then fills in the localized texts and price, poses
 * the featured character, and creates a BattlePassControl bound to the buy button. Tap handlers
 * are attached only after the show animation finishes, and an EnterFrame handler refreshes the
 * event countdown until it runs out or the screen leaves the stage.
 */
using Ixtarex.Aspects;
using Game.Characters.Animators;
using UserInterface;
using UserInterface.Components;
using UserInterface.Redirections;
using UserInterface.MovieClips;
using Game;
using Game.Components;
using Game.DataTables;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;
using Game.SideProgress.BattlePass;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.Scoring;
using Game.Tracking;

namespace UserInterface.Screens
{
    public class BuyBattlePass : UIMenu
    {
        [Fast] public TemplateBg bg;

        [Fast] public UITimer timer;

        [Fast] public Textfield textTitle;

        [Fast] public Textfield textDesc;

        [Fast] public Textfield textBottom;

        [Fast] public Textfield textShopDesc;

        [Fast] public Textfield textPassAvailability;

        [Fast] public UIButton btnInfo;

        [Fast] public UIButton btnBuy;

        [Fast] public UIButton btnClose;

        [Fast] public UIButton btnCloseOFT;

        [Fast] public MovieClip extraLife;

        [Fast] public MovieClip render;

        [Fast] public MovieClip loot;

        /// <summary>
        /// Created in OnAddedToStage from the IAP item and btnBuy. BtnBuy_TouchTap relies on it,
        /// which is safe because that handler is attached only after creation.
        /// </summary>
        [Fast] private BattlePassControl battlePassControl;

        public static void ShowScreen()
        {
            BattlePassDataProvider battlePassDataProvider = GameApplication.Instance.World
                .GetGlobalComponent<BattlePassDataProvider>();

            // Both conditions are required: an IAP item must be available and the pass must not
            // already be purchased.
            if (battlePassDataProvider.GetIapItem() != null && !battlePassDataProvider.IsBattlePassPurchased)
            {
                FlashTools.PushScreenWithBlurAsync(new BuyBattlePass()).FireAndForgetTask();
            }
            else
            {
                // Passes false, as the end of the show animation does, so input is not left
                // disabled when no screen is pushed.
                FlashTools.DisableUiInput(false);
                var eventManager = GameApplication.Instance.World.GetGlobalComponent<Game.Scripts.Events.EventManager>();
                var localization = GameApplication.Instance.World.GetLocalization();
                eventManager.UI_ShowOKPopup?.Invoke(null,localization.FormatString("UI.TryAgainLater"),false, null);
            }
        }

        /// <summary>
        /// Reads the field on each access, so after btnClose is replaced by btnCloseOFT, the back
        /// key presses the replacement.
        /// </summary>
        [Fast] public override InteractiveObject BackKeyHandler => btnClose;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            Anchor(HorizontalAnchor.CENTER);

            bg.BgTemplateName = "Templates/BGRadial/BgPurchasePowerup.tx";

            var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
            // Assumes the active provider is a BattlePassRewarding whose social event is a
            // BattlePassProgressEvent, since the next line dereferences eventData directly.
            var eventData = (battlePassDataProvider.GetActiveProvider() as BattlePassRewarding)?.SocialEvent as BattlePassProgressEvent;
            var passiveLifeReward = eventData.Rewarding.PassiveLifeReward;

            // Under the no-IAP restriction, btnCloseOFT takes btnClose's vertical position and the
            // "UI.Exit" label, then replaces the field. The animations, the handler wiring and the
            // back key then all use it. Otherwise the alternate button is simply removed.
            if(GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.NO_IN_APP_PURCHASE))
            {
                btnCloseOFT.Y = btnClose.Y;
                RemoveChild(btnClose);
                btnCloseOFT.LabelID = "UI.Exit";
                btnClose = btnCloseOFT;
            }
            else
            {
                RemoveChild(btnCloseOFT);
            }

            //TOP LAYOUT
            var topLayoutObjects = new DisplayObject[]
            {
                textPassAvailability,
                timer,
                btnInfo,
                textTitle
            };

            // Pushes the top group down by the notch height so it clears the screen cutout.
            foreach (var child in topLayoutObjects)
            {
                child.Y += Root.topNotchSize;
            }

            //CENTER LAYOUT
            var centerLayoutObjects = new DisplayObject[]
            {
                render,
                extraLife,
                loot,
                textDesc,
                textBottom
            };

            // Moves render to the viewport's vertical center and keeps the rest of the group at
            // the same offsets from it. For example, a height of 1000 with render.Y at 300 gives
            // deltaY 200, and every object in the group moves down 200.
            var deltaY = Root.Instance.LocalViewport.Height / 2 - render.Y;
            foreach (var child in centerLayoutObjects)
            {
                child.Y += deltaY;
            }

            // BREAK_WORD lets long localized strings wrap mid-word instead of spilling out of
            // their fields.
            textTitle.AntiSpillType = textDesc.AntiSpillType = textBottom.AntiSpillType = textShopDesc.AntiSpillType =
                textPassAvailability.AntiSpillType = AntiSpillType.BREAK_WORD;

            // The featured reward's Id serves both as the localization key suffix and as the key
            // into CharacterDataTable further down.
            var characterId = battlePassDataProvider.PremiumFeaturedReward.Reward.Id;
            var characterLocalized = Root.Instance.Localization.FormatString("Characters." + characterId);

            textTitle.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(
                "UI.EventVacationPassScreenTitle",
                characterLocalized));

            textDesc.HtmlText = Root.Instance.Localization.FormatString(
                "UI.EventVacationPassScreenTop",
                (string)eventData.BattlePassTheme,
                characterLocalized);

            textBottom.HtmlText = Root.Instance.Localization.FormatString(
                battlePassDataProvider.BattlePassType == BattlePassType.Tier
                    ? "UI.EventVacationPassScreenBottomTier"
                    : "UI.EventVacationPassScreenBottom");

            textShopDesc.HtmlText = Root.Instance.Localization.FormatString("UI.IAP_Desc");
            textPassAvailability.HtmlText = Root.Instance.Localization.FormatString("UI.EventPassAvailability");

            var iapItem = battlePassDataProvider.GetIapItem();

            // Falls back to the string "-1" when no IAP item is found at this point.
            btnBuy.Label = Root.Instance.Localization.FormatNumber(iapItem?.PriceISO ?? "-1");

            if (GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.NO_IN_APP_PURCHASE))
            {
                // Under the no-IAP restriction, the buy button's scale is reset to 1 on both axes.
                btnBuy.ScaleX = btnBuy.ScaleY = 1f;
            }

            // The buttons and timer are anchored first because the next two placements read their
            // final bounds.
            btnBuy.Anchor(VerticalAnchor.BOTTOM, 228f);
            btnInfo.Anchor(HorizontalAnchor.RIGHT, 16f);
            timer.Anchor(HorizontalAnchor.LEFT, 16f);

            // Right-aligns the availability text 16 units to the left of the timer's left edge.
            textPassAvailability.X = timer.GetBounds(this).Left - 16f - textPassAvailability.Width;

            // Places the shop description so its bottom sits 16 units above the buy button's top.
            textShopDesc.Y = btnBuy.GetBounds(this).Top - 16f - textShopDesc.Height;

            // Frame 1 shows the new maximum life as passiveLifeReward + 5. For example, a reward
            // of 2 displays "7". Frame 0 is used when there is no passive life reward.
            if (passiveLifeReward > 0)
            {
                extraLife.GotoAndStop(1);
                ((extraLife.GetChildByName("textMaxLife")) as Textfield).HtmlText =
                    Root.Instance.Localization.FormatString("UI.BuyBattlePassMaximumLife");

                ((extraLife.GetChildByName("textNewLifeAmount")) as Textfield).HtmlText =
                    (passiveLifeReward + 5).ToString();
            }
            else
            {
                extraLife.GotoAndStop(0);
            }

            var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            var characterData = characterDataTable.Characters[characterId];

            var character = FlashTools.LoadCharacter(render, characterData);
            var animationController = character.GetComponent<CharacterAnimationController>();
            // Freezes the loaded character in the neutral pose. The call is skipped if the
            // character has no animation controller.
            animationController?.DisableAnimatorWithClip("pose_neutral", 0f);

            battlePassControl = new BattlePassControl(iapItem, btnBuy);
            EnterFrame += BuyBattlePass_EnterFrame;

            SetRedirections();
            StartShowAnimation();
        }

        private void SetRedirections()
        {
            // Redirections that nothing else handles fall back to popping this screen.
            RedirectionHandler.SetUnhandled(UnhandledRedirection.Popping);
        }

        private void StartShowAnimation()
        {
            // The two arrays animate as separate groups. Handlers are attached only in the
            // completion callback, so taps during the animation do nothing.
            FlashTools.StartShowAnimation(
                new DisplayObject[]
                {
                    textTitle,
                    timer,
                    textPassAvailability,
                    btnInfo,
                    extraLife,
                    render,
                    loot,
                },
                new DisplayObject[]
                {
                    textDesc,
                    textBottom,
                    textShopDesc,
                    btnBuy,
                    btnClose
                },
                () =>
                {
                    FlashTools.DisableUiInput(false);
                    btnInfo.TouchTap += BtnInfo_TouchTap;
                    btnBuy.TouchTap += BtnBuy_TouchTap;
                    btnClose.TouchTap += BtnClose_TouchTap;
                }
            );
        }

        private void BtnInfo_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.PushScreenWithBlurAsync(new VillainPassInfo()).FireAndForgetTask();
        }

        private void BtnBuy_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Disabled before purchasing so repeated taps cannot start a second purchase. Nothing
            // in this class re-enables it.
            btnBuy.Enabled = false;
            battlePassControl.BuyIapItem(GameTrackingComponent.Screen.BATTLE_PASS_PURCHASE_SCREEN);
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input stays disabled during the hide animation, and the menu is popped once the
            // animation completes.
            FlashTools.DisableUiInput(true);

            FlashTools.StartHideAnimation(
                new DisplayObject[]
                {
                    textTitle,
                    timer,
                    textPassAvailability,
                    btnInfo,
                    extraLife,
                    render,
                    loot,
                },
                new DisplayObject[]
                {
                    textDesc,
                    textBottom,
                    textShopDesc,
                    btnBuy,
                    btnClose
                },
                () =>
                {
                    Root.Instance.MenuStack.Pop();
                }
            );
        }

        private void BuyBattlePass_EnterFrame(object sender, EventArgs e)
        {
            // Unsubscribes itself once the screen is no longer on a stage.
            if (Stage == null)
            {
                EnterFrame -= BuyBattlePass_EnterFrame;
                return;
            }

            var timeManager = Root.GetGlobalComponent<TimeManager>();
            var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();

            TimeSpan remainingTime = TimeSpan.Zero;

            // When the event is inactive, remainingTime stays zero. The timer then shows zero and
            // the check below unsubscribes the handler.
            if (battlePassDataProvider.IsEventActive)
            {
                remainingTime = timeManager.GetRemainingServerTime(battlePassDataProvider.GetEventEndTime());
            }

            timer.Label = Root.Instance.Localization.FormatDuration(remainingTime, 2);

            // Stops updating once the countdown reaches or passes zero, leaving the last label in
            // place.
            if (remainingTime <= TimeSpan.Zero)
            {
                EnterFrame -= BuyBattlePass_EnterFrame;
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // Also unsubscribes here, so the handler stops even if it never ran after removal.
            EnterFrame -= BuyBattlePass_EnterFrame;
        }
    }
}
