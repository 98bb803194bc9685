/*
 * Runs a full-screen menu with two tabs, stories and customize (quests), which share one scrolling
 * list that is rebuilt whenever the tab changes. Adding the menu to the stage sizes the panels to
 * the viewport, builds the story list and starts a show animation. That animation's callback then
 * animates freshly completed stories off the front of the list, one at a time, before input is
 * unlocked. A tab switch slides the old list out to one side, rebuilds it when the tween
 * completes, and slides the new list in from the opposite side. Claiming a quest grants its
 * reward, flies currency to this screen's own currency slot, and then replaces or removes the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game;
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Narrative;
using Game.Online;
using Game.Rewards;
using Game.Scripts;
using Game.Scripts.Quests;
using Game.Tracking;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    /// <summary>
    /// Story and quest lists share the single itemList field, which is detached and recreated on
    /// every rebuild. Any code holding the old list reference sees a list that is no longer on
    /// stage.
    /// </summary>
    [FastAccessClass(nameof(UserInterface))]
    public class StoriesQuests : UIMenu
    {
        #region Fast access

        /// <summary>
        /// Raised from the show-animation callback. Completed-story removal has been started by
        /// then but may still be running.
        /// </summary>
        public event EventHandler OnEntered;

        public ButtonCloseScreen btnClose;
        public MovieClip topBg;
        public MovieClip bgPanel;
        public MovieClip scrollArea;

        /// <summary>
        /// The current frame label of this clip, kStories or kCustomize, is the only record of
        /// which tab is active. OnResize and both tap handlers branch on it.
        /// </summary>
        public MovieClip tabs;
        /// <summary>
        /// Both notification icons are computed in SetTabs and can only be visible on the tab that
        /// is not selected.
        /// </summary>
        public MovieClip iconNotificationStories;
        public MovieClip iconNotificationCustomize;
        public MovieClip bottomMask;
        public TaskListStoryTitleTop textStoryTitleTop;
        public TaskListStoryTitleBottom textStoryTitleBottom;
        /// <summary>
        /// Local copy of the top bar currency slot. It is hidden with updating off on entry, shown
        /// only on the quest tab, and used as the end point of the claim currency flyer.
        /// </summary>
        public TopbarSlotSC topbarSC;

        /// <summary>
        /// Stories shown as normal rows after any completed ones.
        /// </summary>
        private readonly IReadOnlyList<MainStory> mainStories;
        /// <summary>
        /// Teaser stories listed after a separator row. Their count also adds to every item count
        /// computed for the stories tab.
        /// </summary>
        private readonly IReadOnlyList<MainStory> comingStories;

        private UIScrollingList itemList;
        /// <summary>
        /// Filled on the first switch to the quest tab, with fulfilled quests first. It is then
        /// kept across tab switches and edited in place by claims.
        /// </summary>
        private List<Quest> questsList;
        /// <summary>
        /// Completed stories still to be animated away sit at the front of this list, followed by
        /// mainStories.
        /// </summary>
        private List<MainStory> storiesList;

        /// <summary>
        /// A new array is built on each access because itemList is replaced on every rebuild, so a
        /// stored array would keep pointing at a detached list.
        /// </summary>
        private DisplayObject[] BottomObjects =>
            new DisplayObject[] { bgPanel, itemList, tabs, iconNotificationCustomize, iconNotificationStories };

        public UIScrollingList ItemList => itemList;
        private MovieClip hitzoneStories, hitzoneQuests;

        /// <summary>
        /// Number of rows at the front of storiesList still waiting for the completed-story
        /// animation. It is set to -1 at the start of each story rebuild and then replaced by the
        /// real count.
        /// </summary>
        private int numCompletedStories;
        private const string kStories = "stories";
        private const string kCustomize = "customize";

        /// <summary>
        /// Duration passed to Tween.To for each half of a tab slide: out, then in.
        /// </summary>
        private const float kTabAnimationTime = 300f;
        /// <summary>
        /// Public static, and set to 500 at the start of every tab switch.
        /// </summary>
        public static float AnimationDelay = 0f;

        /// <summary>
        /// Filled with the template from each character's first async load, so later story rows for
        /// the same character are instantiated from it instead of loading again.
        /// </summary>
        private readonly Dictionary<CharacterData, Ixtarex.Templates.TObject> characterCache =
            new Dictionary<CharacterData, Ixtarex.Templates.TObject>();

        #endregion

        /// <summary>
        /// Only stores the two lists and anchors the menu. All layout waits for OnAddedToStage,
        /// because it depends on the viewport and the child clips.
        /// </summary>
        public StoriesQuests(IReadOnlyList<MainStory> mainStories, IReadOnlyList<MainStory> comingStories)
        {
            this.mainStories = mainStories;
            this.comingStories = comingStories;

            Anchor(HorizontalAnchor.Center, 0.0f);
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            textStoryTitleTop.Anchor(VerticalAnchor.Top, 16);
            textStoryTitleBottom.PositionRelativeTo(textStoryTitleTop, VerticalAnchor.Bottom, 0);

            // Places the tab bar below the two titles. For example, a bottom title at Y 200 with
            // height 60 and tabs 100 high gives 200 + 60 + 16 + 100 = 376.
            tabs.Y = textStoryTitleBottom.Y + textStoryTitleBottom.Height + 16f + tabs.Height;

            // SetTabs stretches the divider line again after each frame change.
            tabs.GetChildByName("line").Width = Root.Instance.LocalViewport.Width;

            bgPanel.Y = tabs.Y;
            // Both notification icons sit 160 above the tab bar.
            iconNotificationStories.Y = iconNotificationCustomize.Y = tabs.Y - 160f;
            scrollArea.Y = tabs.Y + 16f;

            bottomMask.Y = Root.Instance.LocalViewport.Height;

            scrollArea.Width = bgPanel.Width = topBg.Width = bottomMask.Width = Root.Instance.LocalViewport.Width;
            // Centres the stretched background on X 540. A width of 1200, for example, gives X =
            // 540 - 600 = -60.
            topBg.X = 540f - topBg.Width / 2f;
            scrollArea.X = 0;

            topBg.Height = Root.Instance.LocalViewport.Height;

            // The icons ignore touches, so they never swallow taps meant for the tab hitzones
            // around them.
            iconNotificationCustomize.MouseChildren = iconNotificationCustomize.MouseEnabled =
                iconNotificationStories.MouseChildren = iconNotificationStories.MouseEnabled = false;

            topbarSC.Visible = false;
            topbarSC.DisableUpdating = true;

            // Converts the global top bar slot's X into this menu's coordinates, so the local copy
            // lines up with the real one horizontally.
            Vector2 newPosition =
                FlashTools.LocalToOtherLocal(Topbar.Instance, this,
                    new Vector2(Topbar.Instance.topbarSC.X, 0));
            topbarSC.X = newPosition.X;
            topbarSC.Y = 32f + Root.topNotchSize;

            // The mask grows by the bottom notch, and list bounds later subtract or add this
            // height.
            bottomMask.Height += Root.bottomNotchSize;
            // Fills from the panel's top to the viewport bottom, for example 1920 - 400 = 1520.
            // The scroll area's first child gets the same height, and that is what the later
            // GetBounds calls measure.
            bgPanel.Height = Root.Instance.LocalViewport.Height - bgPanel.Y;
            scrollArea.GetChildAt(0).Height = bgPanel.Height;
            // Final top of the scroll area. It replaces the earlier tabs.Y + 16 and is where the
            // lists are placed.
            scrollArea.Y = tabs.Y;

            // Explicit casts, so a child of another type throws InvalidCastException here.
            hitzoneStories = (MovieClip)tabs.GetChildByName("hitzoneStories");
            hitzoneQuests = (MovieClip)tabs.GetChildByName("hitzoneQuests");
            hitzoneStories.TouchTap += Stories_TouchTap;
            hitzoneQuests.TouchTap += Quests_TouchTap;

            //tabs
            SetTabs(kStories);

            // Must run after the scroll area and mask are sized, because the list's inner and
            // outer bounds are derived from them.
            InitStoryItems();

            btnClose.TouchTap += BtnClose_TouchTap;

            //start quest state
            if (Root.GetGlobalComponent<QuestManager>().OngoingQuests.Any() == false)
            {
                var textCustomize = tabs.GetChildByName("textCustomize");
                var iconCustomize = tabs.GetChildByName("iconCustomize");
                tabs.MouseChildren = tabs.MouseEnabled = iconCustomize.Visible = textCustomize.Visible = false;
                tabs.GetChildByName("quests").Desaturate();
                tabs.GetChildByName("quests").Tint(0xFFFFFF, 0.33f);
                tabs.GetChildByName("iconLock").Desaturate();
            }
            else
            {
                tabs.GetChildByName("iconLock").Visible = false;
            }

            // Pivot at the list's centre; Y is then reset to the scroll area top.
            itemList.Pivot = new Vector2(itemList.Width / 2f, itemList.Height / 2f);
            itemList.Y = scrollArea.Y;

            StartShowAnimation();
        }

        /// <summary>
        /// Input and scrolling stay locked until StartShowAnimationCallback. If completed stories
        /// exist, they stay locked until the last removal finishes.
        /// </summary>
        private void StartShowAnimation()
        {
            FlashTools.DisableUiInput(true);
            itemList.IsAllowScrolling = false;

            // The hide animation reuses these arrays, so they must be filled before either
            // animation starts.
            InitShowAnimationObjects();

            FlashTools.StartShowAnimation(topObjects, BottomObjects, buttonObjects, fadeObjects,
                StartShowAnimationCallback);

            PlayItemListSlideSfx();
        }

        private DisplayObject[] topObjects;
        private DisplayObject[] buttonObjects;
        private object[] fadeObjects;

        private void InitShowAnimationObjects()
        {
            topObjects = new DisplayObject[] { textStoryTitleBottom, textStoryTitleTop };
            buttonObjects = new DisplayObject[] { btnClose };
            fadeObjects = new object[] { bgPanel, topBg, bottomMask };
        }

        /// <summary>
        /// Hides the map behind this menu, then either chains the completed-story removals or
        /// unlocks input right away.
        /// </summary>
        private void StartShowAnimationCallback()
        {
            Root.GetGlobalComponent<MainMenuLogic>().Map?.Hide();

            if (numCompletedStories > 0)
            {
                // Input stays disabled here. RemoveCompletedStoryItem re-enables it once
                // numCompletedStories reaches zero.
                RemoveCompletedStoryItem(0);
            }
            else
            {
                FlashTools.DisableUiInput(false);
                itemList.IsAllowScrolling = true;
            }

            OnEntered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unsubscribes the tap handlers. The null checks skip hitzones that were never found or
        /// were already cleared.
        /// </summary>
        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            if (hitzoneStories != null)
            {
                hitzoneStories.TouchTap -= Stories_TouchTap;
                hitzoneStories = null;
            }

            if (hitzoneQuests != null)
            {
                hitzoneQuests.TouchTap -= Quests_TouchTap;
                hitzoneQuests = null;
            }

            btnClose.TouchTap -= BtnClose_TouchTap;
        }

        /// <summary>
        /// Re-anchors and resets the item count. On the stories tab it counts stories, teasers and
        /// one separator: 3 stories and 2 teasers give 6. Otherwise it uses the quest count.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            Anchor(HorizontalAnchor.Center, 0.0f);
            itemList.ItemCount = tabs.CurrentLabel == kStories ? storiesList.Count + (comingStories.Count + 1) : questsList.Count;
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        /// <summary>
        /// Detaches the close handler before animating, so the hide sequence cannot be started
        /// twice.
        /// </summary>
        private void Close()
        {
            tabs.TouchTap -= Stories_TouchTap;
            btnClose.TouchTap -= BtnClose_TouchTap;
            StartHideAnimation();
        }

        /// <summary>
        /// The map is shown as the hide begins, and the menu is popped from the stack only when the
        /// animation ends. Input is not re-enabled here.
        /// </summary>
        private void StartHideAnimation()
        {
            FlashTools.DisableUiInput(true);
            Root.GetGlobalComponent<MainMenuLogic>().Map.Show();
            FlashTools.StartHideAnimation(topObjects, BottomObjects, buttonObjects, fadeObjects,
                () => Root.Instance.MenuStack.Pop());
            PlayItemListSlideSfx();
        }

        /// <summary>
        /// Routes the back key to the close button, so it takes the same close path.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;

        /// <summary>
        /// Acts only when the customize tab is active, so tapping the tab that is already selected
        /// does nothing.
        /// </summary>
        private void Stories_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (tabs.CurrentLabel == kCustomize)
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tab");
                SetTabs(kStories);
                ChangeListOfStories();
            }
        }

        private void Quests_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The tracking event fires on every tap, even when the customize tab is already
            // showing.
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.VisitCustomizeTab);

            if (tabs.CurrentLabel == kStories)
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tab");
                SetTabs(kCustomize);
                ShowListOfQuests();
            }
        }

        private void SetTabs(string tabName)
        {
            // Switches the tab clip's frame, then re-stretches the line and relocalizes both
            // labels as uppercase text.
            tabs.GotoAndStop(tabName);
            tabs.GetChildByName("line").Width = Root.Instance.LocalViewport.Width;
            (tabs.GetChildByName("textStories") as Textfield).HtmlText = Root.Instance.Localization
                .FormatString("UI.ButtonStories").ToUppercase();
            (tabs.GetChildByName("textCustomize") as Textfield).HtmlText = Root.Instance.Localization
                .FormatString("UI.ButtonCustomization").ToUppercase();

            var storyProgression = Root.GetGlobalComponent<StoryProgression>();
            var progression = Root.GetGlobalComponent<Progression>();

            // True only when no tutorial is current; both notification icons require it.
            bool hasDisplayTutorial = Root.Instance.TutorialManager.CurrentTutorial is null;

            // The customize icon shows when the quest tab is not selected and at least one ongoing
            // quest is fulfilled.
            iconNotificationCustomize.Visible = hasDisplayTutorial && tabName != kCustomize &&
                                                Root.GetGlobalComponent<QuestManager>().OngoingQuests.Values
                                                    .Any(q => q.Fulfilled);
            // The stories icon shows when the stories tab is not selected and either a new story
            // is available or the current action point balance allows story progress.
            iconNotificationStories.Visible = hasDisplayTutorial &&
                                              tabName != kStories &&
                                              (storyProgression.IsNewStoryAvailable() ||
                                               progression.CanProgressInStoryWithActionPoints(
                                                   Root.GetGlobalComponent<Economy>()
                                                       .GetBalance(CurrencyType.ActionPoint)));
        }

        // animate the list by sliding in & out horizontally
        private void ChangeListOfStories()
        {
            AnimationDelay = 500f;
            // The scrollbar stays hidden for both halves of the slide; the slide-in completion
            // shows it again.
            itemList.scrollBar.Visible = false;
            TweenProperties slideOut = new TweenProperties(new { X = scrollArea.X + scrollArea.Width })
            {
                Ease = Easing.Cubic.EaseIn,
                OnComplete = (param) =>
                {
                    // Rebuilding replaces itemList, so the slide-in below tweens the new list, not
                    // the one that slid out.
                    InitStoryItems();
                    itemList.scrollBar.Visible = false;
                    itemList.X = scrollArea.X - scrollArea.Width;
                    SlideInItemList();
                }
            };
            // Input is re-enabled only by the slide-in tween's completion.
            FlashTools.DisableUiInput(true);
            Tween.To(itemList, kTabAnimationTime, slideOut);
        }

        /// <summary>
        /// Mirror of the story switch: the list leaves to the left and the quest list enters from
        /// the right.
        /// </summary>
        private void ShowListOfQuests()
        {
            AnimationDelay = 500f;
            itemList.scrollBar.Visible = false;
            TweenProperties slideOut = new TweenProperties(new { X = scrollArea.X - scrollArea.Width })
            {
                Ease = Easing.Cubic.EaseIn,
                OnComplete = (param) =>
                {
                    // Built only once. Ordering by the boolean puts fulfilled quests (true) first.
                    // Later switches reuse this list as claims have edited it and do not re-sort
                    // it.
                    questsList ??= Root.GetGlobalComponent<QuestManager>().OngoingQuests.Values
                            .OrderByDescending(q => q.Fulfilled)
                            .ToList();
                    InitQuestItems();
                    itemList.scrollBar.Visible = false;
                    itemList.X = scrollArea.X + scrollArea.Width;
                    SlideInItemList();
                }
            };
            FlashTools.DisableUiInput(true);
            Tween.To(itemList, kTabAnimationTime, slideOut);
        }

        // slide the list in after it has been initialized
        private void SlideInItemList() => Tween.To(itemList, kTabAnimationTime, CreateItemListSlideInTweenProperties());

        /// <summary>
        /// The target X is read when this is called, which is after the rebuild, so the list ends
        /// aligned with the scroll area.
        /// </summary>
        private TweenProperties CreateItemListSlideInTweenProperties() =>
            new TweenProperties(new { X = scrollArea.X }, 0f, Easing.Cubic.EaseOut)
            {
                OnStart = _ => PlayItemListSlideSfx(),
                OnComplete = _ =>
                {
                    FlashTools.DisableUiInput(false);
                    itemList.IsAllowScrolling = true;
                    itemList.scrollBar.Visible = true; // after an item list was newly formed
                    itemList.scrollBar.Repaint(); // >Here< there seems to be an inconsistency in the scrollbar's placement as a consequence of x-tweening the list itself
                    itemList.scrollBar.X -= this.X + 16; // manual fix
                }
            };

        /// <summary>
        /// Shared by the show, hide and slide-in animations.
        /// </summary>
        private void PlayItemListSlideSfx()
        {
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_displaying_windows");
        }

        #region Story Item Display

        /// <summary>
        /// Rebuilds the story tab's list from scratch and recounts the completed stories to
        /// animate.
        /// </summary>
        private void InitStoryItems()
        {
            // Layout is suspended while the old list is swapped for the new one and resumed at the
            // end.
            SuspendLayout();

            if (itemList != null)
            {
                itemList.Parent.RemoveChild(itemList);
            }

            // Inner bounds are the scroll area minus the mask height. With bounds 1500 high and a
            // mask 200 high, that gives 1300.
            Rectangle viewRect = scrollArea.GetBounds(scrollArea);
            viewRect.Height -= bottomMask.Height;

            Campaign campaign = Root.GetGlobalComponent<Campaign>();
            CampaignDataTable campaignDataTable = Root.GetGlobalComponent<CampaignDataTable>();

            numCompletedStories = -1;

            CampaignDataTable.LocationData location;
            // With main stories present, the title uses the last campaign location owning any of
            // their POIs; Last throws if there is none. Otherwise it uses the location of the last
            // finished main narrative's POI.
            if (mainStories.Any())
            {
                location = campaign.Locations.Last(loc =>
                    loc.Pois.Any(poi => mainStories.Any(story => story.POIAndCustomization.POI == poi)));
            }
            else
            {
                CampaignDataTable.PoiData lastFinishedMainNarrative = campaign.LastFinishedMainNarrativePoiData();
                location = campaign.Locations
                    .FirstOrDefault(loc => loc.Pois.Any(poi => poi.POI == campaign.LastFinishedMainNarrativePoiData().POI));
            }

            topbarSC.Visible = false;
            textStoryTitleTop.Visible = textStoryTitleBottom.Visible = true;

            textStoryTitleTop.LabelID = "UI.StoryListTitle";
            textStoryTitleBottom.Label = (Root.Instance.Localization.FormatString("POIs." + location.Id)).ToUppercase();

            var storyProgression = Root.GetGlobalComponent<StoryProgression>();
            var progression = Root.GetGlobalComponent<Progression>();
            // A deferred query turning narrative ids to mark into stories, skipping TLEStory. It
            // is enumerated once by Count and again by ToList.
            var completedStories =
                storyProgression.CompletedStoryNarrativeIdsToMark
                    .Select(narrativeId => campaign.GetPOIForNarrativeID(narrativeId))
                    .Select(poiData => progression.CreateMainStory(poiData))
                    .Where(story => story is not TLEStory);

            numCompletedStories = completedStories.Count();

            // Completed stories go first, so RemoveCompletedStoryItem can always take them from
            // the front.
            storiesList = completedStories.Concat(mainStories).ToList();

            if (storiesList.Count == 0)
            {
                // With nothing to list, a single end-of-stories row is shown; itemCount stays 1
                // below.
                itemList = new UIScrollingList(typeof(TaskListEndOfStories))
                {
                    CreateItemFunction = (int itemIndex, object[] args) => { return new TaskListEndOfStories(); }
                };
            }
            else
            {
                itemList = new UIScrollingList(typeof(TaskListStoryItem))
                {
                    CreateItemFunction = (int itemIndex, object[] args) =>
                    {
                        // Index mapping with 3 stories and 2 teasers: 0 to 2 are stories, 3 is the
                        // separator, 4 gives comingStories[0] and 5 gives comingStories[1].
                        if (itemIndex < storiesList.Count)
                        {
                            MainStory mainStory = storiesList[itemIndex];
                            return CreateStoryItem(mainStory);
                        }
                        else if (itemIndex == storiesList.Count)
                        {
                            return new TaskListStoryItemSeparator();
                        }
                        else
                        {
                            MainStory comingStory = comingStories[itemIndex - 1 - (storiesList.Count)];
                            return new TaskListStoryTeaserItem(comingStory);
                        }
                    }
                };
            }

            itemList.X = scrollArea.X;
            itemList.Y = scrollArea.Y;

            itemList.InnerBounds = viewRect;

            // Outer bounds and the scroll area height both grow by the mask height. With 1500 and
            // 200, both become 1700, so the list can scroll beneath the mask.
            Rectangle outerBounds = scrollArea.GetBounds(scrollArea);
            scrollArea.Height = outerBounds.Height + bottomMask.Height;
            outerBounds.Height += bottomMask.Height;

            itemList.OuterBounds = outerBounds;
            itemList.Snap = false;
            // Allows overscroll of 20% of the view width, for example 216 for a width of 1080.
            itemList.BoundsStretch = viewRect.Width * 0.2f;
            itemList.Layout = new VerticalLayout
            {
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Middle,
                VSpacing = 0
            };
            itemList.Mask = scrollArea;
            // Inserted at the mask's index, so the list sits just below bottomMask in draw order.
            AddChildAt(itemList, GetChildIndex(bottomMask));

            int itemCount = 1;
            if (storiesList.Count != 0)
            {
                itemCount = storiesList.Count;

                // The separator row exists only when there are teasers, so 3 stories and 0 teasers
                // give 3 rows, not 4.
                if (comingStories.Count > 0)
                {
                    //intentional gap between list items, therefore +1
                    itemCount += comingStories.Count + 1;
                }
            }

            itemList.ItemCount = itemCount;

            ResumeLayout();
        }

        /// <summary>
        /// Shows the tick on the first row, slides the row left by its own width, then collapses
        /// its height to zero. It then drops the story, recounts and repeats until
        /// numCompletedStories reaches zero.
        /// </summary>
        private void RemoveCompletedStoryItem(int completedStoryIndex)
        {
            FlashTools.DisableUiInput(true);

            MainStory completedStoryItem = storiesList[0];
            TaskListStoryItem completedStoryMc = itemList.GetItemByDataIndex(0) as TaskListStoryItem;

            TweenProperties delay = new TweenProperties(new { X = -completedStoryMc.Width }, 1000, Easing.Cubic.EaseIn);
            delay.OnComplete = oc =>
            {
                // Decremented as soon as the slide finishes, before the collapse.
                --numCompletedStories;

                TweenProperties disappear = new TweenProperties(new { Height = 0f });
                completedStoryMc.Alpha = 0f;
                // Re-measures the row on every step, so the rows below move up as the height
                // shrinks.
                disappear.OnUpdate = stu => { itemList.UpdateItemSize(completedStoryMc); };
                disappear.OnComplete = stc =>
                {
                    // Removes by reference the story captured before the tweens started.
                    storiesList.Remove(completedStoryItem);
                    // Same counting as InitStoryItems. For example, 3 remaining stories and 2
                    // teasers give 3 + 2 + 1 = 6.
                    int itemCount = storiesList.Count;
                    if (comingStories.Count > 0)
                    {
                        //intentional gap between list items, therefore +1
                        itemCount += comingStories.Count + 1;
                    }

                    itemList.ItemCount = itemCount;
                    itemList.RefreshItems();

                    if (numCompletedStories > 0)
                    {
                        RemoveCompletedStoryItem(0);
                    }
                    else
                    {
                        FlashTools.DisableUiInput(false);
                        itemList.IsAllowScrolling = true;

                        // When there are neither main nor teaser stories, the rebuild switches to
                        // the end-of-stories row.
                        if (mainStories.Count + comingStories.Count == 0)
                        {
                            InitStoryItems();
                        }
                    }
                };
                Tween.To(completedStoryMc, 150, disappear);
            };
            // The tick is made visible at alpha zero, then faded in.
            completedStoryMc.iconTick.Visible = true;
            completedStoryMc.iconTick.Alpha = 0;
            Tween.To(completedStoryMc.iconTick, 150, new TweenProperties(new { Alpha = 1f }, 650));
            Tween.To(completedStoryMc, 150, delay);
        }

        #endregion

        #region Quests Item Display

        /// <summary>
        /// Builds the quest tab's list with one row per questsList entry.
        /// </summary>
        private void InitQuestItems()
        {
            SuspendLayout();

            if (itemList != null)
            {
                itemList.Parent.RemoveChild(itemList);
            }

            Rectangle viewRect = scrollArea.GetBounds(scrollArea);
            viewRect.Height -= bottomMask.Height;

            var progression = Root.GetGlobalComponent<Progression>();
            bool hasDisplayTutorial = Root.Instance.TutorialManager.CurrentTutorial is null;

            // The quest tab shows the local currency slot in place of the story titles.
            topbarSC.Visible = true;
            textStoryTitleTop.Visible = textStoryTitleBottom.Visible = false;

            itemList = new UIScrollingList(typeof(TaskListCustomizeItem));
            itemList.CreateItemFunction = (itemIndex, args) =>
            {
                Quest quest = questsList.ElementAt(itemIndex);
                return CreateQuestItem(quest);
            };
            AddChildAt(itemList, GetChildIndex(bottomMask));

            // Inner and outer bounds are the same here, unlike the story list, which extends its
            // outer bounds under the mask.
            itemList.OuterBounds = itemList.InnerBounds = viewRect;
            itemList.Snap = false;
            itemList.BoundsStretch = viewRect.Width * 0.2f;

            itemList.X = scrollArea.X;
            itemList.Y = scrollArea.Y;

            itemList.Layout = new VerticalLayout
            {
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Middle,
                VSpacing = 0
            };
            itemList.Mask = scrollArea;

            itemList.ItemCount = questsList.Count;

            ResumeLayout();
        }

        /// <summary>
        /// Builds one story row. As a side effect, it clears that narrative's completed and new
        /// flags and saves progression.
        /// </summary>
        private DisplayObject CreateStoryItem(MainStory story)
        {
            Campaign campaign = Root.GetGlobalComponent<Campaign>();
            Progression progression = Root.GetGlobalComponent<Progression>();
            CampaignDataTable.PoiData poi = story.POIAndCustomization.POI;
            string narrativeID = story.NarrativeId;

            TaskListStoryItem storyMc = new TaskListStoryItem();
            storyMc.GotoAndStop("normal");

            storyMc.header.Label = Root.Instance.Localization.FormatString(poi.NameLocId).ToUppercase();

            CampaignDataTable campaignDataTable = Root.GetGlobalComponent<Campaign>().CampaignDataTable;
            CampaignDataTable.LocationData location = campaignDataTable.Locations
                .FirstOrDefault(loc => loc.Pois.Any(p => p.POI == poi.POI));

            // The location art frame is chosen by the owning location's id.
            storyMc.image.GotoAndStop(location.Id);
            (storyMc.btnGo.LabelSprite as ButtonTextGreen558).tf.FontSize -= 10;
            storyMc.btnGo.LabelID = "UI.ContinueStory";

            NarrativeTable narrativeTable = Root.GetGlobalComponent<NarrativeDataTable>().GetNarrativeTable(narrativeID);
            string currentStepId = Root.GetGlobalComponent<NarrativeMode>().GetSavedNarrativeProgress(narrativeID);
            // Falls back to the first step when no progress is saved.
            currentStepId ??= narrativeTable.Steps.FirstOrDefault()?.Id;

            // Finds the chapter's END step: the first END at or after the current step, otherwise
            // the last END before it. For steps A, B(END), C with current C, no END follows, so B
            // is used.
            NarrativeStep currentChapterFinalStep = narrativeTable.Steps.SkipWhile(x => x.Id != currentStepId)
                                                       .FirstOrDefault(step => step.Type == NarrativeStepType.END) ??
                                                   narrativeTable.Steps.TakeWhile(x => x.Id != currentStepId)
                                                       .LastOrDefault(step => step.Type == NarrativeStepType.END);
            string narrationName = null;
            if (currentChapterFinalStep is not null)
            {
                int locIndex = Root.GetGlobalComponent<Campaign>().Locations
                    .FindIndex(l => l.Pois.Contains(story.POIAndCustomization.POI));

                // The location index is zero-based, so index 1 gives the key prefix
                // Island2Narrative. A POI not found gives -1 and so Island0Narrative.
                string locNameText = $"Island{locIndex + 1}Narrative";
                narrationName = Root.Instance.Localization.FormatString($"{locNameText}.{currentChapterFinalStep.Id}");
            }

            storyMc.textDesc.LabelID = narrationName ?? "";
            storyMc.textProgress.HtmlText = Root.Instance.Localization.FormatString("UI.Fraction",
                story.CurrentStep, story.TotalStep);
            // Casting to float avoids integer division: 3 of 8 gives 0.375.
            storyMc.progressBar.SetInitValue((float)story.CurrentStep / story.TotalStep);

            if (story.Character != null)
            {
                LoadCharacter(storyMc.render, story.Character);
            }

            bool actionPointNeededForNextStep = campaign.IsActionPointNeededForNextStep(narrativeID);

            storyMc.btnGo.TouchTap += (_, _) => Redirect(new MainMenu.NarrativeRedirection(story.POIAndCustomization, false));
            // The continue button is hidden for completed narratives, such as the completed rows
            // at the front.
            storyMc.btnGo.Visible = !progression.IsNarrativeCompleted(narrativeID);

            var storyManager = Root.GetGlobalComponent<StoryProgression>();
            // Clearing these flags when the row is built is what stops the same completed story
            // from being animated again next time.
            storyManager.RemoveCompletedStory(narrativeID);
            storyManager.RemoveNewStory(narrativeID);
            storyManager.SerializeProgression();

            return storyMc;
        }

        /// <summary>
        /// Async void, so the caller cannot await the load or observe its exceptions. Cached
        /// templates are instantiated directly, and first loads add their template to the cache.
        /// </summary>
        private async void LoadCharacter(DisplayObjectContainer render, CharacterData character)
        {
            GameObject characterObject;
            if (characterCache.TryGetValue(character, out var characterTemplate))
            {
                characterObject = Root.Instance.UIComponents.AddGameObject(characterTemplate);
            }
            else
            {
                characterObject = await FlashTools.LoadCharacterAsync(character, false);
                characterCache[character] = characterObject.Template;
            }

            // Stencil setup and pose are posted to the world's context rather than run directly on
            // the continuation.
            Ixtarex.Engine.GameApplication.Instance.World.Context.Post((state) =>
            {
                characterObject.UseStencilTest(1);
                characterObject.GetComponent<CharacterAnimationController>()?.ForceAnimation("pose_neutral");
            }, null);

            FlashTools.ShowCharacter(render, characterObject);
        }

        /// <summary>
        /// Each format call passes the character name id (null if the character is unknown) and the
        /// target amount. Powerup and combo quests also pass their type loc id.
        /// </summary>
        private void SetQuestDescription(TaskListCustomizeItem item, Quest quest, CharacterData characterData)
        {
            string locId = (string)quest.QuestTypeLocId;
            if (quest is GeneratePowerupQuest generatePowerupQuest)
            {
                item.textDesc.Label = Root.Instance.Localization.FormatString(quest.QuestTypeLocId,
                    characterData?.NameLocId, quest.TargetAmount, generatePowerupQuest.PowerupTypeLocId);
            }
            else if (quest is CreatePowerupComboQuest createPowerupComboQuest)
            {
                item.textDesc.Label = Root.Instance.Localization.FormatString(quest.QuestTypeLocId,
                    characterData?.NameLocId, quest.TargetAmount, createPowerupComboQuest.ComboTypeLocId);
            }
            else
            {
                item.textDesc.Label = Root.Instance.Localization.FormatString(quest.QuestTypeLocId,
                    characterData?.NameLocId, quest.TargetAmount);
            }
        }

        private DisplayObjectContainer CreateQuestItem(Quest quest)
        {
            TaskListCustomizeItem item = new TaskListCustomizeItem();
            CharacterData characterData;
            // A missing character leaves characterData null. The row then gets no character
            // render, and the description gets a null name id.
            Root.GetGlobalComponent<CharacterDataTable>().Characters
                .TryGetValue(quest.CharacterId, out characterData);

            if (!quest.Fulfilled)
            {
                item.GotoAndStop("progress");
                SetQuestDescription(item, quest, characterData);

                // The text uses ProgressClamped while the bar uses raw Progress; both are divided
                // by TargetAmount.
                item.textProgress.HtmlText = Root.Instance.Localization.FormatString("UI.Fraction",
                    quest.ProgressClamped, quest.TargetAmount);
                item.progressBar.SetInitValue((float)quest.Progress / quest.TargetAmount);

                item.textRewardTitle.AntiSpillType = AntiSpillType.Scale;
                item.textRewardTitle.HtmlText = Root.Instance.Localization.FormatString("UI.Reward");

                item.textReward.HtmlText = Root.Instance.Localization.FormatNumber(quest.QuestData.RewardAmount);

                // Centres icon and amount under the reward title. Text 100 wide, a gap of 16 and
                // an icon 50 wide give 166. With the title at X 0 and 300 wide, the icon X is (300
                // + 50 - 166) / 2 = 92 and the text X is 117.
                float finalTextLength = item.textReward.TextWidth + 16 + item.iconSC.Width;

                item.iconSC.X = item.textRewardTitle.X + (item.textRewardTitle.Width + item.iconSC.Width - finalTextLength) / 2;
                item.textReward.X = item.iconSC.X + item.iconSC.Width / 2;
            }
            else
            {
                item.GotoAndStop("completed");
                SetQuestDescription(item, quest, characterData);
                item.textReward.HtmlText = Root.Instance.Localization.FormatNumber(quest.QuestData.RewardAmount);
                float finalTextLength = item.textReward.TextWidth + 16 + item.iconSC.Width;
                item.btnClaim.LabelID = "UI.Claim";
                item.btnClaim.TouchTap += (goSender, goArgs) =>
                {
                    // DANGER we have to disable updating here and nothing else can re-enable it until the animations are done.
                    topbarSC.DisableUpdating = true;

                    string characterId = quest.CharacterId;
                    // The reward is granted and the quest finished before a replacement is
                    // requested for the same character.
                    Root.GetGlobalComponent<RewardFacade>().Add(
                        quest.QuestData.Reward,
                        quest.QuestData.RewardAmount);
                    Root.GetGlobalComponent<QuestManager>().FinishQuest(quest);
                    Quest newQuest = Root.GetGlobalComponent<QuestManager>().TryToStartQuests(characterId);

                    TypedNetworkMessage<string>.Send(ENetworkMessageType.AsyncQuest_Claim, characterId);

                    // Falls back to the item itself when the button's parent is not a quest row.
                    TaskListCustomizeItem row = item.btnClaim.Parent as TaskListCustomizeItem ?? item;
                    Vector2 globalizedStartPoint =
                        row.LocalToGlobal(new Vector2(item.iconSC.X, item.iconSC.Y));

                    // The flyer task is not awaited; it ends at the local currency slot's icon.
                    Task showUpCurrencyFlyerTask = Root.Instance.ShowCurrencyFlyer(quest.QuestData.Reward,
                        globalizedStartPoint, 0.8f, overrideEndSlot: topbarSC.icon);

                    // The match is by character, so the replacement quest for that character takes
                    // the same slot. FindIndex returns -1 when nothing matches.
                    int questIndex = questsList.FindIndex(x => x.CharacterId == quest.CharacterId);
                    HideItemAfterClaim(questIndex, row, newQuest);
                };
            }

            if (characterData != null)
            {
                // The continuation runs only on successful completion, and any other outcome is
                // discarded by FireAndForgetTask.
                FlashTools.LoadCharacterAsync(item.renderCharacter, characterData, false)
                    .ContinueWith(task =>
                    {
                        if (task.Result != null)
                        {
                            Ixtarex.Engine.GameApplication.Instance.World.Context.Post(state =>
                            {
                                task.Result.UseStencilTest(1);

                                var animationController = task.Result.GetComponent<CharacterAnimationController>();
                                animationController?.ForceAnimation("pose_neutral");
                            }, null);
                        }
                    }, TaskContinuationOptions.OnlyOnRanToCompletion)
                    .FireAndForgetTask();
            }

            return item;
        }

        /// <summary>
        /// Slides the claimed row right by the viewport width. It then either refills the same row
        /// with the new quest and slides it back, or collapses and removes it.
        /// </summary>
        private void HideItemAfterClaim(int oldQuestIndex, TaskListCustomizeItem oldItem, Quest newQuest)
        {
            FlashTools.DisableUiInput(true);
            if (newQuest != null)
            {
                // Replaces the data first, so any row recreated for this index shows the new
                // quest.
                questsList[oldQuestIndex] = newQuest;
            }

            var itemPositionX = oldItem.X;
            TweenProperties delay = new TweenProperties(new { X = itemPositionX + Root.Instance.LocalViewport.Width }, 350,
                    Easing.Cubic.EaseIn);
            delay.OnComplete = (oc) =>
            {
                if (newQuest != null)
                {
                    var newItem = CreateQuestItem(newQuest);
                    oldItem.RemoveAllChildren();

                    // The new item's children are moved into the existing row, so the list keeps
                    // the same container in the same slot. The emptied new item is disposed after
                    // the slide back.
                    foreach (DisplayObject item in newItem.Children.ToList())
                    {
                        oldItem.AddChild(item);
                    }

                    TweenProperties hideAnimation = new TweenProperties(new { X = itemPositionX }, 350, Easing.Cubic.EaseInOut)
                    {
                        OnComplete = _ =>
                        {
                            newItem.Dispose();
                            FlashTools.DisableUiInput(false);
                            itemList.IsAllowScrolling = true;
                        }
                    };
                    Tween.To(oldItem, 150, hideAnimation);
                }
                else
                {
                    TweenProperties disappear = new TweenProperties(new { Height = 0f });
                    oldItem.Alpha = 0f;
                    disappear.OnUpdate = (stu) => itemList.UpdateItemSize(oldItem);
                    disappear.OnComplete = (stc) =>
                    {
                        // Runs only after the collapse, so the index still points at the claimed
                        // quest when it is removed.
                        questsList.RemoveAt(oldQuestIndex);
                        itemList.ItemCount = questsList.Count;
                        itemList.RefreshItems();
                    };
                    Tween.To(oldItem, 150, disappear);

                    // This branch unlocks input as soon as the collapse starts, not when it
                    // completes.
                    FlashTools.DisableUiInput(false);
                    itemList.IsAllowScrolling = true;
                }
            };
            Tween.To(oldItem, 250, delay);
        }

        #endregion

        #region Button Click Handler

        /// <summary>
        /// Hides the global top bar whenever this menu gains focus; the local currency slot is used
        /// in its place.
        /// </summary>
        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            Topbar.Instance.Hide(false);
        }

        #endregion
    }
}
