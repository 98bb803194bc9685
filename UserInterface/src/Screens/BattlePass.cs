/*
 * Full-screen menu that shows the battle pass tiers as a vertical scrolling list under a header
 * with a progress bar toward the next tier and a countdown to the event end. When the screen is
 * added to the stage it disables UI input, fits its elements to the viewport width and the top
 * notch, builds the list and hooks a per-frame timer update. On focus it either handles a purchase
 * redirection or refreshes: it finds the first claimable reward, fills the list (rows come from
 * CreateBattlePassTierItem) and, when a tier was just unlocked, runs a coroutine that fills the
 * bar, opens lock and line effects and moves the highlight to the next tier. Row creation reads
 * the shared fields tierUnlockHappens, forceShowGoldLocks and the first-claimable category and
 * tier, so these must be set before the list builds rows. Removal from the stage stops the timer,
 * cancels the running coroutine and cancels the token passed to the header asset load.
 */
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Ixtarex.VSS;
using Game;
using Game.Components;
using Game.Scripts;
using Game.Scripts.Events;
using Game.SideProgress.BattlePass;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Game.Tutorials;
using Game.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using static Ixtarex.Engine.UI.Flash.Display.MovieClip;
using static UserInterface.Utils.TweenExtension;

namespace UserInterface.Screens
{
    /// <summary>
    /// Each instance is built for one showing: the constructor takes a snapshot of whether an
    /// unlock animation is pending and picks the content for the active event.
    /// </summary>
    public class BattlePass : UIMenu, IFastAccess
    {
        /// <summary>
        /// Redirection handled by HandleBattlePassRedirection; when JustPurchased is true the
        /// screen refreshes with premium rewards drawn locked and then plays the gold-lock opening
        /// animation.
        /// </summary>
        public class Redirection : UserInterface.Redirections.Redirection
        {
            public bool JustPurchased { get; private set; }
            public Redirection() { }
            public Redirection(bool justPurchased)
            {
                JustPurchased = justPurchased;
            }
        }

        /// <summary>
        /// Track that holds the first claimable reward found by FindFirstClaimButton; Unknown means
        /// no tier has an unlocked reward on either track.
        /// </summary>
        private enum RewardType
        {
            Unknown = 0,
            Free = 1,
            Premium = 2,
        }

        public TemplateBg bg;
        public MovieClip topBg;
        public BattlePassButton battlePassButton;
        public BattlePassFreeButton battlePassFreeButton;
        public UIButton btnInfo;
        public UIButton btnClose;
        public UIButton btnCloseOFT;
        public UITimer timer;
        public MovieClip iconUnlockTick;
        public MovieClip scrollArea;
        public MovieClip bottomMask;
        public UIScrollingList scrollingList;
        public CollectionEventProgressBar collectionProgress;
        /// <summary>
        /// Written by FindFirstClaimButton and read by row creation, the unlock animation and the
        /// purchase animation; the tier value is a zero-based list index and can be -1 when there
        /// are no tiers.
        /// </summary>
        private RewardType categoryOfFirstClaimableReward;
        private int tierOfFirstClaimableReward;
        /// <summary>
        /// Filled by StartShowAnimation and handed to the hide animation, so they are null until
        /// OnAddedToStage has run.
        /// </summary>
        private DisplayObject[] topObjects, bottomObjects;
        /// <summary>
        /// tierUnlockHappens starts as the data provider's ShouldShowBattlePass and is cleared as
        /// soon as the unlock animation starts; forceShowGoldLocks stays true only while the
        /// purchase animation runs, so rows built in that window show premium rewards locked.
        /// </summary>
        private bool tierUnlockHappens, forceShowGoldLocks;
        /// <summary>
        /// Holds only the most recently started coroutine, which OnRemovedFromStage cancels.
        /// </summary>
        private Coroutine animationCoroutine;
        /// <summary>
        /// Listed under the UI debug category; pushes a new instance with a blurred backdrop.
        /// </summary>
        [Ixtarex.Engine.UI.Diagnostics.Debug("UI")]
        public static async void ShowBattlePassScreen() => await FlashTools.PushScreenWithBlurAsync(new BattlePass());
        /// <summary>
        /// Created in OnAddedToStage and cancelled in OnRemovedFromStage; its token is passed to
        /// the header background load.
        /// </summary>
        private CancellationTokenSource cts;
        private readonly BattlePassContent content;
        /// <summary>
        /// Read when the back key is pressed, so it returns whichever close button InitCloseButton
        /// left in btnClose.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;
        public Action TutorialScrollingFinished { get; set; }
        /// <summary>
        /// These properties look up global components on every access instead of caching them.
        /// </summary>
        private BattlePassDataProvider battlePassData => Root.GetGlobalComponent<BattlePassDataProvider>();
        /// <summary>
        /// Null when the active provider is not a BattlePassRewarding, which makes
        /// CreateBattlePassContent throw.
        /// </summary>
        private Game.SocialEvents.SocialEvent BattlePassEvent => (battlePassData.GetActiveProvider() as BattlePassRewarding)?.SocialEvent;
        private TimeManager timeManager => Root.GetGlobalComponent<TimeManager>();
        /// <summary>
        /// Distance by which the scroll area starts above the bottom of the header background; used
        /// for both the scroll area position and the list's inner height.
        /// </summary>
        private const float topBgOffset = 166;

        public BattlePass()
        {
            // Taken before any layout, because InitProgressBar, row creation and SuccessfulFocusIn
            // all branch on this value.
            tierUnlockHappens = battlePassData.ShouldShowBattlePass;
            // Built in the constructor so that an unsupported event type throws before the screen
            // is pushed.
            content = CreateBattlePassContent();
        }

        private BattlePassContent CreateBattlePassContent()
        {
            // Type switch on the active event: progress events and collection events each get
            // their own content; null or any other type throws NotSupportedException.
            switch (BattlePassEvent)
            {
                case BattlePassProgressEvent progress:
                    return BattlePassContent.From(progress);
                case CollectionEvent collect:
                    return BattlePassContent.From(collect);
                default:
                    throw new NotSupportedException();
            }
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            // Input stays disabled during layout; StartShowAnimation re-enables it unless a
            // tutorial is running.
            FlashTools.DisableUiInput();
            Topbar.Instance.Hide(true);
			// Must exist before InitTopBackground, which reads cts.Token.
			cts = new CancellationTokenSource();

            // The layout is built for a width of 1080; on a wider viewport the whole screen moves
            // right by half the extra width, for example 1440 gives 360 extra and X = 180, while a
            // narrower viewport leaves X unchanged.
            float extraScreenWidth = Root.Instance.LocalViewport.Width - 1080;
            if (extraScreenWidth > 0)
            {
                X = extraScreenWidth / 2;
            }

            // Order matters: InitBottomMask sets scrollArea.Width, which InitScrollArea uses to
            // center the area, and InitScrollingList sizes the list from the scroll area, the mask
            // and the header bounds.
            InitBackground();
            AdjustObjectsForNotch();
            InitCloseButton();

            // InitTopBackground is async void, so only its code before the first await runs here;
            // the height change after the image loads happens after the scroll area has been laid
            // out.
            InitTopBackground();
            InitProgressBar();
            InitBottomMask();
            InitScrollArea();

            InitScrollingList();

            // Both anchors keep a 16-unit margin from the screen edge.
            btnInfo.Anchor(HorizontalAnchor.RIGHT, 16);
            timer.Anchor(HorizontalAnchor.LEFT, 16);

            btnInfo.TouchTap += BtnInfo_TouchTap;
            btnClose.TouchTap += BtnClose_TouchTap;

            // Drives the countdown label every frame until the event ends or the screen leaves the
            // stage.
            EnterFrame += BattlePass_EnterFrame;

            // Redirections are registered before the first focus so that OnFocusIn can process a
            // pending one.
            SetRedirections();
            StartShowAnimation();
        }

        private void InitBackground()
        {
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
        }

        private void AdjustObjectsForNotch()
        {
            // Elements pushed down by the notch height; the header background is not in this list
            // and instead grows by the notch height once its bitmap loads.
            var displayObjects = new DisplayObject[]
            {
                battlePassButton,
                battlePassFreeButton,
                timer,
                btnInfo,
                scrollArea,
                collectionProgress
            };

            for (int index = 0; index < displayObjects.Length; index++)
            {
                var displayObject = displayObjects[index];
                displayObject.Y += Root.topNotchSize;
            }
        }

        private void InitCloseButton()
        {
            // With the EXIT restriction present, the alternative button takes the close button's Y
            // and the "UI.Exit" label and replaces it in the field, so the tap handler,
            // BackKeyHandler and the hide group all use it; otherwise the alternative button is
            // removed.
            if (GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.EXIT))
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
        }

        private async void InitTopBackground()
        {
            // Spans the whole viewport and centers on 540, half of the design width: for a 1440
            // viewport the width is 1440 and X = 540 - 720 = -180, which with the screen's own X
            // of 180 puts the left edge at stage 0.
            topBg.Width = Root.Instance.LocalViewport.Width;
            topBg.X = 540 - topBg.Width / 2;

            // The background image is loaded only while the event is active; a failed load leaves
            // topBg unchanged.
            if (battlePassData.IsEventActive)
            {
                string topBgPath = content.MainScreenBackground.AssetPath;
                bool success = await FlashTools.LoadIrisAssetAsync(topBgPath, topBg, cts.Token);

                if (success)
                {
					// The loaded bitmap's scale is reset to 1 and the header grows by the notch
					// height to cover the area the other elements were pushed down from.
					var bmp = topBg.Children.OfType<Bitmap>().FirstOrDefault();
					if (bmp != null)
					{
						bmp.ScaleX = bmp.ScaleY = 1;
						topBg.Height += Root.topNotchSize;
					}
                }
            }
        }

        private void InitProgressBar()
        {
            // Without a BattlePassRewarding provider the progress bar is hidden and nothing else
            // here runs.
            var rewarding = battlePassData.GetActiveProvider() as BattlePassRewarding;
            if (rewarding != null)
            {
                int lastUnlockedItemIndex = battlePassData.LastUnlockedItemIndex;
                int collectedTokensForNextTier = battlePassData.CollectedTokensForNextTier;
                int requiredTokensForNextTier = battlePassData.RequiredTokensForNextTier;

                // With an unlock pending, the bar starts at the state of the tier being completed,
                // before the animation fills it. prevCollected = prevRequired + collectedForNext -
                // score, clamped at 0; for example 100 + 30 - 90 = 40 gives 40/100 and a bar at
                // 0.4. Milestone is indexed with lastUnlockedItemIndex directly, so the Max on the
                // label does not guard that lookup.
                if (tierUnlockHappens)
                {
                    int currentScore = rewarding.SocialEvent.GetScoring().ScoreGained;
                    int prevRequired = rewarding.Milestone[lastUnlockedItemIndex].RequiredTokens;
                    int prevCollected = Math.Max(0, prevRequired + collectedTokensForNextTier - currentScore);
                    
                    collectionProgress.SetInitValue((float)prevCollected / prevRequired);
                    collectionProgress.textProgress.HtmlText = Root.Instance.Localization.FormatString("common.AvailablePerRequired", prevCollected, prevRequired);
                    collectionProgress.tier.Label = Math.Max(0, lastUnlockedItemIndex).ToString();
                }
                else
                {

                    // Zero required tokens is shown as a full bar with no text and the last
                    // unlocked tier's label.
                    if (requiredTokensForNextTier == 0)
                    {
                        collectionProgress.SetInitValue(1);
                        collectionProgress.textProgress.HtmlText = string.Empty;
                        collectionProgress.tier.Label = lastUnlockedItemIndex.ToString();
                    }
                    else
                    {
                        // Shows progress toward the next tier, for example 30 of 120 gives a bar
                        // at 0.25, and labels the tier one past the last unlocked one.
                        collectionProgress.SetInitValue((float)collectedTokensForNextTier / requiredTokensForNextTier);
                        collectionProgress.textProgress.HtmlText = Root.Instance.Localization.FormatString("common.AvailablePerRequired", collectedTokensForNextTier, requiredTokensForNextTier);
                        collectionProgress.tier.Label = (lastUnlockedItemIndex + 1).ToString();
                    }
                }

                // The score indicator icon is loaded only when the provider supplies a tag.
                string indicatorTag = battlePassData.ScoreIndicatorTag;
                if (!string.IsNullOrEmpty(indicatorTag))
                {
                    FlashTools.LoadItem(collectionProgress.render, indicatorTag, null);
                }

                collectionProgress.Visible = true;
            }
            else
            {
                collectionProgress.Visible = false;
            }
        }

        private void InitBottomMask()
        {
            // The mask sits at the bottom edge of the viewport, and the scroll area gets the same
            // full viewport width.
            bottomMask.Y = Root.Instance.LocalViewport.Height;
            bottomMask.Width = scrollArea.Width = Root.Instance.LocalViewport.Width;
        }

        private void InitScrollArea()
        {
            // Centered on 540 in the same way as the header background.
            scrollArea.X = 540 - scrollArea.Width / 2;
            // Starts topBgOffset above the header's bottom edge in this screen's coordinates, so
            // the list overlaps the header; a header bottom at 900 gives Y = 734.
            scrollArea.Y = topBg.GetBounds(this).Bottom - topBgOffset;
            // Runs from that point down to the bottom edge of the viewport.
            scrollArea.Height = bottomMask.Y - scrollArea.Y;
        }

        private void InitScrollingList()
        {
            scrollingList = new UIScrollingList();
            // The outer bounds match the visible scroll area; the inner bounds start 332 units
            // down and take their height from the header bottom, the mask top and topBgOffset.
            scrollingList.OuterBounds = new Rectangle(0, 0, scrollArea.Width, scrollArea.Height);
            scrollingList.InnerBounds = new Rectangle(0, 332, scrollArea.Width, bottomMask.GetBounds(this).Top - topBg.GetBounds(this).Bottom - topBgOffset);
            scrollingList.Mask = scrollArea;
            scrollingList.Layout = new VerticalLayout()
            {
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.TOP,
                VSpacing = 16
            };
            // Set to a tenth of the visible height, for example 120 for a 1200-high area.
            scrollingList.BoundsStretch = scrollArea.Height * 0.1f;
            // Rows are built on demand by index through CreateBattlePassTierItem.
            scrollingList.CreateItemFunction = CreateBattlePassTierItem;
            // Inserted just above scrollArea in child order and placed at its position; scrollArea
            // also serves as the list's mask.
            AddChildAt(scrollingList, GetChildIndex(scrollArea) + 1);
            scrollingList.X = scrollArea.X;
            scrollingList.Y = scrollArea.Y;
        }

        private void SetRedirections()
        {
            // Automatic handling on focus is off because OnFocusIn calls HandleRedirections itself
            // and uses its result to decide whether to refresh.
            HandleRedirectionsOnFocusIn = false;

            RedirectionHandler.SetComplete<Redirection>(HandleBattlePassRedirection);
        }

        private void HandleBattlePassRedirection(Redirection redirection)
        {
            // While a tutorial runs, the redirection is taken without refreshing the list or
            // playing an animation.
            bool tutorialPlaying = Root.GetGlobalComponent<TutorialManager>()?.CurrentTutorial != null;
            if (tutorialPlaying)
            {
                //Tutorial skip prevention - do nothing here for now.
            }
            else if (redirection.JustPurchased)
            {
                // Must be set before SuccessfulFocusIn so the rows it builds draw premium rewards
                // locked; ShowBuyBattlePassAnim clears the flag when it finishes.
                forceShowGoldLocks = true;
                SuccessfulFocusIn(null);

                animationCoroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(ShowBuyBattlePassAnim());
            }
        }

        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);

            // When a redirection was handled, its handler has already decided whether to refresh,
            // so the regular refresh is skipped.
            bool hasRealRedirections = HandleRedirections();

            if (!hasRealRedirections)
            {
                SuccessfulFocusIn(actionArgs);
            }
        }

        private void SuccessfulFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            // Must run before ItemCount is set, because the rows that get built read the
            // first-claimable fields.
            FindFirstClaimButton();
            scrollingList.ItemCount = battlePassData.GetBattlePassTierCount();
            Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnBattlePassScreenOpened?.Invoke();

            // In a tutorial the list scrolls with an animation; otherwise it jumps to the row
            // above the first claimable one, so tier 5 gives ScrollTo(4) and tier 0 gives Max(0,
            // -1) = 0.
            if (Root.GetGlobalComponent<TutorialManager>()?.CurrentTutorial != null)
                TutorialScrolling(Math.Max(0, tierOfFirstClaimableReward), 500);
            else
                scrollingList.ScrollTo(Math.Max(0, tierOfFirstClaimableReward - 1), 0f);

            // Started after the list is filled, because the coroutine looks up displayed rows by
            // their names.
            if (tierUnlockHappens)
                animationCoroutine = Root.Instance.UIComponents.AddComponent<Coroutine>(ShowUnlockNextTierAnim());
        }

        /// <summary>
        /// Jumps to the second-to-last row, then scrolls back to the row above the target with the
        /// given second argument and waits for ScrollEnd before raising TutorialScrollingFinished.
        /// The local handler unsubscribes itself, so only the first ScrollEnd completes the task; a
        /// second SetResult call would throw.
        /// </summary>
        private async void TutorialScrolling(int tierToScrollTo, int delay)
        {
            scrollingList.ScrollTo(scrollingList.ItemCount - 2, 0.0f);

            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
            void OnTutorialNotified(object sender, MoveEventArgs e)
            {
                scrollingList.ScrollEnd -= OnTutorialNotified;
                taskCompletionSource.SetResult(true);
            }

            scrollingList.ScrollEnd += OnTutorialNotified;
            scrollingList.ScrollTo(tierToScrollTo - 1, delay);

            await taskCompletionSource.Task;

            TutorialScrollingFinished?.Invoke();
        }

        /// <summary>
        /// Scans tiers in order and within each tier checks the premium reward before the free one,
        /// so a tier with both unlocked gives Premium. Row creation compares each tier's Order with
        /// the index stored here, which relies on Order matching list position.
        /// </summary>
        private void FindFirstClaimButton()
        {
            for (int i = 0; i < battlePassData.GetBattlePassTierCount(); i++)
            {
                var tier = battlePassData.GetBattlePassTierAt(i);

                if (tier.ExtraReward.State == RewardState.Unlocked)
                {
                    categoryOfFirstClaimableReward = RewardType.Premium;
                    tierOfFirstClaimableReward = i;
                    return;
                }

                if (tier.FreeReward.State == RewardState.Unlocked)
                {
                    categoryOfFirstClaimableReward = RewardType.Free;
                    tierOfFirstClaimableReward = i;
                    return;
                }
            }

            // With nothing claimable the category is Unknown and the tier falls back to the last
            // unlocked index capped at the last tier; this can be -1, and the scroll calls clamp
            // it with Math.Max.
            categoryOfFirstClaimableReward = RewardType.Unknown;
            tierOfFirstClaimableReward = GameMath.Min(battlePassData.GetBattlePassTierCount() - 1, battlePassData.LastUnlockedItemIndex);
        }

        /// <summary>
        /// Only records the element groups used by the hide animation and re-enables input; no
        /// tween starts here, and during a tutorial input stays disabled.
        /// </summary>
        private void StartShowAnimation()
        {
            topObjects = new DisplayObject[]
            {
                topBg,
                btnInfo,
                timer,
                battlePassButton,
                battlePassFreeButton,
                collectionProgress
            };

            bottomObjects = new DisplayObject[]
            {
                scrollArea,
                scrollingList,
                bottomMask,
                btnClose
            };

            bool tutorialPlaying = Root.GetGlobalComponent<TutorialManager>()?.CurrentTutorial != null;
            if (!tutorialPlaying)
            {
                FlashTools.DisableUiInput(false);
            }
        }

        private void BtnInfo_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Tapping does nothing when the content has no info screen.
            if (content.HasInfoScreen)
            {
                FlashTools.DisableUiInput();
                var infoMenu = new BattlePassProgressionEventInfo(content);
                MoreAsync.FireAndForgetTask(FlashTools.PushScreenWithBlurAsync(infoMenu));
            }
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input stays disabled through the hide animation, and the closed event is raised
            // before it starts.
            FlashTools.DisableUiInput();
			Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnBattlePassScreenClosed?.Invoke();
            StartHideAnimation();
        }

        private void StartHideAnimation()
        {
            // The darkening background and the root object of every BdaeDisplay inside the
            // displayed rows are tweened along with the 2D groups; only displayed rows exist to be
            // found. Every displayed item is cast to BattlePassTier by the foreach.
            List<GameObject> tweenedComponents = new List<GameObject>
            {
                bg.gameObject
            };

            var visibleTiers = scrollingList.GetDisplayedItems();
            foreach (BattlePassTier tier in visibleTiers)
            {
                var enumerator = tier.EnumerateAllChildren<BdaeDisplay>();

                foreach (BdaeDisplay childBdaeDisplay in enumerator)
                {
                    tweenedComponents.Add(childBdaeDisplay.RootObject);
                }
            }

            FlashTools.StartHideAnimation(topObjects, bottomObjects, () =>
            {
                // The menu is popped only after the hide animation completes.
                Root.Instance.MenuStack.Pop();
            }, tweenedComponents);
        }

        /// <summary>
        /// Row factory. The "tier_" + index name is what both animations use to find rows; each
        /// reward gets a highlight flag when it matches the first claimable category and tier, and
        /// the premium reward is drawn locked while forceShowGoldLocks is set or the pass is not
        /// purchased.
        /// </summary>
        private DisplayObject CreateBattlePassTierItem(int itemIndex, object[] args)
        {
            var tierMc = new BattlePassTier();
            tierMc.Name = "tier_" + itemIndex;
            Tier currentTier = battlePassData.GetBattlePassTierAt(itemIndex);

            tierMc.rewardFree.SetupItem(currentTier.FreeReward, RewardType.Free == categoryOfFirstClaimableReward && currentTier.Order == tierOfFirstClaimableReward, false);
            tierMc.rewardPass.SetupItem(currentTier.ExtraReward, RewardType.Premium == categoryOfFirstClaimableReward && currentTier.Order == tierOfFirstClaimableReward, forceShowGoldLocks || !battlePassData.IsBattlePassPurchased);

            // Everything below runs each time the row is added to the stage and reads the flags at
            // that moment, not at creation.
            tierMc.AddedToStage += (sender, e) =>
            {
                // The label shows the zero-based list index.
                tierMc.tier.Label = Root.Instance.Localization.FormatNumber(itemIndex);
                bool showGoldLocks = battlePassData.ShouldShowLock(itemIndex, tierUnlockHappens);

                // During an unlock the highlight sits on the previously unlocked tier, the row it
                // later moves from; otherwise it sits on the first claimable tier.
                tierMc.effect.Visible = tierUnlockHappens ? (battlePassData.PreviousUnlockedItemIndex == itemIndex) : (tierOfFirstClaimableReward == itemIndex);
                // The photo icon is hidden by default and shown only on locked photo-reward rows.
                tierMc.separator.GetChildByName("iconPhoto").Visible = false;

                if (showGoldLocks)
                {
                    // Each animator jumps to the end of the closing clip, with looping off, so the
                    // row appears already locked without playing the clip.
                    var lineEffect = tierMc.separator.LoadTemplate("Templates/UIParticles/EventPassTierLine.tx", 2f, true);
                    var animators = lineEffect.AllComponents.OfType<EmbeddedAnimatorComponent>().ToList();
                    animators.ForEach(a =>
                    {
                        a.Loop = false;
                        a.CurrentClipName = "close_line";
                        a.Time = a.CurrentClipLength;
                    });
                    
                    // Photo-reward rows show the photo icon in place of the gray lock effect.
                    if(!currentTier.IsPhotoReward)
                    {
                        var lockEffect = (tierMc.separator.GetChildByName("iconLock") as DisplayObjectContainer).LoadTemplate("Templates/UIParticles/EventPassGrayLock.tx", 2f, true);
                        lockEffect.UseStencilTest(1);

						animators = lockEffect.AllComponents.OfType<EmbeddedAnimatorComponent>().ToList();
						animators.ForEach(a =>
						{
							a.Loop = false;
							a.CurrentClipName = "close_graylock";
							a.Time = a.CurrentClipLength;
						});
                    }
                    else
                    {
                        tierMc.separator.GetChildByName("iconPhoto").Visible = true;
                    }
                }

                // During an unlock, the row for which IsLastItem is true starts on frame 0 and
                // hides any visible claim button with alpha 0; for the row after the previously
                // unlocked tier, the unlock animation later sets these buttons back to alpha 1.
                if (tierUnlockHappens && battlePassData.IsLastItem(itemIndex))
                {

                    tierMc.tier.GotoAndStop(0);
                    if (tierMc.rewardFree.btnClaim.Visible)
                    {
                        tierMc.rewardFree.btnClaim.Alpha = 0;
                    }
                    if (tierMc.rewardPass.btnClaim.Visible)
                    {
                        tierMc.rewardPass.btnClaim.Alpha = 0;
                    }
                }
                else
                { 
                    // Other rows show their final frame when unlocked and frame 0 when not.
                    tierMc.tier.GotoAndStop(currentTier.IsUnlocked ? tierMc.tier.TotalFrames - 1 : 0);
                }
            };
            return tierMc;
        }

        /// <summary>
        /// Coroutine for the purchase case; each wait polls a Task.Delay once per resumed frame,
        /// with times in milliseconds. It hides the premium claim button of the first claimable
        /// row, opens the gold locks on the displayed rows one at a time, shines the gold
        /// backgrounds, then pops the hidden button back in.
        /// </summary>
        private IEnumerator ShowBuyBattlePassAnim()
        {
            FlashTools.DisableUiInput();

            UIButton btnClaim = null;
            DisplayObject[] battlePassTiers = scrollingList.GetDisplayedItems();

			for (var i = 0; i < battlePassTiers.Length; i++)
			{
				// Matches the name suffix against the tier index, so "tier_12" matches tier 12;
				// when that row is not displayed btnClaim stays null and the final tween is
				// skipped.
				if (battlePassTiers[i] is BattlePassTier battlePassTier && battlePassTier.Name.Substring("tier_".Length) == tierOfFirstClaimableReward.ToString())
				{
					btnClaim = battlePassTier.rewardPass.btnClaim;
					btnClaim.Alpha = 0;
					break;
				}
			}

			var delayTask = Task.Delay(500);
            while (!delayTask.IsCompleted)
                yield return null;

            for (var j = 0; j < battlePassTiers.Length; j++)
            {
                if (battlePassTiers[j] is BattlePassTier battlePassTier)
                {
                    // Each gold lock switches to its opening clip without looping, and its effect
                    // child is enabled.
                    var goldLockObject = battlePassTier.rewardPass.goldLockObject;
                    var lockObjectAnimator = goldLockObject.AllComponents.OfType<EmbeddedAnimatorComponent>().ToList();
                    lockObjectAnimator.ForEach(a =>
                    {
                        a.Loop = false;
                        a.CurrentClipName = "open_goldlock";
                    });

                    goldLockObject.GetChildByName("fx_event_battlePass_goldLock", false).Enabled = true;
                }
                // The 100 ms pause runs after every displayed item, so ten rows take about one
                // second before the 800 ms wait.
                delayTask = Task.Delay(100);
                while (!delayTask.IsCompleted)
                    yield return null;
            }

            delayTask = Task.Delay(800);
            while (!delayTask.IsCompleted)
                yield return null;

            for (var j = 0; j < battlePassTiers.Length; j++)
            {
                if (battlePassTiers[j] is BattlePassTier battlePassTier)
                {
                    var goldBg = battlePassTier.rewardPass.bg.GetChildByName("gold") as MovieClip;

                    // The shine plays from shine_start and stops at shine_end, and the premium
                    // lock icon is hidden.
                    goldBg.GotoAndPlay("shine_start");
                    goldBg.AddFrameScript("shine_end", StopScript);
                    battlePassTier.rewardPass.iconLock.Visible = false;
                }
            }

            delayTask = Task.Delay(500);
            while (!delayTask.IsCompleted)
                yield return null;

            if (btnClaim != null)
            {
                // The target values are the button's current scale, so it grows from 40% of that
                // size and fades in over 300 ms.
                var tween = Tween.To(btnClaim, 300, new TweenProperties(null)
                {
                    FromValues = new
                    {
                        ScaleX = btnClaim.ScaleX * 0.4f,
                        ScaleY = btnClaim.ScaleY * 0.4f,
                        Alpha = 0f
                    },
                    ToValues = new
                    {
                        ScaleX = btnClaim.ScaleX,
                        ScaleY = btnClaim.ScaleY,
                        Alpha = 1f
                    },
                    Ease = Quadratic.EaseInOut
                });

                // The coroutine waits for the tween to finish before clearing the flag.
                var tweenTask = tween.WhenComplete();
				while (tweenTask.IsCompleted == false)
				{
					yield return null;
				}
			}

            // Cleared so rows built after this show the purchased state.
            forceShowGoldLocks = false;
            FlashTools.DisableUiInput(false);
        }

        private IEnumerator ShowUnlockNextTierAnim()
        {
            FlashTools.DisableUiInput();

            var delayTask = Task.Delay(500);
            // Cleared before the first wait so rows built while the animation runs are drawn in
            // their normal state.
            tierUnlockHappens = false;
            while (!delayTask.IsCompleted)
                yield return null;

            PlayMilestoneCompleteSfx();

            // The bar fills from its starting value to 1, and each frame the text shows the
            // current fraction of the previous tier's requirement, for example 0.55 of 100 gives
            // 55/100; the loop waits until the bar reaches 1.
            var progressRewarding = battlePassData.GetActiveProvider() as BattlePassRewarding;
			if (progressRewarding != null)
			{
				int lastUnlockedItemIndex = battlePassData.LastUnlockedItemIndex;

				int prevRequired = progressRewarding.Milestone[lastUnlockedItemIndex].RequiredTokens;
				EventHandler updateProgressBarText = delegate
				{
					collectionProgress.textProgress.HtmlText = Root.Instance.Localization.FormatString("common.AvailablePerRequired", Math.Floor(collectionProgress.CurrentValue * prevRequired), prevRequired);
				};

				collectionProgress.Value = 1;
				EnterFrame += updateProgressBarText;

				while (collectionProgress.CurrentValue < 1)
				{
					yield return null;
				}
				EnterFrame -= updateProgressBarText;

				// An item-received effect plays on the tier label once the bar is full.
				collectionProgress.tier.LoadTemplate("Templates/UIParticles/ItemReceived.tx");
				delayTask = Task.Delay(100);

				while (!delayTask.IsCompleted)
					yield return null;
			}

			// Scrolls to the previously unlocked tier and waits 520 ms for the scroll to settle.
			scrollingList.ScrollTo(battlePassData.PreviousUnlockedItemIndex);
            delayTask = Task.Delay(520);
            while (!delayTask.IsCompleted)
                yield return null;

            var newIndex = battlePassData.PreviousUnlockedItemIndex;
            BattlePassTier battlePassTier;

			// If that tier's row is not displayed after the scroll, the first displayed row is
			// used instead.
			if (scrollingList.GetDisplayedItems().Any(displayedItem => displayedItem.Name == "tier_" + newIndex) == false)
            {
                var newTierIndex = scrollingList.GetDisplayedItems().FirstOrDefault().Name;
                battlePassTier = scrollingList.GetDisplayedItems().Where(displayedItem => displayedItem.Name == newTierIndex).First() as BattlePassTier;
            }
            else
            {
                battlePassTier = scrollingList.GetDisplayedItems().Where(displayedItem => displayedItem.Name == "tier_" + newIndex).First() as BattlePassTier;
            }

			// Rows with a gray lock effect play its opening clip; rows without one, the
			// photo-reward rows, shrink the photo icon to zero width over 400 ms.
			var lockObject = battlePassTier.separator.GetChildByName("iconLock") as DisplayObjectContainer;
            var children = from child in lockObject.Children.OfType<BdaeDisplay>()
                           select child;
            if (children.Count() > 0)
            {
                var bdae = children.FirstOrDefault();
                var lockObjectAnimator = bdae.RootObject.AllComponents.OfType<EmbeddedAnimatorComponent>().ToList();
                lockObjectAnimator.ForEach(a =>
                {
                    a.Loop = false;
                    a.CurrentClipName = "open_graylock";
                    a.Enabled = true;
                });
            }
            else
            {
                Tween.To(battlePassTier.separator.GetChildByName("iconPhoto"), 400, new { ScaleX = 0f });
            }

            delayTask = Task.Delay(500);
            while (!delayTask.IsCompleted)
                yield return null;

            // The first BdaeDisplay under the separator is the line effect loaded at row creation;
            // the null-conditional chain skips the clip when it is absent.
            var lineEffect = battlePassTier?.separator?.Children?.OfType<BdaeDisplay>()?.FirstOrDefault()?.RootObject;
            var lineAnimators = lineEffect?.AllComponents?.OfType<EmbeddedAnimatorComponent>()?.ToList();
            lineAnimators?.ForEach(a =>
            {
                a.Loop = false;
                a.CurrentClipName = "open_line";
            });

            delayTask = Task.Delay(350);
            while (!delayTask.IsCompleted)
                yield return null;

            // Past the limit nothing further is animated; otherwise the next row, found among the
            // displayed rows by name, receives the highlight.
            if (!battlePassData.IsLimitReached())
            {
                newIndex++;
                var nextBattlePassTier = scrollingList.GetDisplayedItems().Where(displayedItem => displayedItem.Name == "tier_" + newIndex).First() as BattlePassTier;

                // Unlike row creation, these close clips are not moved to their end, so the next
                // row visibly animates into its locked state.
                var newLineEffect = nextBattlePassTier.separator.LoadTemplate("Templates/UIParticles/EventPassTierLine.tx", 2f, true);
                var newLineAnimators = newLineEffect.AllComponents.OfType<EmbeddedAnimatorComponent>().ToList();
                newLineAnimators.ForEach(a =>
                {
                    a.Loop = false;
                    a.CurrentClipName = "close_line";
                });

                delayTask = Task.Delay(250);
                while (!delayTask.IsCompleted)
                    yield return null;

                var newLockEffect = (nextBattlePassTier.separator.GetChildByName("iconLock") as DisplayObjectContainer).LoadTemplate("Templates/UIParticles/EventPassGrayLock.tx", 2f, true);
                var newLockAnimators = newLockEffect.AllComponents.OfType<EmbeddedAnimatorComponent>().ToList();
                newLockAnimators.ForEach(a =>
                {
                    a.Loop = false;
                    a.CurrentClipName = "close_graylock";
                });

                delayTask = Task.Delay(500);
                while (!delayTask.IsCompleted)
                    yield return null;

                // The highlight slides by the distance between the rows, for example rows at Y 400
                // and 800 move the effect to 400 over 500 ms; it is then reset to 0, hidden, and
                // the next row's own effect is shown.
                battlePassTier.effect.Visible = true;
                Tween.To(battlePassTier.effect, 500, new TweenProperties(new { Y = battlePassTier.effect.Y + nextBattlePassTier.Y - battlePassTier.Y }));
                delayTask = Task.Delay(500);
                while (!delayTask.IsCompleted)
                    yield return null;
                battlePassTier.effect.Y = 0;
                battlePassTier.effect.Visible = false;
                nextBattlePassTier.effect.Visible = true;

				// The free bag plays from frame 1 and stops once playback reaches frame 0 again;
				// the gold bag opens only when the pass is purchased.
				var freeBagMc = nextBattlePassTier.rewardFree.bg.GetChildByName("free") as MovieClip;
                freeBagMc.GotoAndPlay(1);
                freeBagMc.AddFrameScript(0, StopScript);
                if (battlePassData.IsBattlePassPurchased)
                {
                    var goldBagMc = nextBattlePassTier.rewardPass.bg.GetChildByName("gold") as MovieClip;
                    goldBagMc.GotoAndPlay("open_start");
                    goldBagMc.AddFrameScript("open_end", StopScript);
                }

                nextBattlePassTier.tier.GotoAndPlay(1);
                nextBattlePassTier.AddFrameScript(0, StopScript);

                var tierRewardEffect = nextBattlePassTier.rewardFree.fx.LoadTemplate("Templates/UIParticles/EventPassRewardUnlock.tx");
                var tierAnimators = tierRewardEffect.AllComponents.OfType<EmbeddedAnimatorComponent>().ToList();
                tierAnimators.ForEach(a =>
                {
                    a.Loop = false;
                });

                // Restores the claim buttons that row creation hid with alpha 0.
                nextBattlePassTier.rewardFree.btnClaim.Alpha = 1;
                nextBattlePassTier.rewardPass.btnClaim.Alpha = 1;

                // Only when a reward was claimable before the unlock is the search repeated; if
                // the new row is now first claimable, its premium button (when purchased) or free
                // button pops in over 500 ms.
                if (RewardType.Unknown != categoryOfFirstClaimableReward)
                {
                    FindFirstClaimButton();

                    if (tierOfFirstClaimableReward == newIndex)
                    {
                        UIButton btnClaim = null;
                        if (battlePassData.IsBattlePassPurchased)
                        {
                            btnClaim = nextBattlePassTier.rewardPass.btnClaim;
                        }
                        else
                        {
                            btnClaim = nextBattlePassTier.rewardFree.btnClaim;
                        }
                        btnClaim.Visible = true;

                        Tween.To(btnClaim, 500, new TweenProperties(null)
                        {
                            FromValues = new
                            {
                                ScaleX = btnClaim.ScaleX * 0.4f,
                                ScaleY = btnClaim.ScaleY * 0.4f,
                                Alpha = 0f
                            },
                            ToValues = new
                            {
                                ScaleX = btnClaim.ScaleX,
                                ScaleY = btnClaim.ScaleY,
                                Alpha = 1f
                            }
                        });
                    }
                }
            }

            // Resets the bar for the following tier: zero required shows a full bar; otherwise it
            // restarts at 0 and animates to collected divided by required, for example 30 of 120
            // ends at 0.25 with text 30/120.
            if (progressRewarding != null)
            {
                int newLastUnlockedItemIndex = battlePassData.LastUnlockedItemIndex;
                int collectedTokensForNextTier = battlePassData.CollectedTokensForNextTier;

                int required = battlePassData.RequiredTokensForNextTier;
                if (required == 0)
                {
                    collectionProgress.SetInitValue(1);
                    collectionProgress.tier.Label = newLastUnlockedItemIndex.ToString();
                }
                else
                {
                    collectionProgress.SetInitValue(0);
                    collectionProgress.textProgress.HtmlText = Root.Instance.Localization.FormatString("common.AvailablePerRequired", 0, required);
                    collectionProgress.tier.Label = (newLastUnlockedItemIndex + 1).ToString();

                    EventHandler updateProgressBarText = delegate
                    {
                        collectionProgress.textProgress.HtmlText = Root.Instance.Localization.FormatString("common.AvailablePerRequired", Math.Floor(collectionProgress.CurrentValue * required), required);
                    };

                    collectionProgress.Value = (float)collectedTokensForNextTier / required;
                    EnterFrame += updateProgressBarText;

                    // The wait ends only when CurrentValue exactly equals Value.
                    while (!Equals(collectionProgress.CurrentValue, collectionProgress.Value))
                        yield return null;
                    EnterFrame -= updateProgressBarText;
                }
            }

            // Input is re-enabled only after the whole sequence has run.
            FlashTools.DisableUiInput(false);
        }

		private void PlayMilestoneCompleteSfx() => GameApplication.Instance.World.GetGlobalComponent<AudioGlobalActorComponent>().StartAction("sfx_ui_milestone_complete");

		/// <summary>
		/// Unsubscribes once the screen is off the stage. Remaining time is zero while the event is
		/// inactive, and after it reaches zero or below the handler unsubscribes, so the label
		/// keeps its last value.
		/// </summary>
		private void BattlePass_EnterFrame(object sender, EventArgs e)
        {
            if (Stage == null)
            {
                EnterFrame -= BattlePass_EnterFrame;
                return;
            }

            TimeSpan remainingTime = TimeSpan.Zero;

            if (battlePassData.IsEventActive)
            {
                remainingTime = timeManager.GetRemainingServerTime(battlePassData.GetEventEndTime());
            }

            timer.Label = Root.Instance.Localization.FormatDuration(remainingTime);

            if (remainingTime <= TimeSpan.Zero)
            {
                EnterFrame -= BattlePass_EnterFrame;
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // The timer is unsubscribed, the current coroutine cancelled and the load token
            // cancelled; cts always exists here because OnAddedToStage created it.
            EnterFrame -= BattlePass_EnterFrame;
            animationCoroutine?.Cancel();
            cts.Cancel();
        }
    }
}
