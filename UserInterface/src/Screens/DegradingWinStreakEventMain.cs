#pragma warning disable CS0436

#region usings

using System;
using System.Linq;
using System.Collections.Generic;

using Ixtarex;

using Ixtarex.Aspects;
using Ixtarex.Util;

using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

using Game;
using Game.Components;
using Game.SocialEvents;
using Game.SocialEvents.Scoring;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.ConcreteEvents;

using UserInterface.Components;
using UserInterface.MovieClips;

using Ixtarex.Engine.UI.Layout;

using System.Threading;
using UserInterface.Screens.DegradingWinStreakEventScreen;


#if __IOS__
using CoreGraphics;
#endif
#if __ANDROID__
using Android.Graphics;
#endif
#endregion


namespace UserInterface.Screens
{
#if DEBUG
    [FastAccess]
#endif
    public class DegradingWinStreakEventMain : UIMenu
    {
      
       

        #region variables
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public UITimer timer;
        public UIButton btnPlay;
        public UIButton btnClose;

        public MovieClip scrollArea;
        public MovieClip topMask;
        public MovieClip topGradient;
        public MovieClip bottomMask;
        public MovieClip bottomGradient;

        private UIScrollingList scrollingList; // New scrolling list

        private readonly int treePartPerTreeBranch = 3; // constant number specifying how many name tags of rewards an item of scrollingList has

        private readonly CharacterLoader characterRenderer; // the character loader of this screen

        private readonly DegradingWinStreakEvent socialEvent; // the DegradingWinStreakEvent of this screen

        private readonly int currentTreePart; // the index of item where the character is staying

        private readonly int currentTreeBranch; // the index of current tree branch of the kid character

        private readonly int treePartCount; // the total item count of scrollingList

        private readonly int rewardCount; // the total count of rewards from the DegradingWinStreakEvent

        private readonly int progress; // the progress of the character growing up the tree

        private CancellationTokenSource cancellationTokenSource; // the CancellationTokenSource object of this screen

        public bool InitScrollFromTopToBottom { get; set; } // the flag that organizes the scrolling coming from top to bottom

        #endregion


        #region constructor
        public DegradingWinStreakEventMain(DegradingWinStreakEvent socialEvent)
        {
            this.socialEvent = socialEvent;

            progress = socialEvent.Rewarding.Progress;

            rewardCount = socialEvent.Rewarding.Milestone.Count;

            characterRenderer = new CharacterLoader { CharacterId = socialEvent.ShowableCharacter };

            treePartCount = GameMath.CeilInt((float)rewardCount / treePartPerTreeBranch);
            currentTreeBranch = treePartCount * treePartPerTreeBranch - progress;
            currentTreePart = progress == 0 ? (treePartCount - 1) : currentTreeBranch / treePartPerTreeBranch;
        }
        #endregion


        #region main function
        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            cancellationTokenSource = new CancellationTokenSource();
            characterRenderer.CancellationToken = cancellationTokenSource.Token;

            base.OnAddedToStage(sender, e);

            Anchor(HorizontalAnchor.CENTER);

            Topbar.Instance.Hide(true);

            InitBackground();
            InitButtons();
            InitScrollingList();

            DegradingWinStreakEventMain_EnterFrame(null, null);
            EnterFrame += DegradingWinStreakEventMain_EnterFrame;

            FlashTools.DisableUiInput(false);
        }

        private void DegradingWinStreakEventMain_EnterFrame(object sender, EventArgs e)
        {
            var timeManager = Root.GetGlobalComponent<TimeManager>();
            var remainingTime = timeManager.GetRemainingServerTime(socialEvent.EndTime);
            if (remainingTime <= TimeSpan.Zero)
            {
                remainingTime = TimeSpan.Zero;
                EnterFrame -= DegradingWinStreakEventMain_EnterFrame;
            }

            timer.Label = Root.Instance.Localization.FormatDuration(remainingTime, 2);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            cancellationTokenSource.Cancel();
        }

        private void InitBackground()
        {
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            textTitle.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.TEXT_WRAP;
            textTitle.HtmlText = Root.Instance.Localization.FormatString(socialEvent.EventTitle);
            textDesc.HtmlText = Root.Instance.Localization.FormatString((string)socialEvent.Description);
        }

        private void InitButtons()
        {
            btnPlay.Anchor(VerticalAnchor.BOTTOM, 228);
            btnPlay.LabelID = "UI.Play";
            btnPlay.TouchTap += (_, __) => { Redirect(new LevelIntro.Redirection()); };

            btnClose.TouchTap += (_, __) =>
            {
                FlashTools.DisableUiInput(true);
                Root.Instance.MenuStack.Remove(this);
            };
        }

        /// <summary> init Scrolling list </summary>
        private void InitScrollingList()
        {
            topGradient.MouseEnabled = bottomGradient.MouseEnabled = false;

            scrollArea.Width = topMask.Width = topGradient.Width = bottomMask.Width = bottomGradient.Width = Root.Instance.LocalViewport.Width;

            scrollArea.Y = textDesc.GetBounds(this).Bottom;
            scrollArea.Height = Math.Min(2048, btnPlay.GetBounds(this).Center.Y - scrollArea.Y);

            var bounds = scrollArea.GetBounds(this);

            topGradient.Y = topMask.Height = bounds.Top;

            bottomMask.Y = Root.Instance.LocalViewport.Height;
            bottomGradient.Y = bottomMask.Y - bottomMask.Height;

            FlashTools.VerticalCenterDisplayObject(scrollArea, textDesc, btnPlay);

            scrollingList = new UIScrollingList(typeof(MovieClip));

            var innerBounds = new Rectangle(0, 0, scrollArea.Width, scrollArea.Height);
            var outerBounds = new Rectangle(0, 0, scrollArea.Width, scrollArea.Height);

            scrollingList.InnerBounds = innerBounds;
            outerBounds.Height += 200;
            outerBounds.Y -= 100;
            scrollingList.OuterBounds = outerBounds;
            scrollingList.Mask = scrollArea;

            scrollingList.Layout = new VerticalLayout { VSpacing = -1 };
            (scrollingList.Layout as VerticalLayout).HAnchor = HorizontalAnchor.LEFT;
            (scrollingList.Layout as VerticalLayout).VAnchor = VerticalAnchor.BOTTOM;
            scrollingList.BoundsStretch = 0;
            scrollingList.Translation = scrollArea.Translation;
            AddChildAt(scrollingList, GetChildIndex(scrollArea));

            scrollingList.CreateItemFunction = ScrollingListItemCreator;
            scrollingList.ItemCount = treePartCount;

            InitScroll();
        }

        private DisplayObject ScrollingListItemCreator(int index, object[] args)
        {
            var treePart = CreateTreePart(index);
            InitTreePart(treePart, index);
            return treePart;
        }

        private DegradingWinStreakEventTreePart CreateTreePart(int index)
        {
            var treePart = new DegradingWinStreakEventTreePart
            {
                Name = string.Format("tree_{0}", index),
            };

            return treePart;
        }

        private void InitTreePart(DegradingWinStreakEventTreePart treePart, int treePartIndex)
        {

            var treeFrame = treePartCount - 1 - treePartIndex;
            treePart.GotoAndStop(treeFrame % treePart.TotalFrames);
            int treeBranchIndex = GetTreeBranchIndexOfTreePart(treePartIndex);

            UpdateRewardIcon(treePart.iconRewardBottom, treeBranchIndex);
            UpdateRewardIcon(treePart.iconRewardMiddle, treeBranchIndex + 1);
            UpdateRewardIcon(treePart.iconRewardTop, treeBranchIndex + 2);

            LoadTreePartCharacter(treePart, treePartIndex);
        }

        /// <summary> load tree part character </summary>
        /// <param name="treePart"> the tree part used to set the render of the character </param>
        /// <param name="treePartIndex"> the index of RewardPart </param>
        private void LoadTreePartCharacter(DegradingWinStreakEventTreePart treePart, int treePartIndex)
        {
            if(treePartIndex == currentTreePart)
            {
                // the character is here

                var pos = Vector3.Zero; // initialize the variable for storing the position of the current treePart

                // if progress is 0, the character starts at the current item's start position
                if (progress == 0)
                {
                    pos = treePart.positionStart.Translation;
                }
                else
                {
                    switch ((progress - 1) % treePartPerTreeBranch) // get the position of character in the current treePart
                    {
                        case 0: pos = treePart.positionBottom.Translation; break;
                        case 1: pos = treePart.positionMiddle.Translation; break;
                        case 2: pos = treePart.positionTop.Translation; break;
                    }
                }

                // set character render position
                treePart.render.Translation = pos;
  
                characterRenderer.Render = treePart.render;
                characterRenderer.LoadCharacterAsync().FireAndForgetTask();
        
            }
        }

        /// <summary> init the scroll of scrollingList </summary>
        private void InitScroll()
        {
            var scroller = new Scroller
            {
                ScrollingList = scrollingList,
                CurrentItemIndex = currentTreePart,
                InitScrollFromTopToBottom = InitScrollFromTopToBottom
            };

            scroller.InitScroll();
        }
        #endregion


        #region: reward icon section
        /// <summary> update reward icon </summary>
        /// <param name="icon"> the MovieClip instance of reward icon </param>
        /// <param name="index"> the index of reward icon </param>
        private void UpdateRewardIcon(MovieClip icon, int index)
        {
            bool isValid = index >= 0 && index < rewardCount;
            if (isValid)
            {
                LoadRewardIcon(icon, index);
            }
            else
            {
                icon.Visible = false;
            }
        }

        /// <summary> load the reward icon </summary>
        /// <param name="render"> the MovieClip instance of reward icon </param>
        /// <param name="index"> the index of reward icon </param>
        private void LoadRewardIcon(MovieClip render, int index)
        {
            var quantifiedRewards = socialEvent.Rewarding.Milestone[index].Reward;

            var iconLoader = new RewardIconLoader
            {
                Render = render,
                QuantifiedRewards = quantifiedRewards,
                CancellationToken = cancellationTokenSource.Token
            };

            iconLoader.LoadIcon();
        }
        #endregion


        /// <summary> get the tree branch index by the tree part index of scrollingList </summary>
        /// <param name="treePartIndex"> the tree part index of scrollingList </param>
        private int GetTreeBranchIndexOfTreePart(int treePartIndex)
        {
            var treeFrame = treePartCount - 1 - treePartIndex;
            var index = treeFrame * treePartPerTreeBranch;
            return index;
        }

        #region interface

        [FastAccess(Name = "BackKeyHandler")]
        public override InteractiveObject BackKeyHandler { get { return btnClose; } }
        #endregion
       
    }

}
