/*
 * Shows a social event's leaderboard as a full-screen menu: a scrolling list of ranked players,
 * the event title and background, and a countdown to the event's end. The constructor captures the
 * event's rewards, score tag and an optional previous rank. OnAddedToStage lays out the screen,
 * builds the list and hides everything until the no-internet check's success callback plays the
 * show animation. That callback then runs the rank-change animation, the end-reward animation, or
 * both in that order. UI input stays disabled from stage entry until the last of these finishes.
 * Close plays the hide animation and then removes the menu from the menu stack.
 */
namespace UserInterface.Screens
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Threading;
    using System.Threading.Tasks;
    using UserInterface.Components;
    using UserInterface.MovieClips;
    using Game.Components;
    using Game.DataTables;
    using Game.Leaderboard;
    using Game.Rewards;
    using Game.SocialEvents;
    using Game.SocialEvents.Rewarding;
    using Game.SocialEvents.Types;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Input;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Util;
    using Ixtarex.Aspects;

    public class Leaderboard : UIMenu
    {
        public TemplateBg bg;
        public Textfield textTitle;
        public UITimer timer;
        public MovieClip topBg;
        public MovieClip scrollArea;
        public MovieClip bottomMask;
        public UIButton btnInfo;
        public UIButton btnClose;
        public UIScrollingList scrollingList;
        
        private readonly SocialEvent leaderboardEvent;
        private readonly LeaderboardData leaderboardData;
        private readonly LeaderboardRewards leaderboardRewards;
        /// <summary>
        /// Completed only at the end of ShowEndRewardAnim, so awaiting RewardAnimEnded waits for
        /// the reward chest animation and stays pending if that animation never runs.
        /// </summary>
        private readonly TaskCompletionSource<bool> rewardAnimEnded = new TaskCompletionSource<bool>();

        /// <summary>
        /// These three groups and fadeObjects are passed unchanged to both the show and hide
        /// animations, so they must be filled before HandleNoInternet or Close runs.
        /// </summary>
        private DisplayObject[] topObjects;
        private DisplayObject[] bottomObjects;
        private DisplayObject[] buttonObjects;
        private List<object> fadeObjects;

        private IrisAssetPath topBgPath;
        private string eventTitle;
        /// <summary>
        /// Non-null only while a rank-change animation is pending; CreateLeaderboardItem reads it
        /// to hide the player's line, and ShowRankChangeAnim clears it when done.
        /// </summary>
        private int? oldRank;
        private bool shouldShowRewarding;
        private LeaderboardChestContentTooltipBubble rewardTooltip;
        /// <summary>
        /// Created in OnAddedToStage; its token is shared by the background load and the
        /// no-internet handler.
        /// </summary>
        private CancellationTokenSource cancellationSource;
        private string scoreIndicatorTag;

        public Task RewardAnimEnded => rewardAnimEnded.Task;

        private IEnumerable<AvatarData> AvatarDatas => Root.GetGlobalComponent<AvatarDataTable>().AvatarDatas;

        public Leaderboard(LeaderboardData leaderboardData, SocialEvent leaderboardEvent, int? oldRank = null,
            bool shouldShowRewarding = false)
        {
            this.leaderboardEvent = leaderboardEvent;
            this.leaderboardData = leaderboardData;
            // The event's rewarding must be a LeaderboardRewarding; otherwise the `as` cast yields
            // null and reading LeaderboardRewards throws a NullReferenceException.
            leaderboardRewards = (leaderboardEvent.GetRewarding() as LeaderboardRewarding).LeaderboardRewards;

            if (leaderboardEvent is IShowableEventContent showableEvent)
            {
                topBgPath = showableEvent.MainScreenBg;
                eventTitle = showableEvent.EventTitle;
            }

            scoreIndicatorTag = leaderboardEvent.GetScoring().ScoreIndicatorTag;

            // The old rank is kept only when it differs from the current rank: an old rank of 5
            // with a current rank of 5 leaves the field null, so no rank-change animation plays.
            if (oldRank != leaderboardData.ClientData.Rank)
                this.oldRank = oldRank;
            this.shouldShowRewarding = shouldShowRewarding;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Input is re-enabled only after the show animation or after the last follow-up
            // animation.
            FlashTools.DisableUiInput(true, Name);

            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            // Must exist before InitTopBackground and HandleNoInternet read its token further down
            // this method.
            cancellationSource = new CancellationTokenSource();
            // The top background and bottom mask span the viewport width, and the background keeps
            // its aspect ratio by copying the horizontal scale to the vertical one.
            topBg.Width = bottomMask.Width = Stage.LocalViewport.Width;
            topBg.ScaleY = topBg.ScaleX;
            bottomMask.Y = Stage.LocalViewport.Height;

            Anchor(HorizontalAnchor.CENTER, 0f);

            Topbar.Instance.Hide(true);
            btnInfo.Anchor(HorizontalAnchor.RIGHT, 0f);

            InitTopBackground();

            textTitle.AntiSpillType = AntiSpillType.HIGH;
            textTitle.HtmlText = Root.Instance.Localization.FormatString(eventTitle);

            // The scroll area runs from the top background's bottom edge to the close button's
            // vertical centre; for example, 400 and 1800 give a height of 1400.
            scrollArea.Y = topBg.GetBounds(this).Bottom;
            scrollArea.Height = btnClose.GetBounds(this).Center.Y - scrollArea.Y;

            InitScrollingList();

            topObjects = new DisplayObject[] { textTitle, timer, topBg };
            bottomObjects = new DisplayObject[] { scrollingList, scrollArea, bottomMask };
            buttonObjects = new DisplayObject[] { btnClose, btnInfo };

            fadeObjects = new List<object>() { bg };

            // Kept hidden until the success callback in HandleNoInternet shows everything and
            // starts the show animation.
            SetDisplayObjectsVisible(false);

            // The countdown label is refreshed every frame until the event end is reached.
            EnterFrame += Leaderboard_EnterFrame;

            HandleNoInternet();
        }

        private void BtnInfo_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.DisableUiInput(true, Name);

            Root.Instance.MenuStack.Push(new LeaderboardInfo(leaderboardEvent));
        }

        private async void InitTopBackground()
        {
            topBg.Width = Root.Instance.LocalViewport.Width;
            // Centres the background horizontally on x = 540: a width of 1200 gives X = -60.
            topBg.X = 540f - topBg.Width / 2f;

            var isBgLoaded =
                await FlashTools.LoadIrisAssetAsync(topBgPath.AssetPath, topBg, cancellationSource.Token);

            if (isBgLoaded)
            {
                // After the asset loads, the bitmap's own scale is reset to 1 so the container can
                // be refitted to the viewport width with uniform scaling.
                var bmp = topBg.Children.OfType<Bitmap>().FirstOrDefault();
                if (bmp != null)
                {
                    bmp.ScaleX = bmp.ScaleY = 1f;
                    topBg.Width = Root.Instance.LocalViewport.Width;
                    topBg.ScaleY = topBg.ScaleX;
                }
            }
        }

        private void InitScrollingList()
        {
            scrollingList = new UIScrollingList();
            scrollingList.Name = "scrollingList";

            // The outer bounds cover the whole scroll area; the inner bounds start from the same
            // rectangle, lose the close button's height, and move their top down by half that
            // height.
            Rectangle bounds = new Rectangle(0, 0, scrollArea.Width, scrollArea.Height);
            scrollingList.OuterBounds = bounds;
            bounds.Height -= btnClose.Height;
            bounds.Top += btnClose.Height / 2f;
            scrollingList.InnerBounds = bounds;
            scrollingList.Mask = scrollArea;

            scrollingList.Layout = new VerticalLayout() { HAnchor = HorizontalAnchor.CENTER, VAnchor = VerticalAnchor.TOP };
            // Set to a tenth of the scroll area's height, so an area 1400 high gives 140.
            scrollingList.BoundsStretch = scrollArea.Height * 0.1f;
            scrollingList.CreateItemFunction = CreateLeaderboardItem;
            // Inserted directly above scrollArea in the child order; scrollArea also serves as the
            // list's mask.
            AddChildAt(scrollingList, GetChildIndex(scrollArea) + 1);

            scrollingList.X = scrollArea.X;
            scrollingList.Y = scrollArea.Y;
            // Items are built on demand by CreateLeaderboardItem for indexes 0 to ItemCount - 1.
            scrollingList.ItemCount = leaderboardData.Leaderboard.Count;

            // The initial jump goes to the old position when a rank change will play, to the end
            // of the list when only the reward will play, and to the current rank otherwise. Speed
            // 0 is used, and ScrollToClamped does nothing if the list has no displayed items yet.
            if (oldRank != null)
                ScrollToClamped(oldRank.Value - 1, 0);
            else if (shouldShowRewarding)
                ScrollToClamped(scrollingList.ItemCount - 1, 0);
            else
                ScrollToClamped(leaderboardData.ClientData.Rank, 0);

            btnInfo.TouchTap += BtnInfo_TouchTap;
            btnClose.TouchTap += BtnClose_TouchTap;

            scrollingList.MoveBegin += ScrollingList_MoveBegin;
        }

        private void HandleNoInternet()
        {
            // The first callback reveals the screen and starts the animations; the second closes
            // the menu.
            NoInternetHandler.HandleNoInternet(() =>
                {
                    FlashTools.DisableUiInput(true, Name);
                    SetDisplayObjectsVisible(true);

                    FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
                    {
                        // Input is re-enabled here only when no follow-up animation will run;
                        // otherwise the last animation re-enables it.
                        if (!shouldShowRewarding && oldRank == null)
                            FlashTools.DisableUiInput(false, Name);
                    });

                    // The rank change takes priority; ShowRankChangeAnim starts the reward
                    // animation itself at its end when shouldShowRewarding is set.
                    if (oldRank != null)
                        ShowRankChangeAnim().FireAndForgetTask();
                    else if (shouldShowRewarding)
                        ShowEndRewardAnim().FireAndForgetTask();
                },
                () => { Close(); }, null, cancellationSource.Token)
                .FireAndForgetTask();
        }

        private void SetDisplayObjectsVisible(bool visible)
        {
            topObjects.ForEach(obj => obj.Visible = visible);
            bottomObjects.ForEach(obj => obj.Visible = visible);
            buttonObjects.ForEach(obj => obj.Visible = visible);
        }

        private void ScrollingList_MoveBegin(object sender, MoveEventArgs e)
        {
            // Any open reward tooltip is removed and disposed as soon as the list starts moving.
            if (rewardTooltip?.Parent != null)
            {
                rewardTooltip.Parent.RemoveChild(rewardTooltip);
                rewardTooltip.Dispose();
                rewardTooltip = null;
            }
        }

        private DisplayObject CreateLeaderboardItem(int itemIndex, object[] args)
        {
            UserData userData = leaderboardData.Leaderboard[itemIndex];
            int rankGroup = GetRankGroup(userData);
            // Rank is one-based and itemIndex zero-based, so rank 1 matches index 0.
            bool isMe = itemIndex == leaderboardData.ClientData.Rank - 1;

            LeaderboardLine leaderboardLine = new LeaderboardLine(userData, rankGroup, isMe, AvatarDatas, scoreIndicatorTag);

            leaderboardLine.Name = "leaderboardLine_" + itemIndex;

            // While a rank change is pending, the player's real line is hidden; ShowRankChangeAnim
            // makes it visible at the end. Except at the top of the list, the line is also
            // collapsed to a height of 0.1.
            if (oldRank != null && isMe)
            {
                if (itemIndex > 0)
                    leaderboardLine.Height = 0.1f;

                leaderboardLine.Visible = false;
            }

            return leaderboardLine;
        }

        private async Task ShowRankChangeAnim()
        {
            await Task.Delay(30);

            // oldRankIndex is zero-based, while newRankIndex holds the one-based rank. It is
            // matched against UserData.Rank below, and newRankIndex - 1 is used wherever a list
            // index is needed.
            int oldRankIndex = oldRank.Value - 1;
            int newRankIndex = leaderboardData.ClientData.Rank;

            UserData userData = leaderboardData.Leaderboard.Find(d => d.Rank == newRankIndex);
            int rankGroup = GetRankGroup(userData);

            LeaderboardLine animationLine = new LeaderboardLine(userData, rankGroup, true, AvatarDatas, scoreIndicatorTag);
            // The `as` cast gives a valid line only if the list currently holds an item at the old
            // index.
            LeaderboardLine previousLine = scrollingList.GetItemByDataIndex(oldRankIndex) as LeaderboardLine;

            var pos = previousLine.GetBounds(scrollingList);
            animationLine.X = pos.Center.X;

            // The old line's hitzone grows by 176 to open a gap for the floating copy. At index 0
            // the gap opens above the line and the copy sits at its top. Otherwise the copy is
            // centred 88 below the line's bottom; a bottom of 300 gives Y = 388.
            previousLine.hitzone.Height += 176f;

            if (oldRankIndex == 0)
            {
                previousLine.hitzone.Y -= 176f;
                animationLine.Y = pos.Top + animationLine.Height / 2f;
            }
            else
            {
                animationLine.Y = pos.Bottom + 88f;
            }

            // Makes the list re-layout with the taller item; the same call is repeated on every
            // tween update below.
            scrollingList.UpdateItemSize(previousLine);

            if (oldRankIndex == 0)
                ScrollToClamped(0);

            scrollingList.AddChild(animationLine);

            await Task.Delay(1500);

            // The floating copy grows to 110%, and the old line's hitzone tweens back to a height
            // of 176, closing the gap as the list re-lays out each update.
            Tween.To(animationLine, 400f, new { ScaleX = 1.1f, ScaleY = 1.1f });

            Tween.To(previousLine.hitzone, 500f, new TweenProperties(new { Height = 176f }, 200f)
            {
                OnUpdate = obj => scrollingList.UpdateItemSize(obj as DisplayObject),
                OnUpdateParam = previousLine,
                OnComplete = obj => scrollingList.UpdateItemSize(obj as DisplayObject),
                OnCompleteParam = previousLine,
            });

            await Task.Delay(1000);

            // The target line for the new rank, with the index clamped to at least 0. Null here
            // means the list returned no item for that index before scrolling.
            LeaderboardLine nextLine = scrollingList.GetItemByDataIndex(GameMath.Max(0, newRankIndex - 1)) as LeaderboardLine;
            bool nextLineWasAlreadyOnScreen = nextLine != null;

            // The local handler unsubscribes itself and completes this source, so the method can
            // await the end of the next scroll.
            var taskCompletionSource = new TaskCompletionSource<bool>();

            void ScrollingList_ScrollEnd(object sender, MoveEventArgs e)
            {
                scrollingList.ScrollEnd -= ScrollingList_ScrollEnd;
                taskCompletionSource.SetResult(true);
            }

            scrollingList.ScrollEnd += ScrollingList_ScrollEnd;

            ScrollToClamped(newRankIndex - 1, 1000);

            // If the target line already existed, its pop-in tween starts alongside the scroll;
            // otherwise it is fetched again after the scroll and popped then.
            if (nextLineWasAlreadyOnScreen)
                PopupTheNewRank();

            await taskCompletionSource.Task;

            if (nextLineWasAlreadyOnScreen == false)
                nextLine = scrollingList.GetItemByDataIndex(GameMath.Max(0, newRankIndex - 1)) as LeaderboardLine;

            Rectangle targetPos = nextLine.GetBounds(scrollingList);
            // The copy moves so that it is centred half a hitzone below the target line's top
            // edge.
            Tween.To(animationLine, 500f,
                new TweenProperties(new { Y = targetPos.Top + animationLine.hitzone.Height / 2f }));

            if (nextLineWasAlreadyOnScreen == false)
                PopupTheNewRank();

            await Task.Delay(600);

            Tween.To(animationLine, 500f, new { ScaleX = 1f, ScaleY = 1f });

            await Task.Delay(600);

            // Swaps the floating copy for the real line. Clearing oldRank stops items created
            // later from being hidden.
            nextLine.Visible = true;
            scrollingList.RemoveChild(animationLine);
            animationLine.Dispose();
            oldRank = null;

            ScrollToClamped(newRankIndex, 500);

            // Input stays disabled when the reward animation follows, because ShowEndRewardAnim
            // re-enables it.
            if (shouldShowRewarding)
                ShowEndRewardAnim().FireAndForgetTask();
            else
                FlashTools.DisableUiInput(false, Name);

            void PopupTheNewRank()
            {
                Tween.To(nextLine, 500f, new TweenProperties(new { Scale = 1f })
                {
                    OnUpdate = obj => scrollingList.UpdateItemSize(obj as DisplayObject),
                    OnUpdateParam = nextLine,
                    OnComplete = obj => scrollingList.UpdateItemSize(obj as DisplayObject),
                    OnCompleteParam = nextLine,
                });
            }
        }

        /// <summary>
        /// Targets two rows before the requested index, clamped to the list range. For example,
        /// index 1 becomes 0, and index 50 in a 30-item list becomes 29. It does nothing while the
        /// list shows no items, and the NaN default speed is passed straight to ScrollTo.
        /// </summary>
        private void ScrollToClamped(int Index, float listScrollSpeed = float.NaN)
        {
            DisplayObject[] DisplayedItems = scrollingList.GetDisplayedItems();
            if (DisplayedItems != null && DisplayedItems.Length > 0)
            {
                Index = Index - 2;
                int clampedIndex = GameMath.Clamp(Index, 0, scrollingList.ItemCount - 1);
                scrollingList.ScrollTo(clampedIndex, listScrollSpeed);
            }
        }

        private async Task ShowEndRewardAnim()
        {
            int lineIndex = leaderboardData.ClientData.Rank - 1;

            ScrollToClamped(lineIndex, 1000);

            await Task.Delay(1500);

            var leaderboardLine = scrollingList.GetItemByDataIndex(lineIndex) as LeaderboardLine;

            // When the player's line is on screen and its chest is visible, the chest shakes: X
            // tweens to 15 over 70, then yoyos with 14 repeats.
            if (leaderboardLine != null && leaderboardLine.chest.Visible)
            {
                Tween.To(leaderboardLine.chest,
                    70f,
                    new TweenProperties()
                    {
                        ToValues = new {X = 15f},
                        Yoyo = true,
                        Repeat = 14,
                    });

                await Task.Delay(250);
            }

            // SetResult may only be called once, so this method must not run twice on the same
            // instance.
            rewardAnimEnded.SetResult(true);
            FlashTools.DisableUiInput(false, Name);
        }

        private IEnumerable<QuantifiedReward> GetRewards(UserData userData)
        {
            // The reward ranges are inclusive at both ends. First throws InvalidOperationException
            // if no range contains the rank.
            var rewards = leaderboardRewards.ByRank.First(rank => rank.From <= userData.Rank && userData.Rank <= rank.To).Rewards;
            return rewards;
        }

        public void ShowRewardTooltip(UserData userData, Vector2 position)
        {
            var rewards = GetRewards(userData);

            // Only one tooltip exists at a time: any previous one is removed and disposed before
            // the new one is added at the given position.
            if (rewardTooltip != null)
            {
                RemoveChild(rewardTooltip);
                rewardTooltip.Dispose();
            }

            rewardTooltip = new LeaderboardChestContentTooltipBubble(rewards.ToList(), position.X, position.Y);
            rewardTooltip.Name = "rewardTooltip";
            AddChild(rewardTooltip);
        }

        private int GetRankGroup(UserData userData)
        {
            // Returns the one-based index of the first range containing the rank, or 0 when none
            // does, since FindIndex returns -1. For example, with ranges 1–1 and 2–10, rank 5
            // gives group 2.
            return leaderboardRewards.ByRank.FindIndex(r => IsRankInGroup(r)) + 1;

            bool IsRankInGroup(RankedReward rank)
            {
                return rank.From <= userData.Rank && userData.Rank <= rank.To;
            }
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        private void Close()
        {
            FlashTools.DisableUiInput(true, Name);

            // Input stays disabled through the hide animation; the menu leaves the stack only when
            // the animation completes.
            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                Root.Instance.MenuStack.Remove(this);
            });
        }

        private void Leaderboard_EnterFrame(object sender, EventArgs e)
        {
            var TimeManager = Root.GetGlobalComponent<TimeManager>();
            var remainingTime = TimeManager.GetRemainingServerTime(leaderboardEvent.EndTime);

            // Once the event has ended, the label shows zero and the handler unsubscribes itself,
            // so the label stops updating.
            if (remainingTime <= TimeSpan.Zero)
            {
                remainingTime = TimeSpan.Zero;
                EnterFrame -= Leaderboard_EnterFrame;
            }

            timer.Label = Root.Instance.Localization.FormatDuration(remainingTime, 2);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // The handler is also detached here, in case the menu leaves the stage before the
            // event ends.
            EnterFrame -= Leaderboard_EnterFrame;
        }

        /// <summary>
        /// The back key acts as the close button.
        /// </summary>
        public override InteractiveObject BackKeyHandler
        {
            get { return btnClose; }
        }
    }
}
