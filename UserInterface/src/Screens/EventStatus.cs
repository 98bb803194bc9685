/*
 * Shows a full-screen status popup for a social event or the battle pass in one of three states:
 * started, completed or ended. Either constructor flattens its source into an EventStatusData
 * snapshot, and all layout waits until OnAddedToStage. That method positions the controls, starts
 * an unawaited background image load, sets texts and visible controls for the state, and plays a
 * show animation. Localization keys are built by joining the snapshot's localization id, theme or
 * name onto fixed prefixes. The check button opens an event-specific screen or hides the popup;
 * hiding pops the menu stack. A per-frame handler refreshes the countdown while the timer is
 * visible.
 */
using Game;
using Game.Components;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.Leaderboard;
using Game.Scripts.Events;
using Game.SideProgress.BattlePass;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;
using Ixtarex.Aspects;

namespace UserInterface.Screens
{
    /// <summary>
    /// All setup uses initState and eventData captured by a constructor; nothing is laid out until
    /// the screen is added to the stage.
    /// </summary>
    public class EventStatus : UIMenu
    {
        /// <summary>
        /// Member names are matched by Enum.TryParse against UIEventId strings and are also spliced
        /// into localization keys, so renaming a member changes both parsing and the text keys
        /// looked up. A failed parse gives the default value, BattlePassProgress.
        /// </summary>
        public enum EventLocalizationId
        {
            BattlePassProgress,
            Leaderboard,
            SagaMapCollection,
            Collection,
            TenLevelChallenge
        }

        /// <summary>
        /// Selects which of InitStartState, InitEndedState or InitCompletedState sets up the texts
        /// and controls.
        /// </summary>
        public enum EventStatusStates
        {
            Start,
            Completed,
            Ended,
        }

        /// <summary>
        /// Holds just the fields the screen reads, taken from either a social event or the battle
        /// pass provider, so the state setup code doesn't depend on the source.
        /// </summary>
        protected class EventStatusData
        {
            public string Name { get; set; }
            public EventLocalizationId LocalizationId { get; set; }
            public string Theme { get; set; }
            public bool IsBattlePass { get; set; }
            public string CharacterId { get; set; }
            /// <summary>
            /// Only the social event path sets it, from the collectible tag; it is used in
            /// Items.{tag} localization keys.
            /// </summary>
            public string ScoreIndicatorTag { get; set; } = null;
            public bool IsBattlePassPurchased { get; set; }
            public DateTimeOffset EventEndTime { get; set; }
            public IrisAssetPath EventStatusBg { get; set; }
            /// <summary>
            /// Only the battle pass path sets it; InitEndedState shows the extra-life panel only
            /// when it is above 0.
            /// </summary>
            public Int32 PassiveLifeReward { get; set; } = 0;
        }

        [FastAccess]
        public TemplateBg bg;
        [FastAccess]
        public Textfield textTitle;
        [FastAccess]
        public Textfield textTop;
        [FastAccess]
        public Textfield textBottom;
        [FastAccess]
        public UIButton btnCheck;
        [FastAccess]
        public UIButton btnClose;
        [FastAccess]
        public UIButton btnCloseOFT;
        [FastAccess]
        public MovieClip image;
        [FastAccess]
        public MovieClip extraLife;
        [FastAccess]
        public UITimer timer;
        [FastAccess]
        public BattlePassButton btnBattlePass;

        /// <summary>
        /// Also read by both button handlers to decide whether to raise the event manager's
        /// started-closed callback.
        /// </summary>
        [FastAccess]
        private EventStatusStates initState;
        [FastAccess]
        private EventStatusData eventData;
        /// <summary>
        /// Created in OnAddedToStage; its token is handed to the background image load.
        /// </summary>
        [FastAccess]
        private CancellationTokenSource cts;
        /// <summary>
        /// Stays null when the battle pass constructor is used; BtnCheck_TouchTap needs it to open
        /// leaderboard and ten-level-challenge screens.
        /// </summary>
        [FastAccess]
        private SocialEvent socialEvent;

        public EventStatus(SocialEvent socialEvent, EventStatusStates state)
        {
            this.initState = state;
            InitEventData(socialEvent);
        }

        public EventStatus(BattlePassDataProvider battlePassDataProvider, EventStatusStates state)
        {
            this.initState = state;
            InitEventData(battlePassDataProvider);
        }

        /// <summary>
        /// A social event rewarded through the battle pass is redirected to the battle pass
        /// overload, so its texts come from the global provider rather than from the event. A null
        /// event, or one that is neither battle-pass-rewarded nor IShowableEventContent, leaves
        /// eventData null and InitState then skips all text setup.
        /// </summary>
        private void InitEventData(SocialEvent socialEvent)
        {
            if (socialEvent != null)
            {
                this.socialEvent = socialEvent;

                if (socialEvent.GetRewarding() is Game.SocialEvents.Rewarding.BattlePassRewarding)
                {
                    var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();

                    InitEventData(battlePassDataProvider);
                }
                else if (socialEvent is IShowableEventContent showableEventInterface)
                {
                    // The return value is ignored, so an unrecognised UIEventId silently becomes
                    // BattlePassProgress.
                    Enum.TryParse(showableEventInterface.UIEventId, out EventLocalizationId localizationId);

                    eventData = new EventStatusData
                    {
                        Name = socialEvent.Name,
                        LocalizationId = localizationId,
                        Theme = showableEventInterface.Theme,
                        IsBattlePass = false,
                        CharacterId = showableEventInterface.ShowableCharacter,
                        ScoreIndicatorTag = showableEventInterface.CollectibleTag,
                        EventEndTime = socialEvent.EndTime,
                        EventStatusBg = showableEventInterface.EventStatusBg
                    };
                }
            }
        }

        private void InitEventData(BattlePassDataProvider battlePassData)
        {
            if (battlePassData != null)
            {
                // A null active provider passes null to TryParse, which fails and leaves
                // BattlePassProgress. Theme then falls back to an empty string so key
                // concatenation still yields keys such as "UI.EventStartedTopBattlePassProgress".
                Enum.TryParse(battlePassData.GetActiveProvider()?.UIEventId, out EventLocalizationId localizationId);

                eventData = new EventStatusData
                {
                    Name = battlePassData.Name,
                    LocalizationId = localizationId,
                    Theme = battlePassData.GetActiveProvider()?.Theme ?? String.Empty,
                    IsBattlePass = true,
                    CharacterId = battlePassData.PremiumFeaturedReward.Reward.Id,
                    IsBattlePassPurchased = battlePassData.IsBattlePassPurchased,
                    EventEndTime = battlePassData.GetEventEndTime(),
                    EventStatusBg = battlePassData.GetActiveProvider()?.EventStatusBg,
                    PassiveLifeReward = (battlePassData.GetActiveProvider() as Game.SocialEvents.Rewarding.BattlePassRewarding).PassiveLifeReward
                };
            }
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            // Centers the screen horizontally before any child is positioned relative to it.
            this.Anchor(HorizontalAnchor.CENTER, 0);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            Topbar.Instance.Hide(true);

            // Must exist before LoadEventImage runs, since the load reads its token immediately.
            cts = new CancellationTokenSource();

            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            // Under this restriction the alternate close button takes the regular one's vertical
            // position and replaces the btnClose field, so the handlers, animations and back key
            // all use it from here on. Otherwise the alternate button is removed and disposed.
            if (captainPlanet.IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.BLOCK_THIRD_PARTY_PLATFORM_MENUS))
            {
                btnCloseOFT.Y = btnClose.Y;
                RemoveChild(btnClose);
                btnCloseOFT.LabelID = "UI.Exit";
                btnClose = btnCloseOFT;
            }
            else
            {
                RemoveChild(btnCloseOFT);
                btnCloseOFT.Dispose();
            }

            // Shifts only the top-aligned controls down by the notch height; the bottom group is
            // left where it is.
            if (Root.topNotchSize > 0)
            {
                var mcs = new DisplayObject[] { textTitle, timer, textTop };
                mcs.ForEach(mc => mc.Y += Root.topNotchSize);
            }
            
            // Moves the image so its center sits at half the viewport height: a 1000-high viewport
            // and a current center at 420 give value 80, putting the center at 500.
            float value = Root.Instance.LocalViewport.Height / 2 - image.GetBounds(this).Center.Y;
            image.Y += value;

            btnCheck.Anchor(VerticalAnchor.BOTTOM, 228);

            textTitle.AntiSpillType = textTop.AntiSpillType = textBottom.AntiSpillType = AntiSpillType.USE_AntiSpillSolution;

            // The load is not awaited, so state setup and the show animation continue while the
            // image arrives.
            if (eventData?.EventStatusBg != null)
            {
                LoadEventImage().FireAndForgetTask();
            }

            InitState(initState);

            StartShowAnimation();
        }

        /// <summary>
        /// After a successful load, the first bitmap child is reset to natural scale and offset by
        /// half its size so it is centered on the image clip's origin: a 400x300 bitmap ends at
        /// (-200, -150). A failed load leaves the clip untouched.
        /// </summary>
        private async Task LoadEventImage()
        {
            var loadResult = await FlashTools.LoadIrisAssetAsync(assetName: eventData.EventStatusBg.AssetPath, render: image, cancellationToken: cts.Token);
            if (loadResult)
            {
                var bmp = image.Children.OfType<Bitmap>().FirstOrDefault();
                if (bmp != null)
                {
                    bmp.ScaleX = bmp.ScaleY = 1.0f;
                    bmp.X = -bmp.Width / 2;
                    bmp.Y = -bmp.Height / 2;
                }
            }
        }

        /// <summary>
        /// Public and repeatable: both handler hookups remove before adding, so calling it again
        /// never attaches a handler twice. With null eventData no state setup runs, but the
        /// handlers are still wired from the controls' current visibility.
        /// </summary>
        public void InitState(EventStatusStates state)
        {
            if (eventData != null)
            {
                switch (state)
                {
                    case EventStatusStates.Start:
                        InitStartState();
                        break;
                    case EventStatusStates.Ended:
                        InitEndedState();
                        break;
                    case EventStatusStates.Completed:
                        InitCompletedState();
                        break;
                }
            }

            // Only add close button handle when needed.
            if (btnClose.Visible)
            {
                btnClose.TouchTap -= BtnClose_TouchTap;
                btnClose.TouchTap += BtnClose_TouchTap;
            }

            // Only add countdown update when needed.
            this.EnterFrame -= EventStatus_EnterFrame;
            if (timer.Visible)
            {
                this.EnterFrame += EventStatus_EnterFrame;
            }
        }

        /// <summary>
        /// In this state the close button is hidden, so the check button is the only visible way
        /// out. The top text's format arguments depend on the event kind: collection-on-map gets
        /// the item and character names, battle pass the featured character, leaderboard the item,
        /// and every other kind a null list. The map-collection check comes before the battle pass
        /// flag.
        /// </summary>
        private void InitStartState()
        {
            extraLife.Visible = btnBattlePass.Visible = textBottom.Visible = false;

            btnCheck.TouchTap -= BtnCheck_TouchTap;
            btnCheck.TouchTap += BtnCheck_TouchTap;
            btnCheck.Visible = true;
            btnCheck.LabelID = "UI.Check";
            btnClose.Visible = false;

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.EventStartedTitle");
            string[] list = null;
            if (eventData.LocalizationId == EventLocalizationId.SagaMapCollection)
            {
                list = new string[] { Root.Instance.Localization.FormatString($"Items.{eventData.ScoreIndicatorTag}"), Root.Instance.Localization.FormatString($"Characters.{eventData.CharacterId}") };
            }
            else if (eventData.IsBattlePass)
            {
                list = new string[] { Root.Instance.Localization.FormatString($"Characters.{eventData.CharacterId}") };
            }
            else if (eventData.LocalizationId == EventLocalizationId.Leaderboard)
            {
                list = new string[] { Root.Instance.Localization.FormatString($"Items.{eventData.ScoreIndicatorTag}") };
            }
            // Theme is appended directly after the id, e.g. id Leaderboard with theme "Winter"
            // looks up "UI.EventStartedTopLeaderboardWinter".
            textTop.HtmlText = Root.Instance.Localization.FormatString($"UI.EventStartedTop{eventData.LocalizationId}{eventData.Theme}", list);
        }


        /// <summary>
        /// Hides the timer and check button, then centers textBottom between the image and close
        /// button before the per-kind branches, which may move or hide it. For Collection and
        /// BattlePassProgress, players without the purchased pass see the battle pass button in
        /// place of the bottom text.
        /// </summary>
        private void InitCompletedState()
        {
            extraLife.Visible = timer.Visible = btnCheck.Visible = btnBattlePass.Visible = false;

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.EventCompletedTitle");
            textBottom.HtmlText = Root.Instance.Localization.FormatString($"UI.EventCompletedBottom{eventData.LocalizationId}");
            FlashTools.VerticalCenterDisplayObject(textBottom, image, btnClose);

            if (eventData.LocalizationId == EventLocalizationId.SagaMapCollection)
            {
                string characterName = Root.Instance.Localization.FormatString($"Characters.{eventData.CharacterId}");
                textTop.HtmlText = Root.Instance.Localization.FormatString($"UI.EventCompletedTop{eventData.LocalizationId}{eventData.Theme}", characterName);
            }
            else if (eventData.LocalizationId == EventLocalizationId.Leaderboard || eventData.LocalizationId == EventLocalizationId.TenLevelChallenge)
            {
                textTop.HtmlText = Root.Instance.Localization.FormatString($"UI.EventCompletedTop{eventData.LocalizationId}{eventData.Theme}");
            }
            else if (eventData.LocalizationId == EventLocalizationId.Collection)
            {
                // Collection keys use the event name with an underscore instead of the id and
                // theme.
                textTop.HtmlText = Root.Instance.Localization.FormatString($"UI.EventCompletedTop_{eventData.Name}");
                var characterName = Root.Instance.Localization.FormatString($"Characters.{eventData.CharacterId}");

                if (eventData.IsBattlePassPurchased)
                {
                    textBottom.HtmlText = Root.Instance.Localization.FormatString($"UI.EventCompletedBottom");
                    // The check button is hidden in this state, so its position is only reused as
                    // a layout anchor.
                    textBottom.Y = btnCheck.Y;
                }
                else
                {
                    textBottom.Visible = false;
                    // Places the battle pass button 16 units above the check button's top edge: a
                    // top of 900 and a height of 100 give Y = 900 - 50 - 16 = 834.
                    btnBattlePass.Y = btnCheck.GetBounds(this).Top - (btnBattlePass.Height / 2) - 16;
                    btnBattlePass.Visible = true;
                }
            }
            else if (eventData.LocalizationId == EventLocalizationId.BattlePassProgress)
            {
                if (eventData.IsBattlePassPurchased)
                {
                    textTop.HtmlText = Root.Instance.Localization.FormatString($"UI.EventCompletedTopBPPurchased{eventData.LocalizationId}{eventData.Theme}");
                    textBottom.HtmlText = Root.Instance.Localization.FormatString($"UI.EventCompletedBottomBPPurchased{eventData.LocalizationId}");
                }
                else
                {
                    var characterName = Root.Instance.Localization.FormatString($"Characters.{eventData.CharacterId}");
                    textTop.HtmlText = Root.Instance.Localization.FormatString($"UI.EventCompletedTopBPNotPurchased{eventData.LocalizationId}{eventData.Theme}", characterName);
                    textBottom.Visible = false;
                    btnBattlePass.Y = btnCheck.GetBounds(this).Top - (btnBattlePass.Height / 2) - 16;
                    btnBattlePass.Visible = true;
                }
            }
        }

        /// <summary>
        /// The bottom text is pinned to the check button's top edge even though that button is
        /// hidden. The extra-life panel shows only for a purchased battle pass with a positive
        /// passive life reward, placed 32 units above the bottom text with its arrow flipped; in
        /// every other case it is hidden.
        /// </summary>
        private void InitEndedState()
        {
            timer.Visible = btnCheck.Visible = btnBattlePass.Visible = false;

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.EventEndedTitle");
            var characterName = Root.Instance.Localization.FormatString($"Characters.{eventData.CharacterId}");
            textTop.HtmlText = Root.Instance.Localization.FormatString($"UI.EventEndedTop{eventData.LocalizationId}{eventData.Theme}", characterName);
            textBottom.HtmlText = Root.Instance.Localization.FormatString($"UI.EventEndedBottom{eventData.LocalizationId}");
            textBottom.Y = btnCheck.GetBounds(this).Top;

            if (eventData.IsBattlePass && eventData.PassiveLifeReward > 0 && eventData.IsBattlePassPurchased)
            {
                extraLife.Y = textBottom.Y - extraLife.Height - 32;
                (extraLife.GetChildByName("textOldLifeAmount") as Textfield).HtmlText = (eventData.PassiveLifeReward + 5).ToString();
                (extraLife.GetChildByName("tf") as Textfield).HtmlText = Root.Instance.Localization.FormatString("UI.EventStatusBattlePassLife");
                extraLife.GetChildByName("arrow").RotationX = 180.0f;
            }
            else
            {
                extraLife.Visible = false;
            }
        }

        /// <summary>
        /// Raises the started-closed callback only for a screen opened in the Start state; the menu
        /// stack pop happens later, in the hide animation's callback.
        /// </summary>
        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (initState == EventStatusStates.Start)
            {
                Root.GetGlobalComponent<EventManager>().OnEventStatusStartedClosed?.Invoke();
            }

            StartHideAnimation();
        }

        /// <summary>
        /// The object lists match StartHideAnimation's, so controls that animate in also animate
        /// out.
        /// </summary>
        private void StartShowAnimation()
        {
            FlashTools.StartShowAnimation(
                topObjects: new DisplayObject[] { textTitle, timer, textTop },
                bottomObjects: new DisplayObject[] { image, btnBattlePass, textBottom, btnCheck, btnClose });
        }

        /// <summary>
        /// Popping the menu stack inside the callback keeps the screen on the stack until the hide
        /// animation finishes.
        /// </summary>
        private void StartHideAnimation()
        {
            FlashTools.StartHideAnimation(
                topObjects: new DisplayObject[] { textTitle, timer, textTop },
                bottomObjects: new DisplayObject[] { image, btnBattlePass, textBottom, btnCheck, btnClose },
                callback: () => { Root.Instance.MenuStack.Pop(); });
        }

        /// <summary>
        /// Unsubscribes itself once the screen leaves the stage or the remaining time reaches zero.
        /// The label is updated before the zero check, so the last tick still shows the expired
        /// duration. With null eventData the remaining time is zero and the handler stops after one
        /// tick.
        /// </summary>
        private void EventStatus_EnterFrame(object sender, EventArgs e)
        {
            if (Stage == null)
            {
                this.EnterFrame -= EventStatus_EnterFrame;
                return;
            }

            var timeManager = Root.GetGlobalComponent<TimeManager>();
            TimeSpan timeLeft = TimeSpan.Zero;
            if (eventData != null)
            {
                timeLeft = timeManager.GetRemainingServerTime(eventData.EventEndTime);
            }
            timer.Label = Root.Instance.Localization.FormatDuration(timeLeft, 2);
            if (timeLeft <= TimeSpan.Zero)
            {
                this.EnterFrame -= EventStatus_EnterFrame;
                return;
            }
        }

        /// <summary>
        /// Input is disabled for the whole handler, including the awaited leaderboard fetch, and
        /// the finally block re-enables it even if opening a screen throws. Map collection,
        /// leaderboard and ten-level-challenge events switch to their own screens; every other
        /// case, including a ten-level id whose event is a different type, plays the hide
        /// animation.
        /// </summary>
        private async void BtnCheck_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.DisableUiInput(true, this.Name);
            try
            {
                if (eventData.LocalizationId == EventLocalizationId.SagaMapCollection)
                {
                    Root.Instance.MenuStack.Switch(new MilestoneEventMap());
                }
                else if (eventData.LocalizationId == EventLocalizationId.Leaderboard)
                {
                    // With the Leaderboard id but another rewarding type, nothing is opened and
                    // the popup stays on screen.
                    if (socialEvent != null && socialEvent.GetRewarding() is Game.SocialEvents.Rewarding.LeaderboardRewarding)
                    {
                        var leaderboard = Root.GetGlobalComponent<global::Game.Leaderboard.LeaderboardComponent>();
                        var rewarding = socialEvent.GetRewarding() as Game.SocialEvents.Rewarding.LeaderboardRewarding;
                        var leaderboardData = await leaderboard.GetLeaderboardData(rewarding.LeaderboardName, rewarding.LeaderboardOrder, false);

                        Root.Instance.MenuStack.Switch(new global::UserInterface.Screens.Leaderboard(leaderboardData, socialEvent));
                    }
                }
                else if (eventData.LocalizationId == EventLocalizationId.TenLevelChallenge && socialEvent is TenLevelChallengeEvent tenLevelEvent)
                {
                    Root.Instance.MenuStack.Switch(new TenLevelChallengeEventMain(tenLevelEvent));
                }
                else
                {
                    StartHideAnimation();
                }

                // Raised after navigation is requested, and only for screens opened in the Start
                // state.
                if (initState == EventStatusStates.Start)
                {
                    Root.GetGlobalComponent<EventManager>().OnEventStatusStartedClosed?.Invoke();
                }
            }
            finally
            {
                FlashTools.DisableUiInput(false);
            }
        }

        /// <summary>
        /// Detaching here stops the countdown and button handlers from running once the screen is
        /// off the stage.
        /// </summary>
        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            this.EnterFrame -= EventStatus_EnterFrame;
            btnCheck.TouchTap -= BtnCheck_TouchTap;
            btnClose.TouchTap -= BtnClose_TouchTap;
        }

        /// <summary>
        /// The back key acts on the close button, which after the platform swap in OnAddedToStage
        /// is the alternate exit button.
        /// </summary>
        public override InteractiveObject BackKeyHandler { get => btnClose; }
    }
}
