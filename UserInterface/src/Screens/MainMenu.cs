/*
 * Runs the game's main menu over the campaign map. It lays out and animates the HUD buttons, sends
 * button taps to screens and commands, and drives the start-up popups. OnAddedToStage anchors the
 * buttons and subscribes to global components. OnFocusIn refreshes state and waits for the map;
 * OnFocusInWithMap then handles any pending redirection, or, when none takes over,
 * SuccessfulOnFocusIn slides the buttons in and runs the queued command popups. Map taps are
 * ray-cast to POIs, and POI notification buttons live in a layer under the HUD that follows camera
 * and map changes. OnFocusOut, OnRemovedFromStage and Dispose undo the subscriptions and release
 * what was built.
 */
namespace UserInterface.Screens
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Game;
    using Game.Ads;
    using Game.Components;
    using Game.Components.CampaignMap;
    using Game.Components.Interactibles;
    using Game.DataTables;
    using Game.Leaderboard;
    using Game.Levels;
    using Game.Online;
    using Game.PostProgress;
    using Game.Scripts;
    using Game.Scripts.Events;
    using Game.SocialEvents;
    using Game.SocialEvents.ConcreteEvents;
    using Game.Tutorials;
    using Game.Utils;
    using Ixtarex.CaptainPlanet;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Diagnostics;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Filters;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Util;
    using Manhattan;
    using UserInterface.Buttons;
    using UserInterface.Commands;
    using UserInterface.Components;
    using UserInterface.MainMenuCommands;
    using UserInterface.MovieClips;
    using UserInterface.Redirections;
    using UserInterface.Utils;

    /// <summary>
    /// The constructor body already dereferences btnOffers and copies the button fields into the
    /// side-column arrays. The button fields must therefore hold their instances by the time that
    /// body runs.
    /// </summary>
    public class MainMenu : UIMenu
    {
        /// <summary>
        /// Carries a POI and its customization to HandleNarrativeRedirection. Force makes that
        /// handler start the narrative directly even when it is not yet in progress, instead of
        /// moving the camera to the POI.
        /// </summary>
        public class NarrativeRedirection : Redirection
        {
            public POIAndCustomization POIAndCustomization { get; }
            public bool Force { get; }

            public NarrativeRedirection(POIAndCustomization poiAndCustomization, bool force = false)
            {
                POIAndCustomization = poiAndCustomization;
                Force = force;
            }
        }

        /// <summary>
        /// When set, a start tap pushes LevelSelector and skips every other check in
        /// BtnStart_TouchTap. It is static, so it applies to every MainMenu instance at once.
        /// </summary>
        [Debug]
        public static bool EnableLevelSelector { get; set; } = false;

        /// <summary>
        /// The bottom-row buttons below are anchored to the bottom edge in OnAddedToStage. They
        /// slide in from below in ShowButtons and slide out downward in HideButtons.
        /// </summary>
        public ButtonMainMenuAlbum btnAlbum;

        public ButtonMainMenuShop btnShop;

        public ButtonMainMenuPhotoWall btnPhotoWall;

        public ButtonStart btnStart;

        public ButtonSettings btnSettings;

        public ButtonDLC btnDLC;

        public ButtonTaskList btnTaskList;

        /// <summary>
        /// @brief New character progress within the main menu
        /// </summary>
        public CharacterUnlockProgress characterUnlockProgress;

        /// <summary>
        /// The right-column buttons are stacked through RightButtonOrder. Most of the rest belong
        /// to the left column through LeftButtonOrder.
        /// </summary>
        public ButtonLotteryWheel btnLottery;
        public ButtonOffers btnOffers;
        public ButtonWinStreak btnWinStreak;
        public ButtonDegradingWinStreak btnDegradingWinStreak;
        public ButtonPiggyBank btnPiggyBank;
        public ButtonTLE btnBattlePass;
        public ButtonProgressEvent btnProgressEvent;
        public QuestProgress questProgress;
        public ButtonLeaderboard btnLeaderboard;
        public ButtonSagaMapMilestoneEvent btnSagaMapMilestoneEvent;
        public ButtonTenLevelChallengeEvent btnTenLevelChallengeEvent;
        /// <summary>
        /// Built anew on each OnAddedToStage and disposed in OnRemovedFromStage. It is only the
        /// back-key target returned by BackKeyHandler.
        /// </summary>
        UIButton btnClose;

        /// <summary>
        /// Characters sorted by Id and keyed by Id. ToDictionary throws on a duplicate Id, and the
        /// whole expression is null when the data table component is missing.
        /// </summary>
        public static Dictionary<string, object> CheatCharacters => Root.GetGlobalComponent<CharacterDataTable>()?.EnabledCharacters.OrderBy(characterData => characterData.Id).ToDictionary(characterData => characterData.Id, characterData => characterData as object);

        /// <summary>
        /// A tap on the unlock progress widget clears this. The next HideButtons then leaves the
        /// widget where it is, and the next ShowButtons skips its slide-in.
        /// ShowCharacterUnlockProgress sets it back to true.
        /// </summary>
        public bool ShouldAnimatecharacterUnlockProgressOnFocus = true;

        /// <summary>
        /// Set true in the constructor and again by OnNarrativeFinished. TryMoveCameraToPOI clears
        /// it after trying the move on an island, so OnFocusInWithMap auto-moves the camera only
        /// once per finished narrative.
        /// </summary>
        public bool MoveCameraToNextPOI { get; set; }

        public CharacterData lastPlayedCharacter { get; set; }

        /// <summary>
        /// Static and true until the first OnMapCreated in the process clears it. Within this class
        /// it is only written there.
        /// </summary>
        public static bool greetThePlayer { get; private set; } = true;

        public static List<LevelCompletedReward> RewardToShow { get; set; } = new List<LevelCompletedReward>();

        /// <summary>
        /// Notification buttons now on CharacterButtonLayer, kept index for index with
        /// displayedNotificationPois by DisplayQuestIndicators. EnterTappedPOI searches this list
        /// so a map tap on a POI behaves like a tap on its button.
        /// </summary>
        public List<HomePanel_CharacterButton> Notifications { get; } = new List<HomePanel_CharacterButton>();
        /// <summary>
        /// POIs of the current island that passed the filter in RefreshNotifications.
        /// GetNotificationPosition looks up a button's POI here by narrative id.
        /// </summary>
        private List<Game.Components.CampaignMap.Locations.Poi> displayedNotificationPois = new List<Game.Components.CampaignMap.Locations.Poi>();

        /// <summary>
        /// Holds the notification buttons and the island navigation indicators.
        /// DisposeNotifications empties it before a level load and on dispose.
        /// </summary>
        Sprite CharacterButtonLayer;

        /// <summary>
        /// Assigned at the end of OnMapCreated. Tap uses it for both the POI ray cast and the
        /// interactible ray cast.
        /// </summary>
        RayCastHandler rayCastHandler;

        /// <summary>
        /// Stored references let FocusOutUnsubscription detach the handlers from the same camera
        /// and map that OnMapCreated attached them to. This holds even if MainMenuLogic has changed
        /// them since.
        /// </summary>
        CampaignCamera campaignCameraRef;
        Map mapRef;

        private readonly ShowAlbumScreen showAlbumScreen;
        private readonly ShowPhotoWall showPhotoWall;
        private readonly ShowTaskListCommand showTaskListCommand;
        private readonly ShowNewCharacter showNewCharacter;
        private readonly ShowLotteryScreenCommand showLotteryScreenCommand;
        private readonly ShowOffersCommand showOffersCommand;
        private readonly ShowSideProgressEventMainCommand showSideProgressEventMainCommand;
        private readonly ShowSideProgressEventStartedCommand showSideProgressEventStartedCommand;
        private readonly ShowTenLevelChallengeEventMainCommand showTenLevelChallengeEventMainCommand;
        private readonly RedirectToTenLevelChallengeEventMainCommand redirectToTenLevelChallengeEventMainCommand;
        private readonly HandleDailyLoginCommand handleDailyLoginCommand;
        private readonly HandleOnlineSwitchCommand handleOnlineSwitchCommand;
        private readonly ApplyHestiaConfigCommand applyHestiaConfigCommand;
        private readonly HandleAccountConflictCommand handleAccountConflictCommand;
        private readonly TriggerLaunchPointcutCommand triggerLaunchPointcutCommand;
        private readonly TriggerMapPointcutCommand triggerMapPointcutCommand;
        private readonly HandleDeepLinkRedirectCommand handleDeepLinkRedirectCommand;

        /// <summary>
        /// Holds the start-up command list built in the constructor. HandleCommands runs it once
        /// the buttons have finished sliding in.
        /// </summary>
        private readonly CommandExecutor commandExecutor;

        /// <summary>
        /// The vertical step AdjustSideButtons uses for a side button that has no child named
        /// hitzone.
        /// </summary>
        private const float buttonHeight = 240f;

        /// <summary>
        /// Duration of the animated side-button moves in AdjustSideButtons. It is in the same units
        /// as the other tween durations here.
        /// </summary>
        private const float buttonAnimationTime = 200f;

        /// <summary>
        /// Top of both side-button stacks. OnAddedToStage sets it from the settings button's bottom
        /// edge, and AdjustSideButtons starts its running y from it.
        /// </summary>
        private float SideButtonsTopY;

        private Control[] LeftButtonOrder;

        private Control[] RightButtonOrder;

        private bool characterUnlockProgressShown = false;

        private bool taskListShown = false;

        private bool photoWallButtonShown = false;

        private bool tleButtonShown = false;

        private static bool isDownloadingShown = false;

        /// <summary>
        /// Passed with OnEnterMainMenu in OnFocusIn and then cleared. Enter sets it back. It starts
        /// true, so the first focus of a new instance reports a scene change.
        /// </summary>
        private bool sceneChanged = true;

        private IslandNavigationIndicator IslandNavigationIndicatorLeft;
        private IslandNavigationIndicator IslandNavigationIndicatorRight;

        /// <summary>
        /// Cancels the left column's running slide tweens. AdjustSideButtons invokes it and swaps
        /// in a fresh token on every call, so it is passed by ref.
        /// </summary>
        private TweenCancellationToken LeftButtonOrderToken = new TweenCancellationToken();

        private TweenCancellationToken RightButtonOrderToken = new TweenCancellationToken();

        /// <summary>
        /// Goes false while the widget slides in and true once ShowCharacterUnlockProgress
        /// finishes. The setter goes through NotifySet.
        /// </summary>
        public bool CharacterUnlockProgressShown
        {
            get => characterUnlockProgressShown;
            private set => NotifySet(ref characterUnlockProgressShown, value);
        }

        public bool TaskListShown
        {
            get => taskListShown;
            private set => NotifySet(ref taskListShown, value);
        }

        public bool PhotoWallButtonShown
        {
            get => photoWallButtonShown;
            private set => NotifySet(ref photoWallButtonShown, value);
        }

        /// <summary>
        /// Backed by tleButtonShown. ShowBattlePassButton drives it around the battle pass
        /// slide-in.
        /// </summary>
        public bool BattlePassButtonShown
        {
            get => tleButtonShown;
            private set => NotifySet(ref tleButtonShown, value);
        }

        /// <summary>
        /// Built from showNewCharacter in the constructor. The same instance is also queued in the
        /// start-up command list, so the public property and the list share its state.
        /// </summary>
        public ICommand HandleUncheckedCharactersCommand { get; }

        /// <summary>
        /// These are looked up on every access rather than cached, so they follow whatever
        /// MainMenuLogic the root holds now. map dereferences the component directly and needs it
        /// to be present.
        /// </summary>
        Map map => Root.GetGlobalComponent<MainMenuLogic>().Map;
        MainMenuLogic mainMenuLogic => Root.GetGlobalComponent<MainMenuLogic>();
        Game.SideProgress.BattlePass.BattlePassDataProvider battlePassData => Root.GetGlobalComponent<Game.SideProgress.BattlePass.BattlePassDataProvider>();

        /// <summary>
        /// The order of LeftButtonOrder and RightButtonOrder sets the top-to-bottom stacking of the
        /// side buttons in AdjustSideButtons and the stagger order in ShowButtons and HideButtons.
        /// The left list is also filtered for IScoreChangeAnimation to feed ShowEventScoreChanges.
        /// </summary>
        public MainMenu()
        {
            // The arrays copy the button references at construction. Reassigning a button field
            // later would not reach them. The left order also fixes the stagger order of the
            // slide-in.
            LeftButtonOrder = new Control[]
            {
                characterUnlockProgress,
                btnWinStreak,
                btnDegradingWinStreak,
                btnProgressEvent,
                btnBattlePass,
                btnTenLevelChallengeEvent,
                btnSagaMapMilestoneEvent,
                btnLeaderboard
            };

            // Stacked from SideButtonsTopY like the left column. This column is relaid out
            // whenever lottery, offers, DLC or online state changes.
            RightButtonOrder = new Control[]
            {
                btnLottery,
                btnOffers,
                btnPiggyBank,
                btnDLC,
            };

            MoveCameraToNextPOI = true;

            // Story
            showAlbumScreen = new ShowAlbumScreen();

            // PhotoWall
            showPhotoWall = new ShowPhotoWall(this);

            // ActionPointTasklist.
            showTaskListCommand = new ShowTaskListCommand(this);

            // New character.
            showNewCharacter = new ShowNewCharacter(this);

            // Lottery wheel.
            showLotteryScreenCommand = new ShowLotteryScreenCommand(this);
            // The lottery button's visibility and the right-column layout follow the command. They
            // refresh whenever its CanExecute state changes.
            showLotteryScreenCommand.CanExecuteChanged += (s, a) => UpdateLotteryVisibility();

            // Offers.
            showOffersCommand = new ShowOffersCommand();
            // The same offers command instance is shared with the deep-link command and the
            // once-after-login offers command below. btnOffers can also call back into
            // UpdateOffersVisibility.
            btnOffers.ShowOffersCommand = showOffersCommand;
            btnOffers.UpdateOfferVisibilityAction = UpdateOffersVisibility;

            // SideProgressEvents
            showSideProgressEventMainCommand = new ShowSideProgressEventMainCommand();
            showSideProgressEventStartedCommand = new ShowSideProgressEventStartedCommand();

            // TenLevelChallenge
            showTenLevelChallengeEventMainCommand = new ShowTenLevelChallengeEventMainCommand();
            redirectToTenLevelChallengeEventMainCommand = new RedirectToTenLevelChallengeEventMainCommand();

            // Daily login.
            handleDailyLoginCommand = new HandleDailyLoginCommand(Root.GetGlobalComponent<Game.DailyLogin.DailyLoginComponent>());

            // First entry in the start-up list, so online switching is handled before any later
            // popup reads account data.
            handleOnlineSwitchCommand = new HandleOnlineSwitchCommand(new HandleDataConflictCommand(), true);

            applyHestiaConfigCommand = new ApplyHestiaConfigCommand();

            // Handle Account conflicts.
            handleAccountConflictCommand = new HandleAccountConflictCommand();

            // Typed as ICommand for the public property, while keeping its concrete
            // HandleUncheckedCharacters construction.
            HandleUncheckedCharactersCommand = new HandleUncheckedCharacters(showNewCharacter);

            triggerLaunchPointcutCommand = new TriggerLaunchPointcutCommand();
            triggerMapPointcutCommand = new TriggerMapPointcutCommand();
            
            handleDeepLinkRedirectCommand = new HandleDeepLinkRedirectCommand(showOffersCommand);

            // These two are not queued themselves. Each is reachable only through the
            // HandleSocialEventRewards entry it is passed to below.
            var leaderboardEndedCommand = new LeaderboardEndedCommand();
            var showSagaMapMilestoneEventEndScreenCommand = new ShowSocialEventEndScreenCommand<CollectionSagaMapEvent>();
            
            // Start-up popups and checks, in the order they are tried. ShowAvatarSetup and
            // ShowOffersOnceCommand read handleDailyLoginCommand.Executed, so they must stay after
            // handleDailyLoginCommand. The account and online checks come first so the later
            // popups see settled account data. UpdateLevelNumberCommand sits near the end and is
            // marked mandatory.
            commandExecutor = new MenuCommandExecutor(new List<ICommand>
            {
                handleOnlineSwitchCommand,
                applyHestiaConfigCommand,
                handleAccountConflictCommand,
                new ApplySEMCommand(),
                new ShowNewRewards(this).AsMandatory(),
                HandleUncheckedCharactersCommand,
                new ShowEventScoreChanges(LeftButtonOrder.OfType<IScoreChangeAnimation>()),
                new ShowBattlePass(),
                showSideProgressEventStartedCommand,
                new ShowBattlePassEventEndCommand(),
                new ShowBattlePassEventCompletedCommand(),
                new ShowUnclaimedBattlePassRewardsCommand(),
                new ShowWhatsNewCommand(),
                new HandleUncheckedPhotos(showPhotoWall),
                new HandleNewCharacters(showNewCharacter),
                new HandleActionPointReminder(showTaskListCommand),
                new HandleTunaGiftCompensation(),
                new HandlePendingIAPTransactions(),
                new HandlePendingDynamicGiftTransactions(),
                new SwitchLocationCommand(),
                handleDailyLoginCommand,
                new ShowAvatarSetup(() => handleDailyLoginCommand.Executed),
                new ShowOffersOnceCommand(showOffersCommand, () => handleDailyLoginCommand.Executed),
                new ShowPiggyFirstTime(),
                new ShowPiggyMileStoneReached(),
                new ShowPiggyMaxReached(),
                new ShowSavedPointcuts(),
                new ShowStaticVoicReached(),
                new ShowDynamicVoidReached(),
                new ShowSocialEventEndScreenCommand<Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.TenLevelChallengeEvent>(),
                new HandleSocialEventRewards<TriggerPowerUpLeaderboardEvent>(leaderboardEndedCommand),
                new HandleSocialEventRewards<CollectionSagaMapEvent>(showSagaMapMilestoneEventEndScreenCommand),
                new HandleSocialEventRewards<SocialEvent>(null),

                // WinStreak Event
                new ShowSocialEventStartScreenCommand<WinStreakEvent>()
                {
                    MenuCreator = (socialEvent) => new WinStreakEventInfo(socialEvent, true)
                },
                
                new ShowSocialEventStartScreenCommand<DegradingWinStreakEvent>()
                {
                    MenuCreator = (socialEvent) => new DegradingWinStreakEventMain(socialEvent)
                    {
                        InitScrollFromTopToBottom = true,
                    }
                },

                // Progress Event
                new ShowSocialEventStartScreenCommand<ProgressEvent>()
                {
                    MenuCreator = (socialEvent) => new ProgressEventScreen(socialEvent)
                },

                new ShowSocialEventStartScreenCommand<TriggerPowerUpLeaderboardEvent>(),
                new ShowSocialEventStartScreenCommand<CollectionSagaMapEvent>(),
                new ShowSocialEventStartScreenCommand<Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.TenLevelChallengeEvent>(),
                handleDeepLinkRedirectCommand,
                new ShowPostProgressNewLevelsCommand(),
                new ShowPostProgressCompletedCommand(),
                new EventMilestoneReachedCommand(),
                redirectToTenLevelChallengeEventMainCommand,
                new UpdateLevelNumberCommand(btnStart).AsMandatory(),
                triggerLaunchPointcutCommand,
                triggerMapPointcutCommand,
            }, this);
            
            // Participation is switched on as soon as a main menu is built. Nothing in this class
            // switches it back off.
            SEMComponent semComponent = Root.GetGlobalComponent<SEMComponent>();
            semComponent.CanParticipate = true;
        }
        
        /// <summary>
        /// Mirror of OnAddedToStage. Every handler added there must be removed here, or this menu
        /// stays referenced by the global components.
        /// </summary>
        protected override void OnRemovedFromStage(System.Object sender, System.EventArgs e)
        {
            // The base runs first, then this menu's own cleanup, the reverse of OnAddedToStage
            // where the base is not called before the layout work.
            base.OnRemovedFromStage(sender, e);

            // OnAddedToStage creates a new btnClose on every add, so each one is disposed here.
            btnClose.Dispose();

            // Unsubscribe from events.

            var iapManager = GameApplication.Instance.GetSystem<IAPManager>();

            // Both lookups are null-checked. In C#, removing a handler that was never attached has
            // no effect, so these removals are harmless when the add side skipped them.
            if (iapManager != null)
            {
                iapManager.OnAssetsDownloaded -= SendUpdateOffersVisibility;
            }

            var easyOnlineComponent = Root.GetGlobalComponent<EasyOnlineComponent>();
            if (easyOnlineComponent != null)
            {
                easyOnlineComponent.OnConnectionStatusChanged -= MainMenu_OnConnectionStatusChanged;
            }

            // Map handlers are removed from the Map global component. OnFocusIn attached them
            // through MainMenuLogic.Map, and FocusOutUnsubscription does not touch them.
            Map map = Root.GetGlobalComponent<Map>();
            if (map != null)
            {
                map.OnSwitchStarted -= OnSwitchStarted;
                map.OnSwitchEnded -= OnSwitchEnded;
            }

            btnAlbum.TouchTap -= AlbumButton_TouchTap;
            btnShop.TouchTap -= ShopButton_TouchTap;
            btnPhotoWall.TouchTap -= BtnPhotoWall_TouchTap;
            btnStart.TouchTap -= BtnStart_TouchTap;

            btnTaskList.TouchTap -= BtnTaskList_TouchTap;
            btnSettings.TouchTap -= BtnSettings_TouchTap;
            btnDLC.TouchTap -= BtnDLC_TouchTap;
            btnClose.TouchTap -= ShowExit;

            btnLottery.TouchTap -= BtnLottery_TouchTap;
            btnPiggyBank.TouchTap -= BtnPiggyBank_TouchTap;
            btnPiggyBank.ExpiredEvent -= UpdatePiggyBankVisibility;
            btnWinStreak.TouchTap -= BtnWinStreak_TouchTap;
            btnDegradingWinStreak.TouchTap -= BtnDegradingWinStreak_TouchTap;
            btnProgressEvent.TouchTap -= BtnProgressEvent_TouchTap;
            btnBattlePass.TouchTap -= BtnBattlePass_TouchTap;
            btnTenLevelChallengeEvent.TouchTap -= BtnTenLevelChallengeEvent_TouchTap;
            btnSagaMapMilestoneEvent.TouchTap -= BtnSagaMapMilestoneEvent_TouchTap;
            btnLeaderboard.TouchTap -= BtnLeaderboard_TouchTap;

            // Detaches the relayout handler from every social event button in the left column.
            TearDownSocialEventButtons();

            // The focus and tap handlers attached in OnAddedToStage are removed here, so a removed
            // menu no longer reacts to app focus.
            GameApplication.Instance.AppFocusGained -= AppFocusGained;
            characterUnlockProgress.TouchTap -= CharacterUnlockProgress_TouchTap;

            // Shared with OnFocusOut, so this cleanup also runs when the menu leaves the stage
            // without a focus out first. Repeating a removal is harmless.
            FocusOutUnsubscription();

            EventManager em = Root.GetGlobalComponent<EventManager>();
            em.OnNarrativeFinished -= OnNarrativeFinished;
            em.UI_HandleDeepLinkRedirect -= HandleDeepLinkRedirect;
        }

        /// <summary>
        /// Builds the layout and subscriptions for one stay on stage; OnRemovedFromStage undoes
        /// them. Order matters here: the settings button is anchored before SideButtonsTopY is
        /// read, and the social event buttons are registered before the first instant side layout.
        /// </summary>
        protected override void OnAddedToStage(System.Object sender, System.EventArgs e)
        {
            // Records the current total time as the last save time each time the menu is added to
            // the stage.
            var persistentDataComponent = Root.GetGlobalComponent<Game.Components.PlayerSaveStorage>();
            persistentDataComponent.LastSaveTime = Root.Instance.TotalTime;

            // Created on every add to stage and disposed in OnRemovedFromStage. It is never on
            // screen; it only serves as the back-key target that opens the quit popup.
            btnClose = new UIButton();

            btnAlbum.Anchor(VerticalAnchor.Bottom, 16f);
            btnShop.Anchor(VerticalAnchor.Bottom, 16f);
            btnPhotoWall.Anchor(VerticalAnchor.Bottom, 16f);
            btnTaskList.Anchor(VerticalAnchor.Bottom, 16f);
            btnStart.Anchor(VerticalAnchor.Bottom, 16f);
            // Centres the settings button vertically on the topbar life background, 32 below the
            // life counter's top. Example: life Y 20, background height 120 and button height 100
            // give 32 + 20 + 10 = 62.
            btnSettings.Anchor(VerticalAnchor.Top, 32f + Topbar.Instance.topbarLife.Y + (Topbar.Instance.topbarLife.bg.Height - btnSettings.Height) / 2f);
            // Must run after btnSettings is anchored. The side button stack starts 32 below the
            // settings button's bottom edge.
            SideButtonsTopY = btnSettings.GetBounds(this).Bottom + 32f;

            // The task list and start buttons sit 16 in from the screen edges. The shop is
            // centred, and the album and photo wall are then placed between them by hand.
            btnTaskList.Anchor(HorizontalAnchor.Left, 16f);
            btnStart.Anchor(HorizontalAnchor.Right, 16f);
            btnShop.Anchor(HorizontalAnchor.Center, 0f);

            // Half the viewport width, that is the horizontal screen centre. Both placements below
            // use it.
            float parentViewEnd = Root.Instance.LocalViewport.Width / 2f;
            float taskListRight = btnTaskList.GetBounds(this).Right;
            // Centres the album button between the task list's right edge and the shop button's
            // left edge. Example: width 1080 gives a centre of 540; shop width 200 and task list
            // right edge 216 give X = 216 + (540 - 100 - 216) / 2 = 328.
            btnAlbum.X = taskListRight + (parentViewEnd - btnShop.Width / 2f - taskListRight) / 2f;

            float btnStartBoundsLeft = btnStart.GetBounds(this).Left;
            // Mirror of the album placement on the start-button side. Example: centre 540, photo
            // wall width 200, start left edge 864 give X = 864 - (864 - 540 - 100) / 2 = 752.
            btnPhotoWall.X = btnStartBoundsLeft - (btnStartBoundsLeft - parentViewEnd - btnPhotoWall.Width / 2f) / 2;

            // Fetched once and used for the settings icon, the reconnect call and the status
            // subscription. Each use checks it for null.
            var online = Root.GetGlobalComponent<EasyOnlineComponent>();

            // These 16 offsets hold for btnSettings. The four calls to AlignButtonToSide below
            // replace them for the other right-column buttons.
            btnDLC.Anchor(HorizontalAnchor.Right, 16f);
            btnLottery.Anchor(HorizontalAnchor.Right, 16f);
            btnOffers.Anchor(HorizontalAnchor.Right, 16f);
            btnPiggyBank.Anchor(HorizontalAnchor.Right, 16f);
            btnSettings.Anchor(HorizontalAnchor.Right, 16f);

            // Re-anchors each right-column button 136 in from the edge, corrected by its own
            // bounds.
            AlignButtonToSide(btnDLC, HorizontalAnchor.Right);
            AlignButtonToSide(btnLottery, HorizontalAnchor.Right);
            AlignButtonToSide(btnOffers, HorizontalAnchor.Right);
            AlignButtonToSide(btnPiggyBank, HorizontalAnchor.Right);

            // Shows the online state at add time. MainMenu_OnConnectionStatusChanged keeps it
            // current afterwards.
            btnSettings.SetOnlineStatus(online != null && online.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE);

            // The DLC button starts visible only while a download runs. Piggy bank and offers
            // start hidden until ShowButtons refreshes them.
            btnDLC.Visible = DlcManager.Instance.IsDownloading;
            btnPiggyBank.Visible = false;
            btnOffers.Visible = false;
            questProgress.Visible = false;

            // Each tap handler attached here has a matching removal in OnRemovedFromStage.
            btnAlbum.TouchTap += AlbumButton_TouchTap;
            btnShop.TouchTap += ShopButton_TouchTap;
            btnPhotoWall.TouchTap += BtnPhotoWall_TouchTap;
            btnStart.TouchTap += BtnStart_TouchTap;
            btnTaskList.TouchTap += BtnTaskList_TouchTap;
            btnSettings.TouchTap += BtnSettings_TouchTap;
            btnDLC.TouchTap += BtnDLC_TouchTap;
            btnClose.TouchTap += ShowExit;

            btnLottery.TouchTap += BtnLottery_TouchTap;
            btnPiggyBank.TouchTap += BtnPiggyBank_TouchTap;
            btnPiggyBank.ExpiredEvent += UpdatePiggyBankVisibility;
            btnWinStreak.TouchTap += BtnWinStreak_TouchTap;
            btnDegradingWinStreak.TouchTap += BtnDegradingWinStreak_TouchTap;
            btnProgressEvent.TouchTap += BtnProgressEvent_TouchTap;
            btnBattlePass.TouchTap += BtnBattlePass_TouchTap;
            btnTenLevelChallengeEvent.TouchTap += BtnTenLevelChallengeEvent_TouchTap;
            btnSagaMapMilestoneEvent.TouchTap += BtnSagaMapMilestoneEvent_TouchTap;
            btnLeaderboard.TouchTap += BtnLeaderboard_TouchTap;

            // A fresh layer is created on every add to stage.
            CharacterButtonLayer = new Sprite
            {
                Name = "characterButtonLayer"
            };
            // Index 0 puts the layer behind every other child, so notification buttons and island
            // indicators draw under the HUD buttons.
            AddChildAt(CharacterButtonLayer, 0);

            // The deep-link handler is attached only when an EventManager exists.
            EventManager em = Root.GetGlobalComponent<EventManager>();
            if (em != null)
            {
                em.UI_HandleDeepLinkRedirect += HandleDeepLinkRedirect;
            }

            IAPManager iap = GameApplication.Instance.GetSystem<IAPManager>();
            // When already online at add time, the IAP manager gets the same reconnect call that
            // MainMenu_OnConnectionStatusChanged makes on a later switch to online.
            if (online != null)
            {
                online.OnConnectionStatusChanged += MainMenu_OnConnectionStatusChanged;
                if (online.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE)
                {
                    iap?.OnReconnect();
                }
            }

            GameApplication.Instance.AppFocusGained += AppFocusGained;
            characterUnlockProgress.TouchTap += CharacterUnlockProgress_TouchTap;

            // The unlock progress widget sits below the topbar and the screen notch, 136 in from
            // the left edge.
            AlignButtonToSide(characterUnlockProgress, HorizontalAnchor.Left);
            characterUnlockProgress.Anchor(VerticalAnchor.Top, Topbar.Instance.Height + 16f + Root.topNotchSize);

            // Sets the start button's label and state from the current completed-level count
            // before the first focus.
            OnLevelChanged(Root.GetGlobalComponent<LevelManager>().LevelsCompleted);

            // Must come before the instant side layout. It sets AllowVisible false on the social
            // event buttons, hides the degrading win streak button, and attaches the relayout
            // handler.
            SetupSocialEventButtons();

            if (iap != null)
            {
                iap.OnAssetsDownloaded += SendUpdateOffersVisibility;
            }

            // Adjust the buttons' positions.
            AdjustSideButtons(LeftButtonOrder, ref LeftButtonOrderToken, true);
            // Instant placement, so the buttons start in their stacked positions without sliding
            // there.
            AdjustSideButtons(RightButtonOrder, ref RightButtonOrderToken, true);

            // This second lookup is used without a null check, unlike the first.
            EventManager em2 = Root.GetGlobalComponent<EventManager>();
            em2.OnNarrativeFinished += OnNarrativeFinished;

            // Redirections are not handled by the base on focus. OnFocusInWithMap calls
            // HandleRedirections itself once the map exists.
            HandleRedirectionsOnFocusIn = false;
            // Registers the redirection handlers on every add to stage.
            SetRedirections();
        }

        /// <summary>
        /// Offsets a side button by 136 from the screen edge, corrected by its own bounds so the
        /// visible art, not the origin, lines up.
        /// </summary>
        void AlignButtonToSide(Control btn, HorizontalAnchor side)
        {
            // Example: a left-side button whose own bounds start at -20 gets an offset of 136 - 20
            // = 116. A right-side button whose bounds end at 30 gets 136 - 30 = 106.
            if (side == HorizontalAnchor.Left)
            {
                btn.Anchor(HorizontalAnchor.Left, 128f + 8f + btn.GetBounds(btn).Left);
            }
            else
            {
                btn.Anchor(HorizontalAnchor.Right, 128f + 8f - btn.GetBounds(btn).Right);
            }
        }

        /// <summary>
        /// Unlike the social event taps, this one does not disable input before the push.
        /// </summary>
        void BtnPiggyBank_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.PIGGY_BANK_BUTTON_TAPPED);
            FlashTools.PushScreenWithBlurAsync(new PiggyBank()).FireAndForgetTask();
        }

        /// <summary>
        /// The social event taps all disable input and then hand off to a screen or command. None
        /// of these handlers re-enables input itself.
        /// </summary>
        private void BtnBattlePass_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (ShowDLCPopupIfRequired(btnBattlePass.Event))
            {
                FlashTools.DisableUiInput(true);
                // Refreshes the connection status before the side progress screen opens.
                Root.GetGlobalComponent<EasyOnlineComponent>().ProvideOnlineConnectionStatus();
                showSideProgressEventMainCommand.Execute();
                TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.TAP_ON_SIDE_PROGRESS_EVENT_BUTTON);
            }
        }

        private void BtnWinStreak_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (ShowDLCPopupIfRequired(btnWinStreak.Event))
            {
                FlashTools.DisableUiInput(true);
                FlashTools.PushScreenWithBlurAsync(new WinStreakEventInfo(btnWinStreak.Event)).FireAndForgetTask();
            }
        }

        private void BtnDegradingWinStreak_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (ShowDLCPopupIfRequired(btnDegradingWinStreak.Event))
            {
                FlashTools.DisableUiInput(true);
                FlashTools.PushScreenWithBlurAsync(new DegradingWinStreakEventMain(btnDegradingWinStreak.Event)).FireAndForgetTask();
            }
        }

        private void BtnProgressEvent_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (ShowDLCPopupIfRequired(btnProgressEvent.Event))
            {
                FlashTools.DisableUiInput(true);
                FlashTools.PushScreenWithBlurAsync(new ProgressEventScreen(btnProgressEvent.Event)).FireAndForgetTask();
            }
        }
        /// <summary>
        /// The old score is read and cleared before the screen opens, so the score-change animation
        /// plays only once. An empty leaderboard opens the waiting screen instead.
        /// </summary>
        private async void BtnLeaderboard_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unlike the other event taps, input is not disabled here, and the leaderboard data is
            // fetched before anything is hidden. EnterScreenAsync then leaves input disabled for
            // the Leaderboard screen but re-enables it for the waiting screen.
            TriggerPowerUpLeaderboardEvent leaderboardEvent = btnLeaderboard.Event;
            if (ShowDLCPopupIfRequired(leaderboardEvent))
            {
                LeaderboardComponent leaderboard = Root.GetGlobalComponent<LeaderboardComponent>();
                LeaderboardData leaderboardData = await leaderboard.GetLeaderboardData(leaderboardEvent.Rewarding.LeaderboardName, leaderboardEvent.Rewarding.LeaderboardOrder, false);


                // The old score is read before clearing, so it still reaches the Leaderboard
                // screen as its starting value.
                int? oldScore = btnLeaderboard.OldScore;
                btnLeaderboard.ClearOldScore();

                if (leaderboardData.IsEmpty())
                {
                    await EnterScreenAsync(new LeaderboardDataWaiter(leaderboardEvent));
                }
                else
                {
                    await EnterScreenAsync(new Leaderboard(leaderboardData, leaderboardEvent, oldScore));
                }
            }
        }

        /// <summary>
        /// Unlike the other event buttons, nothing here checks DLC or disables input. The redirect
        /// command is run directly.
        /// </summary>
        private void BtnTenLevelChallengeEvent_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            redirectToTenLevelChallengeEventMainCommand.Execute();
        }

        private void BtnSagaMapMilestoneEvent_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (ShowDLCPopupIfRequired(btnSagaMapMilestoneEvent.Event))
            {
                FlashTools.DisableUiInput(true);
                FlashTools.PushScreenWithBlurAsync(new MilestoneEventMap(btnSagaMapMilestoneEvent.Event)).FireAndForgetTask();
            }
        }

        /// <summary>
        /// Checks whether all the dlc of an event have been downloaded and opens a DLC popup if necessary
        /// </summary>
        /// <param name="socialEvent">The event to check</param>
        /// <returns>True if the event can be shown, false if the DLC entry was shown</returns>
        private bool ShowDLCPopupIfRequired(SocialEvent socialEvent)
        {
            // A null event, or one that is not valid, returns false without any popup, so the tap
            // does nothing.
            if (socialEvent?.IsValid ?? false)
            {
                IDownloadableContent dlcContent = socialEvent as IDownloadableContent;
                // An event that does not implement IDownloadableContent needs no download and
                // counts as ready.
                bool ready = !(socialEvent is IDownloadableContent) || DownloadableContent.IsContentReady(dlcContent);
                if (ready)
                {
                    return true;
                }
                else
                {
                    // The popup lists all of the event's DLC names together with their missing
                    // dependencies.
                    IEnumerable<string> missingDlcNames = DlcManager.Instance.GetMissingDlcWithDependencies(DownloadableContent.AllDlcs(socialEvent as IDownloadableContent).ToArray());
                    DlcManager.Instance.ShowDLCPopup(missingDlcNames.ToArray());
                }
            }
            return false;
        }


        /// <summary>
        /// The transition cover's task is added to the switch's TasksToWait. OnSwitchEnded hides
        /// the cover again.
        /// </summary>
        void OnSwitchStarted(MapSwitchingEventArgs obj)
        {
            Task transitionCover = Root.Instance.ShowTransitionCover();
            obj.TasksToWait.Add(transitionCover);
        }

        /// <summary>
        /// Unlike OnFocusInWithMap, this calls TryMoveCameraToPOI without checking
        /// MoveCameraToNextPOI or the tutorial, so a switch to an island always tries the move.
        /// Notifications are then rebuilt for the new location.
        /// </summary>
        void OnSwitchEnded(MapSwitchingEventArgs obj)
        {
            map.UpdateMainCamera();
            TryMoveCameraToPOI();

            Root.Instance.HideTransitionCover();

            RefreshNotifications();
        }

        /// <summary>
        /// Attached while the menu is on stage. It runs on every app focus regain, whether or not
        /// this menu is on top.
        /// </summary>
        void AppFocusGained()
        {
            // Check the Internet connection when the application regains focus.
            Root.GetGlobalComponent<EasyOnlineComponent>().ProvideOnlineConnectionStatus();

            // Send a pointcut
            Ixtarex.CaptainPlanet.Pointcut.Launch(false);
        }

        /// <summary>
        /// The download callback may arrive off the UI context. Send runs the visibility update and
        /// relayout on the world context.
        /// </summary>
        void SendUpdateOffersVisibility()
        {
            // Needed because of IrisAssets
            GameApplication.Instance.World.Context.Send((object _) => { UpdateOffersVisibility(); AdjustSideButtons(RightButtonOrder, ref RightButtonOrderToken); }, null);
        }

        /// <summary>
        /// Also runs on btnPiggyBank.ExpiredEvent. The full marker is hidden first and shown again
        /// through ShowFull only when the bank is full, so it never carries over from an earlier
        /// state.
        /// </summary>
        void UpdatePiggyBankVisibility()
        {
            Game.Components.PiggyBank.PiggyBankManager pigManager = Root.GetGlobalComponent<Game.Components.PiggyBank.PiggyBankManager>();
            btnPiggyBank.Visible = pigManager.IsEventEnabled;
            if (btnPiggyBank.Visible)
            {
                btnPiggyBank.UpdateRender();
                btnPiggyBank.full.Visible = false;

                // The earn animation plays once; resetting LastEarnedReward keeps it from
                // replaying on the next focus.
                if (pigManager.LastEarnedReward > 0)
                {
                    btnPiggyBank.PlayEarnAnimation();
                    pigManager.LastEarnedReward = 0;
                }

                if (pigManager.IsPiggyBankFull)
                {
                    btnPiggyBank.ShowFull();
                }
            }
        }

        void UpdateOffersVisibility()
        {
            // Icons are set only when the command can execute, so a hidden button keeps its old
            // icons. Callers rerun the right-column layout themselves where needed.
            bool visible = showOffersCommand.CanExecute(null);
            if (visible)
            {
                btnOffers.SetIcons(showOffersCommand.GetOfferItems());
            }

            btnOffers.Visible = visible;
        }

        void UpdateCharacterUnlockProgress()
        {
            Features features = Root.GetGlobalComponent<Features>();

            // Hidden when the feature is off or the player already has every character.
            characterUnlockProgress.Visible = features.IsCharacterProgressEnabled && !ContentEnd.HasAllCharacters();

            if (characterUnlockProgress.Visible)
            {
                // With no completed levels recorded, 0 is used instead of the PlayerSave count.
                int levelsCompleted = Root.GetGlobalComponent<PlayerSave>().SaveData.LevelsCompleted.Count < 1 ? 0 : Root.GetGlobalComponent<PlayerSave>().LevelsCompleted;
                // Example: with 14 levels completed and last and next unlock levels of 10 and 20,
                // the widget gets Init(next, 10, 20, 14).
                CharacterData nextCharacter = HandleNewCharacters.GetNextLockedCharacter(levelsCompleted);
                if (nextCharacter != null)
                {
                    Game.Components.Progression progression = Root.GetGlobalComponent<Game.Components.Progression>();
                    CharacterData lastUnlockedCharacter = progression.GetLastUnlockedCharacter();
                    // With no character unlocked yet, the bar's start level counts as 0.
                    int lastUnlockedLevel = lastUnlockedCharacter?.UnlockLevel ?? 0;
                    int nextCharacterLevel = nextCharacter?.UnlockLevel ?? 0;

                    // A null next character means every character is unlocked in data, so the
                    // widget shows the coming-soon state.
                    characterUnlockProgress.Init(nextCharacter, lastUnlockedLevel, nextCharacterLevel, levelsCompleted);
                }
                else
                {
                    characterUnlockProgress.InitComingSoon();
                }
            }
        }

        void UpdateWinStreakButton()
        {
            btnWinStreak.icon.UpdateStatus();
        }

        void MainMenu_OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus status)
        {
            // Any status other than online only updates the settings icon.
            btnSettings.SetOnlineStatus(status == EasyOnlineComponent.EConnectionStatus.ONLINE);

            if (status == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                var iapManager = GameApplication.Instance.GetSystem<IAPManager>();
                if (iapManager != null)
                {
                    // On reconnect the IAP assets are downloaded without awaiting. The IAP manager
                    // also gets its reconnect call.
                    iapManager.DownloadIrisAssets().FireAndForgetTask();
                    iapManager.OnReconnect();
                }

                // Offers can only appear, not disappear, on reconnect. A visible button is left as
                // it is.
                if (!btnOffers.Visible)
                {
                    UpdateOffersVisibility();
                    AdjustSideButtons(RightButtonOrder, ref RightButtonOrderToken);
                }
            }
        }

        private void BtnLottery_TouchTap(object sender, TouchEventArgs touchEvent) => showLotteryScreenCommand.Execute();

        public async void ShopButton_TouchTap(System.Object sender, TouchEventArgs touchEvent)
        {
            // The tap is tracked even when the shop cannot be entered. In that case nothing else
            // happens and input is left as it was.
            TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.SHOP_BUTTON_TAPPED);

            if (IAPEntrance.CanEnterFromShopButton())
            {
                // Passing false keeps the topbar visible over the shop.
                await EnterScreenAsync(new IAP(), false);
            }
        }

        /// <summary>
        /// Hides the buttons before pushing, so the transition starts from a clean menu.
        /// Leaderboard screens keep input disabled after the push; every other screen gets input
        /// back here.
        /// </summary>
        private async Task EnterScreenAsync(UIMenu uiMenu, bool hideTopbar = true)
        {
            // HideButtons disables input as its first step, so every screen pushed through here
            // starts with input off.
            await HideUIElements(hideTopbar);
            await FlashTools.PushScreenWithBlurAsync(uiMenu);

            //Wait till MainMenu gets OnRemoved to remove Map. Otherwise the character is switched to do idle pose
            await Task.Yield();
            // Hides the map only when MainMenuLogic still has one.
            Root.GetGlobalComponent<MainMenuLogic>().Map?.Hide();

            if (!(uiMenu is Leaderboard))
            {
                FlashTools.DisableUiInput(false);
            }
        }

        internal void BtnPhotoWall_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.PHOTO_WALL_BUTTON_TAPPED);

            // The same three conditions desaturate the button in OnFocusIn. A tap on a desaturated
            // button does nothing.
            Features features = Root.GetGlobalComponent<Features>();
            Game.Narrative.NarrativeMode narrativeMode = Root.GetGlobalComponent<Game.Narrative.NarrativeMode>();
            if (features.IsPhotoWallEnabled(narrativeMode) && narrativeMode.MainPhotoExists() && showPhotoWall.CanExecute(null))
            {
                // OpenedFromEventMenu is set when the menu stack yields an EventMain.
                bool openedFromEvent = Root.Instance.MenuStack.GetMenuByType<EventMain>() != null;
                showPhotoWall.Execute(new PhotoWall.Parameters()
                {
                    OpenedFromEventMenu = openedFromEvent
                });
            }
        }

        void OnDownloadingStateChanged()
        {
            // When the download is not running, the button is just hidden and the right column
            // relaid out. The ribbon and isDownloadingShown change only while downloading.
            SetDLCVisible(DlcManager.Instance.IsDownloading);

            if (DlcManager.Instance.IsDownloading)
            {
                btnDLC.ShowRibbon();
                isDownloadingShown = true;
            }
        }

        public void SetDLCVisible(bool isDownloading)
        {
            btnDLC.Visible = isDownloading;
            // Every visibility change here reruns the right-column layout with animation.
            AdjustSideButtons(RightButtonOrder, ref RightButtonOrderToken);
        }

        public void UpdateLotteryVisibility()
        {
            btnLottery.Visible = showLotteryScreenCommand.CanExecute();
            // The notification dot shows only on a visible button whose command allows it.
            btnLottery.iconNotification.Visible = btnLottery.Visible && showLotteryScreenCommand.CanShowIconNotification();
            AdjustSideButtons(RightButtonOrder, ref RightButtonOrderToken);
        }

        private void SetupSocialEventButtons()
        {
            // Only left-column controls that are SocialEventButtonBase are touched. They stay held
            // back until AllowSocialEventButtons runs in ShowButtons, and any change in their
            // visibility relays out the left column.
            foreach (Control control in LeftButtonOrder)
            {
                if (control is SocialEventButtonBase socialEventButtonBase)
                {
                    socialEventButtonBase.AllowVisible = false;
                    AlignButtonToSide(socialEventButtonBase, HorizontalAnchor.Left);
                    socialEventButtonBase.VisibilityChanged += AdjustSideButtonss;
                }
            }

            // The degrading win streak button starts hidden; later visibility changes relayout the
            // left column through AdjustSideButtonss.
            btnDegradingWinStreak.Visible = false;
        }

        private void TearDownSocialEventButtons()
        {
            // Mirrors SetupSocialEventButtons, so the left-column buttons no longer call back into
            // this menu.
            foreach (Control control in LeftButtonOrder)
            {
                if (control is SocialEventButtonBase socialEventButtonBase)
                {
                    socialEventButtonBase.VisibilityChanged -= AdjustSideButtonss;
                }
            }
        }

        private void AllowSocialEventButtons()
        {
            btnWinStreak.AllowVisible = true;
            btnDegradingWinStreak.AllowVisible = true;
            // The progress event button is hidden once all milestones are claimed. It is allowed
            // when no event is set.
            btnProgressEvent.AllowVisible = btnProgressEvent.Event == null || btnProgressEvent.Event.Rewarding.ClaimsCount != btnProgressEvent.Event.Rewarding.Milestone.Count;
            btnBattlePass.AllowVisible = true;
            btnTenLevelChallengeEvent.AllowVisible = true;
            btnSagaMapMilestoneEvent.AllowVisible = true;
            btnLeaderboard.AllowVisible = true;
        }

        /// <summary>
        /// Adapts the visibility event to AdjustSideButtons. The move is animated, not instant.
        /// </summary>
        private void AdjustSideButtonss(System.Object sender, System.EventArgs e)
        {
            AdjustSideButtons(LeftButtonOrder, ref LeftButtonOrderToken); // Adjust the buttons on the left when they get visibility changes.
        }

        /// <summary>
        /// Cancels any running slide on this side, then stacks the visible controls downward from
        /// SideButtonsTopY. Each control moves so that its bottom (or its "timer" child's bottom)
        /// lands on the running y. Example: top 300, first visible button has no hitzone (+240),
        /// bounds bottom 200, so Y = 300 + 240 - 200 = 340. Hidden controls take no space.
        /// </summary>
        private void AdjustSideButtons(Control[] controls, ref TweenCancellationToken cancellationToken, bool instant = false)
        {
            if (controls != null)
            {
                // Invoking stops the previous layout's tweens where they are, so the new targets
                // are tweened from the current positions.
                cancellationToken.Invoke();
            }

            // A fresh token per call, so cancelling this layout never cancels the next one.
            cancellationToken = new TweenCancellationToken();

            float y = SideButtonsTopY;
            foreach (Control control in controls)
            {
                if (control.Visible)
                {
                    DisplayObject hitzone = control.GetChildByName("hitzone");
                    // y grows before the control is placed, so the running y marks each control's
                    // bottom. A hitzone child sets the step height when present.
                    y += hitzone == null ? buttonHeight : hitzone.Height;

                    DisplayObject timer = control.GetChildByName("timer");
                    // Example: running y 540 with a timer child whose bottom is at 180 in the
                    // control's space places the control at Y 360.
                    float childOffset = timer == null ? control.GetBounds(control).Bottom : timer.GetBounds(control).Bottom;

                    if (instant)
                    {
                        control.Y = y - childOffset;
                    }
                    else
                    {
                        // Animated moves share the token, so a later call stops these halfway and
                        // restarts from the current position.
                        Tween.To(control, buttonAnimationTime, new { Y = y - childOffset }, cancellationToken);
                    }
                }
            }
        }

        void BtnDLC_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Does nothing when no installation is active, even while the button is visible.
            if (DlcManager.Instance.ActiveInstallations.Any())
            {
                Root.GetGlobalComponent<EventManager>().UI_ShowDLCPopup?.Invoke(DlcManager.Instance.ActiveInstallations);
            }
        }
        async void CharacterUnlockProgress_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.CHARACTER_UNLOCK_PROGRESS_TAPPED);
            // Clearing the flag before EnterScreenAsync makes HideButtons leave the widget in
            // place and the next ShowButtons skip its slide-in.
            ShouldAnimatecharacterUnlockProgressOnFocus = false;
            await EnterScreenAsync(new CharacterDetails(characterUnlockProgress.GetCharacterId(), true));
        }

        async void BtnSettings_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.OPTIONS_MENU_TAPPED);
            await EnterScreenAsync(new Options());
        }

        internal async void AlbumButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.CHARACTER_ALBUM_TAPPED);

            if (Root.GetGlobalComponent<Features>().IsAlbumEnabled && showAlbumScreen.CanExecute())
            {
                await HideUIElements(true);
                showAlbumScreen.Execute();
            }
        }

        /// <summary>
        /// The back key goes to the never-shown btnClose. Its tap handler ShowExit raises the quit
        /// popup.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;

        void ShowExit(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<EventManager>().UI_ShowQuitGamePopup?.Invoke();
        }

        #region System events

        /// <summary>
        /// Input stays disabled from here until SuccessfulOnFocusIn finishes with no command taking
        /// over, or a redirection or screen push re-enables it.
        /// </summary>
        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);

            // Without MainMenuLogic, focus in stops after the base call. Input is not disabled and
            // no handlers are attached.
            if (Root.GetGlobalComponent<MainMenuLogic>() == null)
            {
                return;
            }

            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            EasyOnlineComponent online = Root.GetGlobalComponent<EasyOnlineComponent>();
            FlashTools.DisableUiInput(true);

            // The widget and win streak icon are refreshed before the enter event, so listeners
            // see current state.
            UpdateCharacterUnlockProgress();
            UpdateWinStreakButton();
            eventManager.OnEnterMainMenu?.Invoke(new EnterMainMenuEventArgs(sceneChanged));
            // Only the first focus after Enter reports a scene change. Later focus returns report
            // false.
            sceneChanged = false;

            // Resets the topbar to the life currency and syncs the three counters to their real
            // values.
            Topbar.Instance.topbarLife.Init(CurrencyType.Life);
            Topbar.Instance.Show();
            Topbar.Instance.topbarLife.UpdateToRealValue();
            Topbar.Instance.topbarSC.UpdateToRealValue();
            Topbar.Instance.topbarStar.UpdateToRealValue();

            // Both are attached on each focus in and removed by FocusOutUnsubscription.
            // MainMenuMapCreated is what later calls OnFocusInWithMap.
            eventManager.OnLevelChanged += OnLevelChanged;
            eventManager.MainMenuMapCreated += OnFocusInWithMap;

            Features features = Root.GetGlobalComponent<Features>();
            Game.Narrative.NarrativeMode narrativeMode = Root.GetGlobalComponent<Game.Narrative.NarrativeMode>();
            // These buttons are only desaturated, not made untouchable. Each tap handler checks
            // the same condition again.
            SetMainMenuButtonEnabled(btnTaskList, features.IsTaskListEnabled);
            SetMainMenuButtonEnabled(btnPhotoWall, features.IsPhotoWallEnabled(narrativeMode) && narrativeMode.MainPhotoExists());
            SetMainMenuButtonEnabled(btnAlbum, features.IsAlbumEnabled);
            SetMainMenuButtonEnabled(btnShop, IAPEntrance.CanEnterFromShopButton());

            // FocusOutUnsubscription removes this handler, so subscribing on every focus in leaves
            // exactly one.
            DlcManager.Instance.OnDownloadStateChanged += OnDownloadingStateChanged;
            SetDLCVisible(DlcManager.Instance.IsDownloading);
            // isDownloadingShown is static, so the DLC ribbon is shown at most once per process,
            // not once per menu instance.
            if (!isDownloadingShown)
            {
                OnDownloadingStateChanged();
            }

            // Show notifications, if any
            bool hasNoAvailableTutorials = Root.Instance.TutorialManager.CurrentTutorial == null;
            // The task list dot shows only when no tutorial is running and HasNewStory finds
            // something to do.
            btnTaskList.iconNotification.Visible = hasNoAvailableTutorials && HasNewStory();

            MainMenuLogic mainMenuLogic = Root.GetGlobalComponent<MainMenuLogic>();
            if (mainMenuLogic == null)
            {
                return;
            }
            // OnRemovedFromStage removes these map handlers, alongside the removal before each add
            // here.
            Map map = mainMenuLogic.Map;
            // Removing before adding keeps one handler per event even after repeated focus in on
            // the same map.
            map.OnSwitchStarted -= OnSwitchStarted;
            map.OnSwitchEnded -= OnSwitchEnded;
            map.OnSwitchStarted += OnSwitchStarted;
            map.OnSwitchEnded += OnSwitchEnded;
        }

        void SetMainMenuButtonEnabled(UIButton btn, bool enabled)
        {
            if (enabled)
            {
                Colorize.SetSaturation(btn, 1f);
            }
            else
            {
                Colorize.Desaturate(btn);
            }
        }

        /// <summary>
        /// Runs when the map is ready. Start is blocked until SuccessfulOnFocusIn re-enables it, so
        /// a tap cannot load a level during the intro.
        /// </summary>
        void OnFocusInWithMap(Map map)
        {
            // Start stays untouchable until SuccessfulOnFocusIn finishes. If that method returns
            // early, start stays blocked.
            btnStart.MouseEnabled = false;

            Root.Instance.AudioGlobalActor?.StartAction("m_menu");

            // Attaches camera and map handlers before the camera move, so the move's camera events
            // already reposition notifications.
            OnMapCreated(map);

            if(map!=null && !map.Destroyed)
            {
                map.Show();
            }

            // During a tutorial the camera is not moved and MoveCameraToNextPOI stays set for a
            // later focus.
            if (MoveCameraToNextPOI && Root.Instance.TutorialManager.CurrentTutorial == null)
            {
                TryMoveCameraToPOI();
            }

            // Notifications are rebuilt before redirections run, so a redirection opening a POI
            // finds the current buttons.
            RefreshNotifications();

            // A handled redirection takes over the flow. The buttons and start-up popups are then
            // skipped for this focus.
            bool handled = HandleRedirections();
            if (!handled)
            {
                SuccessfulOnFocusIn();
            }
        }

        // Show the buttons after the Menu is focused successfully (no pending redirections)
        async void SuccessfulOnFocusIn()
        {
            // Stops when the map is gone or during a walkthrough. Buttons stay hidden and input
            // stays disabled in that case.
            if(map.Destroyed || Stage.World.PlayMode == Ixtarex.Engine.PlayMode.WalkThrough) return;    // screen redirection can be after this check

            // Also called directly from HandleNarrativeRedirection, so the buttons can slide in
            // while the camera moves to a POI.
            await ShowButtons();

            // Raised only after the slide-in has finished and before the command popups run.
            Root.GetGlobalComponent<EventManager>().OnMainMenuButtonsShown?.Invoke();
            
            // The command popups run only after the buttons have finished sliding in. When one of
            // them runs, it owns re-enabling input.
            bool handled = HandleCommands();

            if (!handled)
            {
                FlashTools.DisableUiInput(false);
            }

            // Hides the transition cover only on this successful path.
            Root.Instance.HideTransitionCover();

            btnStart.MouseEnabled = true;
        }

        /// <summary>
        /// Main levels show the next level number. When main is finished, saga shows "next/total"
        /// in blue, for example "3/10" with NextLevelIndex 2 and 10 levels. Otherwise the button
        /// turns grey and keeps its last label.
        /// </summary>
        void OnLevelChanged(int levelsCompleted)
        {
            LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
            if (levelManager.HasNextLevel(LevelType.Main))
            {
                // Example: 41 completed main levels give the label 42.
                btnStart.Label = (levelsCompleted + 1).ToString();
                btnStart.SetButtonState(ButtonStart.States.Normal);
            }
            else if (levelManager.LevelLines.ContainsKey(LevelType.PostProgress) && levelManager.HasNextLevel(LevelType.PostProgress))
            {
                // Looked up only after ContainsKey confirms the saga line exists.
                LevelLine sagaLine = levelManager.LevelLines[LevelType.PostProgress];

                btnStart.Label = $"{sagaLine.NextLevelIndex + 1}/{sagaLine.Levels.Count}";
                btnStart.SetButtonState(ButtonStart.States.Blue);
            }
            else
            {
                // All the levels are finished; and the sagas are all finished or they're not available.
                btnStart.SetButtonState(ButtonStart.States.Grey);
            }
        }

        /// <summary>
        /// Sets sceneChanged so the next OnFocusIn reports a scene change.
        /// </summary>
        public void Enter()
        {
            sceneChanged = true;
        }

        void SetRedirections()
        {
            // SetComplete and SetForward register handlers per redirection type in two groups.
            // SetUnhandled sets what happens to any other type.
            RedirectionHandler.SetComplete<NarrativeRedirection>(HandleNarrativeRedirection);
            RedirectionHandler.SetComplete<LevelIntro.Redirection>(HandleLevelIntroRedirection);
            RedirectionHandler.SetComplete<POICustomization.POIRedirection>(HandleCustomizationRedirection);
            RedirectionHandler.SetComplete<PhotoWall.PhotoWallRedirection>(HandlePhotoWallRedirection);
            RedirectionHandler.SetComplete<IAP.Redirection>(HandleIAPRedirection);
            RedirectionHandler.SetComplete<OutOfLives.Redirection>(HandleOutOfLivesRedirection);
            RedirectionHandler.SetComplete<OutOfActionPoints.Redirection>(HandleOutOfActionPointsRedirection);
            RedirectionHandler.SetComplete<AvailableActionPointReached.Redirection>(HandleAvailableActionPointReachedRedirection);
            RedirectionHandler.SetComplete<AvailableActionPointReachedDynamic.Redirection>(HandleAvailableActionPointReachedDynamicRedirection);

            RedirectionHandler.SetForward<AlbumScreen.AlbumRedirection>(HandleAlbumRedirection);
            RedirectionHandler.SetForward<EventMain.TLERedirection>(HandleTLERedirection);
            RedirectionHandler.SetForward<BattlePass.Redirection>(HandleBattlePassRedirection);
            RedirectionHandler.SetForward<TenLevelChallengeEventMain.Redirection>(HandleTenLevelChallengeMainRedirection);
            RedirectionHandler.SetForward<Offers.Redirection>(HandleOffersRedirection);

            RedirectionHandler.SetUnhandled(UnhandledRedirection.Blocking);
        }

        private async void HandleDeepLinkRedirect()
        {
            // Ignored while no MainMenuLogic exists. The command's CanExecute decides whether it
            // runs.
            if (mainMenuLogic != null)
            {
                if (handleDeepLinkRedirectCommand?.CanExecute() ?? false)
                {
                    await handleDeepLinkRedirectCommand.ExecuteAsync();
                }
            }
        }

        private void HandleTLERedirection(EventMain.TLERedirection obj)
        {
            // ToActiveEvent goes through the side progress command. Otherwise a TLE location picks
            // EventMain with the standard type, and no location picks BattlePass.
            if (obj.ToActiveEvent)
            {
                HandleTLERedirection();
            }
            else
            {
                if (obj.TLELocation != null)
                {
                    Root.Instance.MenuStack.Push(new EventMain(Game.SideProgress.BattlePass.BattlePassType.Standard));
                }
                else
                {
                    Root.Instance.MenuStack.Push(new BattlePass());
                }

                // For a photo purchase redirection the camera brain's base camera is cleared after
                // the push.
                if (obj.IsPhotoPurchaseRedirection())
                {
                    mainMenuLogic.CameraBrain.SetBaseCamera(null);
                }
            }
        }

        private void HandleBattlePassRedirection(BattlePass.Redirection obj)
        {
            // Can only ever happen on first launch. Valid case of handling it as an obsolete redirection
            HandleTLERedirection();
        }

        async void HandleNarrativeRedirection(NarrativeRedirection redirection)
        {
            // Two paths. A narrative already in progress, or a forced one, starts directly once
            // every step mesh is installed. Otherwise the buttons are shown, the map switches to
            // the POI's location, and the camera is animated there.
            Campaign campaign = Root.GetGlobalComponent<Campaign>();

            //- if narrative progress > 0
            if(campaign.IsNarrativeInProgress(redirection.POIAndCustomization.NarrativeID) || redirection.Force)
            {
                // The DLC check covers every step's mesh, not only the first.
                NarrativeTable narrativeTable = Root.GetGlobalComponent<NarrativeDataTable>().GetNarrativeTable(redirection.POIAndCustomization.POI.Narrative);
                IEnumerable<string> missingDLCs = DlcManager.Instance.GetMissingDlcForTemplate(narrativeTable.Steps.Select(step => step.Mesh).ToArray());
                if (missingDLCs.Any())
                {
                    DlcManager.Instance.ShowDLCPopup(missingDLCs.ToArray());
                }
                else
                {
                    //- we're done with this POI; enter the Campaign
                    StartNarrativeOnPOI(redirection.POIAndCustomization);
                }
            }
            else
            {
                //- else
                //- check POI's active mesh
                string template = campaign.GetActiveMeshOnPoi(redirection.POIAndCustomization.POI);
                //- if installed then_
                if (DlcManager.Instance.IsTemplateInstalled(template, out string dlcName))
                {
                    //--- set redirect to next step in the Main Menu
                    SuccessfulOnFocusIn();
                    // The camera is animated only after the location switch has finished.
                    await map.TrySwitchLocationWithClouds(redirection.POIAndCustomization.POI);
                    //- locate the camera to the POI (animated)
                    Root.GetGlobalComponent<MainMenuLogic>().AnimateCameraTo(redirection.POIAndCustomization.NarrativeID);
                    // Everything below is handled when the tween is done
                }
                //- else (if not installed)
                else
                {
                    //--- redirect to DLC Details (ask to download the asset if not installed)
                    DlcManager.Instance.ShowDLCPopup(new string[] { dlcName });
                }
            }
        }

        void HandleLevelIntroRedirection(LevelIntro.Redirection redirection)
        {
            // Replays a start tap with a null touch event. BtnStart_TouchTap then uses the
            // button's own position for its floating text.
            BtnStart_TouchTap(this, null);
        }

        void HandleCustomizationRedirection(POICustomization.POIRedirection redirection)
        {
            // Not a tap, so EnterPOI skips its top-of-stack and loading checks and the select
            // sound.
            EnterPOI(redirection.poiData, redirection.narrativeID);
        }

        void HandleAlbumRedirection(AlbumScreen.AlbumRedirection redirection)
        {
            // Unlike AlbumButton_TouchTap, the album opens without the feature check and without
            // hiding the UI first.
            showAlbumScreen.Execute();
        }

        void HandleTLERedirection()
        {
            if (showSideProgressEventMainCommand.CanExecute())
            {
                showSideProgressEventMainCommand.Execute();
            }
        }
        
        void HandleTenLevelChallengeMainRedirection(TenLevelChallengeEventMain.Redirection redirection)
        {
            // When the command cannot execute, the redirection is dropped with no popup. The DLC
            // check runs only after CanExecute passes.
            bool executable = showTenLevelChallengeEventMainCommand.CanExecute();
            string error = "Tried to redirect to ten level challenge main but could not execute command!";
            if (executable)
            {
                bool downloadables = this.ShowDLCPopupIfRequired(btnTenLevelChallengeEvent.Event);
                if (downloadables)
                {
                    showTenLevelChallengeEventMainCommand.Execute();
                }
            }
        }

        /// <summary>
        /// Opens the photo wall with the redirection's own parameters, without the feature checks
        /// of BtnPhotoWall_TouchTap.
        /// </summary>
        public void HandlePhotoWallRedirection(PhotoWall.PhotoWallRedirection redirection)
        {
            showPhotoWall.Execute(redirection.Parameters);
        }

        /// <summary>
        /// These redirections all pass false, so the topbar stays visible over the pushed screen.
        /// </summary>
        async void HandleIAPRedirection(IAP.Redirection redirection)
        {
            await EnterScreenAsync(new IAP(), false);
        }

        async void HandleOutOfLivesRedirection(OutOfLives.Redirection redirection)
        {
            await EnterScreenAsync(new OutOfLives(OutOfLives.OpenLocation.MainMenu, redirection.LifeType), false);
        }

        async void HandleOutOfActionPointsRedirection(OutOfActionPoints.Redirection redirection)
        {
            await EnterScreenAsync(new OutOfActionPoints(false), false);
        }

        async void HandleAvailableActionPointReachedRedirection(AvailableActionPointReached.Redirection redirection)
        {
            await EnterScreenAsync(new AvailableActionPointReached(redirection.ShowPlayButton), false);
        }

        async void HandleAvailableActionPointReachedDynamicRedirection(AvailableActionPointReachedDynamic.Redirection redirection)
        {
            await EnterScreenAsync(new AvailableActionPointReachedDynamic(), false);
        }

        /// <summary>
        /// Executes with the redirection's parameters and does not check CanExecute first.
        /// </summary>
        void HandleOffersRedirection(Offers.Redirection redirection)
        {
            showOffersCommand.Execute(redirection.Parameters);
        }

        #endregion System events

        #region Camera methods

        /// <summary>
        /// Camera auto-move only happens on island locations. MoveCameraToNextPOI is cleared so it
        /// is not repeated until a narrative finishes.
        /// </summary>
        private void TryMoveCameraToPOI()
        {
            // Off an island, MoveCameraToNextPOI is left set.
            if (!map.IsCurrentLocationIsland)
            {
                return;
            }

            // if current location is island, move camera to next POI if needed
            map.TryMoveCameraToPOI(null);
            MoveCameraToNextPOI = false;
        }

        #endregion

        bool HandleCommands()
        {
            // When the executor cannot execute, false is returned without running anything.
            // Otherwise its result is passed through.
            if (commandExecutor.CanExecute())
            {
                return commandExecutor.Execute();
            }

            return false;
        }

        #region Notifications

        void OnMapCreated(Map map)
        {
            // Runs on every MainMenuMapCreated, so on each focus in that reaches the map. The
            // stored references let FocusOutUnsubscription detach exactly these handlers.
            campaignCameraRef = mainMenuLogic.CampaignCamera;
            if (campaignCameraRef != null)
            {
                campaignCameraRef.OnCameraMoved += OnCameraMoved;
                campaignCameraRef.OnTap += OnCameraTap;
                // IsMainMenu is set true here and false again in FocusOutUnsubscription.
                campaignCameraRef.IsMainMenu = true;
            }

            CameraBrain brain = mainMenuLogic.CameraBrain;
            if (brain != null)
            {
                mainMenuLogic.CameraBrain.Possess(campaignCameraRef);
            }

            // The map is shown and its change event attached only when a map is given.
            mapRef = map;
            if (mapRef != null)
            {
                mapRef.Show();
                mapRef.OnMapChanged += Map_OnMapChanged;
            }

            if (greetThePlayer)
            {
                greetThePlayer = false;
            }

            // Assigned last. Tap needs it for both ray casts.
            rayCastHandler = Root.GetGlobalComponent<RayCastHandler>();
        }


        void OnCameraTap(TouchPadEvent touchPadEvent)
        {
            // Ignored when the menu is off stage, this menu's input is disabled, or a level is
            // loading.
            if (Stage != null && MouseEnabled && !MainMenuLogic.IsLoading)
            {
                Vector2 stagePos = new Vector2((float)touchPadEvent.pointX, (float)touchPadEvent.pointY);
                var cameraComponent = mainMenuLogic.CampaignCamera.GetComponent<CameraComponent>();
                // The tap's stage point becomes a world-space ray from the campaign camera.
                Line3 touchRay = GameMathExtension.ScreenToWorld(cameraComponent, stagePos);
                Tap(touchRay);
            }
        }

        private async void Tap(Line3 touchRay)
        {
            // The POI is tested first. Interactibles only get the ray when no unlocked POI was
            // hit.
            var tappedPOI = await rayCastHandler.RayCastPOIs(touchRay);
            if (tappedPOI != null && Root.GetGlobalComponent<Campaign>().IsPoiNarrativeUnlocked(tappedPOI.POIData.Narrative))
            {
                // Entering is posted back to the application context, since this runs after an
                // await.
                GameApplication.Instance.Context.Post(o =>
                EnterTappedPOI(tappedPOI), this);
            }
            else
            {
                await rayCastHandler.RayCastInteractibles(touchRay);
            }
        }

        void EnterTappedPOI(Game.Components.CampaignMap.Locations.Poi tappedPOI)
        {
            // A POI with a notification uses that button's state: locked shows the unlock popup.
            // Other regular POIs enter without a narrative id, and neutral POIs without a
            // notification do nothing.
            if (Notifications.Find(p => p.PoiData.POI == tappedPOI.POIData.POI) is HomePanel_CharacterButton button)
            {
                if (button.Type == HomePanel_CharacterButton.NotificationType.poi_lock)
                {
                    Root.Instance.MenuStack.Push(new POIUnlockInfoPopup(button.PoiData.MainCharacter));
                }
                else
                {
                    EnterPOI(button.PoiData, button.CurrentNarrativeId, true);
                }
            }
            else if (tappedPOI.POIData.Type == CampaignDataTable.PoiType.Regular)
            {
                EnterPOI(tappedPOI.POIData, null, true);
            }
        }

        /// <summary>
        /// Buttons are reused by index and re-initialised for each displayed POI. Leftover buttons
        /// past the displayed count are removed and disposed.
        /// </summary>
        private void DisplayQuestIndicators()
        {
            // i carries over into the removal loop below and marks the first slot with no POI.
            int i = 0;
            for (; i < displayedNotificationPois.Count; ++i)
            {
                Game.Components.CampaignMap.Locations.Poi displayedNotificationPoi = displayedNotificationPois[i];

                HomePanel_CharacterButton notificationIcon;

                if (Notifications.Count > i)
                {
                    notificationIcon = Notifications[i];
                }
                else
                {
                    // A new button is made only when every existing one is already in use. Its tap
                    // goes to OnCharacterButtonTapped.
                    notificationIcon = new HomePanel_CharacterButton();
                    notificationIcon.TouchEndAudio = string.Empty;
                    notificationIcon.TouchTap += OnCharacterButtonTapped;
                    Notifications.Add(notificationIcon);
                }

                // Re-initialised for its POI on every refresh, even when the button is reused.
                notificationIcon.Init(Root.GetGlobalComponent<Campaign>(), displayedNotificationPoi.POIData);

                Vector2 position = GetNotificationPosition(notificationIcon);
                notificationIcon.X = position.X;
                notificationIcon.Y = position.Y;

                // Reused buttons are already on the layer, so only new ones are added.
                if (notificationIcon.Parent == null)
                {
                    CharacterButtonLayer.AddChild(notificationIcon);
                }

                Notifications[i] = notificationIcon;
            }

            // i is not incremented because RemoveAt shifts the next button into slot i.
            for (; i < Notifications.Count;)
            {
                // Example: with 5 buttons and 3 POIs, slot 3 is removed twice, dropping the old
                // buttons 3 and 4.
                HomePanel_CharacterButton notificationIcon = Notifications[i];
                CharacterButtonLayer.RemoveChild(notificationIcon);

                Notifications.RemoveAt(i);
                notificationIcon.Dispose();
            }
        }

        public void OnCharacterButtonTapped(object sender, TouchEventArgs touchEvent)
        {
            // Same choice as EnterTappedPOI: a locked POI shows its unlock popup, and any other
            // type enters the POI as a tap.
            if (sender is HomePanel_CharacterButton notificationIcon)
            {
                if (notificationIcon.Type == HomePanel_CharacterButton.NotificationType.poi_lock)
                {
                    Root.Instance.MenuStack.Push(new POIUnlockInfoPopup(notificationIcon.PoiData.MainCharacter));
                    return;
                }
                else
                {
                    EnterPOI(notificationIcon.PoiData, notificationIcon.CurrentNarrativeId, true);
                }
            }
        }

        /// <summary>
        /// Taps are ignored unless this menu is on top and nothing is loading. Missing meshes show
        /// the DLC popup before any UI is hidden.
        /// </summary>
        private async void EnterPOI(CampaignDataTable.PoiData poi, string currentNarrativeId = null, bool fromTap = false)
        {
            if (fromTap)
            {
                // The select sound plays only for a tap that passes these checks.
                if (Root.Instance.MenuStack.Top != this || MainMenuLogic.IsLoading || map.IsCloudLoading)
                {
                    return;
                }
                else
                {
                    Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select_character_story_mode");
                }
            }

            // Every step mesh of the POI's narrative must be installed before anything else
            // happens.
            NarrativeTable narrativeTable = Root.GetGlobalComponent<NarrativeDataTable>().GetNarrativeTable(poi.Narrative);
            IEnumerable<string> missingDLCs = DlcManager.Instance.GetMissingDlcForTemplate(narrativeTable.Steps.Select(step => step.Mesh).ToArray());
            if (missingDLCs.Any())
            {
                DlcManager.Instance.ShowDLCPopup(missingDLCs.ToArray());
                return;
            }

            var campaign = Root.GetGlobalComponent<Campaign>();
            POIAndCustomization poiAndCustomization = null;

            // An in-progress customization narrative wins over the POI's own narrative. With none
            // in progress, non-neutral POIs open the customization screen.
            foreach (var customization in poi.Customizations)
            {
                if (campaign.IsNarrativeInProgress(customization.NarrativeID))
                {
                    poiAndCustomization = customization;
                    break;
                }
            }

            // When no customization is in progress, the POI's own narrative is tried, wrapped with
            // customization index 0.
            if (null == poiAndCustomization && campaign.IsNarrativeInProgress(poi.Narrative))
            {
                poiAndCustomization = new POIAndCustomization(poi, 0);
            }

            await HideUIElements();

            if (poiAndCustomization != null)
            {
                StartNarrativeOnPOI(poiAndCustomization);
            }
            else if (poi.Type != CampaignDataTable.PoiType.Neutral)
            {
                Map map = Root.GetGlobalComponent<MainMenuLogic>().Map;
                await map.TrySwitchLocationWithClouds(poi);
                // The customization screen opens after the switch to the POI's location.
                // currentNarrativeId is null for a map tap on a POI without a notification.
                Root.Instance.MenuStack.Push(new POICustomization(poi, currentNarrativeId));
            }
        }

        public async void StartNarrativeOnPOI(POIAndCustomization poiAndCustomization, string forcedNarrativeID = null)
        {
            // The Narrative menu is pushed only when MainMenuLogic reports success.
            bool success = await Root.GetGlobalComponent<MainMenuLogic>().StartNarrativeOnPOI(poiAndCustomization, forcedNarrativeID);
            if (success)
            {
                Root.Instance.MenuStack.Push(new Narrative());
            }
        }

        /// <summary>
        /// @brief Instantiates the left/right navigation indicators, if they're needed, and places them in their correct screen position for the first time.
        /// </summary>
        private void DisplayIslandNavigationIndicators()
        {
            Vector3 navigationIndicatorPosition = Root.GetGlobalComponent<MainMenuLogic>().Map.GetIslandNavigationIndicatorNodePosition(false);
            // An indicator is created on the first valid position and disposed once the position
            // becomes invalid. false and true pick the left and right node and match the
            // constructor argument.
            if (navigationIndicatorPosition.IsValid)
            {
                if (IslandNavigationIndicatorLeft == null)
                {
                    IslandNavigationIndicatorLeft = new IslandNavigationIndicator(false);
                    CharacterButtonLayer.AddChild(IslandNavigationIndicatorLeft);
                }
                IslandNavigationIndicatorLeft.SetPositionFromWorldPos(navigationIndicatorPosition);
            }
            else if (IslandNavigationIndicatorLeft != null)
            {
                CharacterButtonLayer.RemoveChild(IslandNavigationIndicatorLeft);
                IslandNavigationIndicatorLeft.Dispose();
                IslandNavigationIndicatorLeft = null;
            }

            navigationIndicatorPosition = Root.GetGlobalComponent<MainMenuLogic>().Map.GetIslandNavigationIndicatorNodePosition(true);
            if (navigationIndicatorPosition.IsValid)
            {
                if (IslandNavigationIndicatorRight == null)
                {
                    IslandNavigationIndicatorRight = new IslandNavigationIndicator(true);
                    CharacterButtonLayer.AddChild(IslandNavigationIndicatorRight);
                }
                IslandNavigationIndicatorRight.SetPositionFromWorldPos(navigationIndicatorPosition);
            }
            else if (IslandNavigationIndicatorRight != null)
            {
                CharacterButtonLayer.RemoveChild(IslandNavigationIndicatorRight);
                IslandNavigationIndicatorRight.Dispose();
                IslandNavigationIndicatorRight = null;
            }
        }

        /// <summary>
        /// @brief Refreshes the positions of the left/right navigation indicators (called when the camera moved).
        /// </summary>
        private void RefreshIslandNavigationIndicatorPositions()
        {
            if (mainMenuLogic != null)
            {
                // Only existing indicators move. Creating and removing them is left to
                // DisplayIslandNavigationIndicators on the next RefreshNotifications.
                if (IslandNavigationIndicatorLeft != null)
                {
                    Vector3 navigationIndicatorPosition = mainMenuLogic.Map.GetIslandNavigationIndicatorNodePosition(false);
                    IslandNavigationIndicatorLeft.SetPositionFromWorldPos(navigationIndicatorPosition);
                }

                if (IslandNavigationIndicatorRight != null)
                {
                    Vector3 navigationIndicatorPosition = mainMenuLogic.Map.GetIslandNavigationIndicatorNodePosition(true);
                    IslandNavigationIndicatorRight.SetPositionFromWorldPos(navigationIndicatorPosition);
                }
            }
        }

        /// <summary>
        /// The left buttons stagger by 25 ms each from 0. The bottom row starts where the left
        /// stagger ended, and the right column starts after the bottom row. With 8 left buttons,
        /// the bottom row starts at 200, btnStart at 300, and layout resumes after 300 + 150 = 450
        /// ms. Layout is suspended meanwhile so anchoring does not fight the tweens.
        /// </summary>
        async Task ShowButtons()
        {
            // Visibility is refreshed before the side layout, because hidden controls take no
            // space in the stack.
            UpdateLotteryVisibility();
            UpdateOffersVisibility();
            UpdatePiggyBankVisibility();
            UpdateCharacterUnlockProgress();
            AllowSocialEventButtons();
            AdjustSideButtons(LeftButtonOrder, ref LeftButtonOrderToken);
            AdjustSideButtons(RightButtonOrder, ref RightButtonOrderToken);

            // UpdateLayout applies the anchors once before layout is suspended for the slide-in.
            UpdateLayout();
            SuspendLayout();

            // The settings button drops in from above the top edge with no delay over 300, longer
            // than the 150 of the other buttons.
            TweenProperties upTp = new TweenProperties(new { Y = -btnSettings.Height }, 0);
            Tween.From(btnSettings, 300f, upTp);

            // Every left-column button slides in from minus the unlock widget's width, with eased
            // motion.
            TweenProperties leftTp = new TweenProperties(new { X = -characterUnlockProgress.Width }, 125, Easing.Cubic.EaseOut);
            foreach (Control button in LeftButtonOrder)
            {
                // Re-applied because hidden buttons may have been slid off by HideButtons.
                AlignButtonToSide(button, HorizontalAnchor.Left);

                if (button == characterUnlockProgress)
                {
                    ShowCharacterUnlockProgress(150, leftTp);
                }
                else if (button == btnBattlePass)
                {
                    ShowBattlePassButton(150, leftTp);
                }
                else
                {
                    Tween.From(button, 150, leftTp);
                }
                // The same TweenProperties instance is reused, so its Delay must be bumped after
                // each tween is started.
                leftTp.Delay += 25;
            }

            // The bottom row starts where the left stagger ended. Example: 8 left buttons give
            // 200.
            TweenProperties downTp = new TweenProperties(new { Y = Root.Instance.LocalViewport.Height + btnTaskList.Height }, leftTp.Delay, Easing.Cubic.EaseOut);

            // The task list and photo wall go through helpers that set their Shown flags. The
            // other three tween directly.
            ShowTaskListButton(150, downTp);
            downTp.Delay += 25;

            Tween.From(btnAlbum, 150, downTp);
            downTp.Delay += 25;

            Tween.From(btnShop, 150, downTp);
            downTp.Delay += 25;

            ShowPhotoWallButton(150, downTp);
            downTp.Delay += 25;

            Tween.From(btnStart, 150, downTp);

            // The right column continues the stagger from where the bottom row ended.
            TweenProperties rightTp = new TweenProperties(new { X = Root.Instance.LocalViewport.Height + btnTaskList.Height }, downTp.Delay, Easing.Cubic.EaseOut);
            foreach (Control button in RightButtonOrder)
            {
                Tween.From(button, 150, rightTp);
                rightTp.Delay += 25;
            }

            // Waits for the last right-column start time plus one tween duration before layout
            // resumes.
            await Task.Delay(TimeSpan.FromMilliseconds(downTp.Delay + 150));
            ResumeLayout();
        }

        /// <summary>
        /// After a tap on the unlock progress the slide-in is skipped once, then re-armed.
        /// HideButtons skips the matching slide-out, so the widget stays where it is.
        /// </summary>
        async void ShowCharacterUnlockProgress(float duration, TweenProperties tweenProperties)
        {
            CharacterUnlockProgressShown = false;

            if (ShouldAnimatecharacterUnlockProgressOnFocus)
                await Tween.From(characterUnlockProgress, duration, tweenProperties).WhenComplete();
            ShouldAnimatecharacterUnlockProgressOnFocus = true;

            CharacterUnlockProgressShown = true;
        }

        /// <summary>
        /// TaskListShown is false during the slide-in and true after it. The photo wall and battle
        /// pass helpers below follow the same pattern.
        /// </summary>
        async void ShowTaskListButton(float duration, TweenProperties tweenProperties)
        {
            TaskListShown = false;
            await Tween.From(btnTaskList, duration, tweenProperties).WhenComplete();
            TaskListShown = true;
        }

        async void ShowPhotoWallButton(float duration, TweenProperties tweenProperties)
        {
            PhotoWallButtonShown = false;
            await Tween.From(btnPhotoWall, duration, tweenProperties).WhenComplete();
            PhotoWallButtonShown = true;

        }

        async void ShowBattlePassButton(float duration, TweenProperties tweenProperties)
        {
            BattlePassButtonShown = false;
            await Tween.From(btnBattlePass, duration, tweenProperties).WhenComplete();
            BattlePassButtonShown = true;
        }

        /// <summary>
        /// All tweens start together with no delay. The returned task also completes on
        /// cancellation, so awaiting callers never hang.
        /// </summary>
        public Task HideButtons()
        {
            // Input stays disabled after the slide-out. It is re-enabled by whatever follows, such
            // as EnterScreenAsync or SuccessfulOnFocusIn.
            FlashTools.DisableUiInput(true);

            // Every tween joins one sequence, so the returned task covers all of them.
            TweenSequence sequence = new TweenSequence();

            // The settings button leaves upward, the bottom row downward, and the side columns
            // toward their own edges.
            TweenProperties upTp = new TweenProperties(new { Y = -btnSettings.Height }, 0, Easing.Cubic.EaseIn);
            sequence.Add(new Tween(btnSettings, 125, upTp));

            TweenProperties downTp = new TweenProperties(new { Y = Root.Instance.LocalViewport.Height + btnTaskList.Height }, 0, Easing.Cubic.EaseIn);
            sequence.Add(new Tween(btnTaskList, 125, downTp));
            sequence.Add(new Tween(btnAlbum, 125, downTp));
            sequence.Add(new Tween(btnShop, 125, downTp));
            sequence.Add(new Tween(btnPhotoWall, 125, downTp));
            sequence.Add(new Tween(btnStart, 125, downTp));

            TweenProperties leftTp = new TweenProperties(new { X = -characterUnlockProgress.Width }, 0, Easing.Cubic.EaseIn);
            foreach (Control button in LeftButtonOrder)
            {
                // Skipped after a tap on the unlock widget, so it stays put while CharacterDetails
                // opens.
                if(button == characterUnlockProgress && !ShouldAnimatecharacterUnlockProgressOnFocus)
                {
                    continue;
                }

                sequence.Add(new Tween(button, 125, leftTp));
            }

            // The right column moves out to the viewport width plus the task list width.
            TweenProperties rightTp = new TweenProperties(new { X = Root.Instance.LocalViewport.Width + btnTaskList.Width }, 0, Easing.Cubic.EaseIn);
            foreach (Control button in RightButtonOrder)
            {
                sequence.Add(new Tween(button, 125, rightTp));
            }

            sequence.Play();
            return sequence.WhenCompleteOrCancelled();
        }

        bool HasNewStory()
        {
            var storyProgression = Root.GetGlobalComponent<StoryProgression>();
            Progression levelProgression = Root.GetGlobalComponent<Progression>();
            QuestManager questManager = Root.GetGlobalComponent<QuestManager>();
            // True when any of three holds: a new story, a fulfilled ongoing quest, or enough
            // action points to progress in the story.
            return storyProgression.IsNewStoryAvailable() ||
                    questManager.OngoingQuests.Values.Any(q => q.Fulfilled) ||
                    levelProgression.CanProgressInStoryWithActionPoints(Root.GetGlobalComponent<Economy>().GetBalance(CurrencyType.ActionPoint));
        }

        public override void OnFocusOut(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusOut(actionArgs);

            // Focus out only detaches the focus-scoped handlers. Stage-scoped ones stay until
            // OnRemovedFromStage.
            FocusOutUnsubscription();
        }

        // To scaffold OnFocusOut and OnRemovedFromStage
        void FocusOutUnsubscription()
        {
            EventManager em = Root.GetGlobalComponent<EventManager>();
            em.OnLevelChanged -= OnLevelChanged;

            Root.GetGlobalComponent<EventManager>().MainMenuMapCreated -= OnFocusInWithMap;

            // Null after a detach, so a second call skips the camera and map blocks.
            if (campaignCameraRef != null)
            {
                campaignCameraRef.OnCameraMoved -= OnCameraMoved;
                campaignCameraRef.OnTap -= OnCameraTap;

                campaignCameraRef.IsMainMenu = false;
                campaignCameraRef = null;
            }
            if (mapRef != null)
            {
                mapRef.OnMapChanged -= Map_OnMapChanged;
                mapRef = null;
            }

            // Pairs with the subscription added on each OnFocusIn.
            DlcManager.Instance.OnDownloadStateChanged -= OnDownloadingStateChanged;
            // All ads are hidden on every focus out and every removal from stage.
            Root.GetGlobalComponent<GameAdsManager>().HideAllAds();
        }

        #endregion System events

        #region Camera redirection handling helpers

        void OnNarrativeFinished(string narrativeId)
        {
            // Re-arms the camera move for the next OnFocusInWithMap.
            MoveCameraToNextPOI = true;
        }

        #endregion Camera redirection handling helpers

        #region Button Events

        void BtnTaskList_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.MainMenu_Click_OpenActionPointTasksList);

            // The tap is tracked even when the feature is off. In that case input is left as it
            // was.
            Features features = Root.GetGlobalComponent<Features>();
            if (features.IsTaskListEnabled)
            {
                FlashTools.DisableUiInput(true);
                showTaskListCommand.Execute();
            }
        }

        public override Task HideUIElements(bool HideTopbar = true)
        {
            // Hiding the topbar is immediate. The returned task is HideButtons', so awaiting
            // callers wait for the slide-out.
            if (HideTopbar)
            {
                Topbar.Instance.Hide();
            }
            return HideButtons();
        }

        /// <summary>
        /// A map change moves notifications and indicators without rebuilding them.
        /// RefreshNotifications does the rebuild.
        /// </summary>
        void Map_OnMapChanged()
        {
            RefreshNotificationPositions();
            RefreshIslandNavigationIndicatorPositions();
        }

        IEnumerable<Game.Components.CampaignMap.Locations.Poi> GetPoisForNotification()
        {
            IEnumerable<Game.Components.CampaignMap.Locations.Poi> result = Enumerable.Empty<Game.Components.CampaignMap.Locations.Poi>();

            MainMenuLogic mainMenuLogic = Root.GetGlobalComponent<MainMenuLogic>();
            Map map = mainMenuLogic.Map;
            // A null map gives null, which is not equal to false, so no map and a destroyed map
            // both yield the empty result.
            if (map?.Destroyed == false)
            {
                var location = map.CurrentLocation;
                if (location.LocationData.Type == CampaignDataTable.LocationType.Island)
                {
                    result = location.Pois;
                }
            }

            return result;
        }

        public void RefreshNotifications()
        {
            Campaign campaign = Root.GetGlobalComponent<Campaign>();
            Progression progression = Root.GetGlobalComponent<Progression>();

            // Rebuilt from scratch on each call, then filtered in place by RemoveAll.
            displayedNotificationPois = GetPoisForNotification().ToList();

            // A POI keeps its notification when any of its narratives is in progress. Otherwise it
            // is dropped when the narrative is unavailable. When characters show before unlock, it
            // is dropped when any of its narratives is completed; else it is dropped when the
            // required narratives are incomplete, the character is already unlocked, or there are
            // no action points. With POI notifications disabled, all are dropped.
            displayedNotificationPois.RemoveAll(poi =>
            {
                bool result = false;
                if (!Root.GetGlobalComponent<Features>().ArePoiNotificationsEnabled)
                {
                    result = true;
                }
                else if (!campaign.IsNarrativeInProgress(poi.POIData.Narrative) &&
                    !campaign.IsNarrativeInProgress(poi.POIData.CustomizationNarrative1) &&
                    !campaign.IsNarrativeInProgress(poi.POIData.CustomizationNarrative2))
                {
                    CharacterData character;
                    Root.GetGlobalComponent<CharacterDataTable>().Characters.TryGetValue(poi.POIData.MainCharacter, out character);

                    // gacha is true when the main character is already unlocked in the inventory.
                    // A character missing from the table counts as locked and disabled.
                    bool gacha = character?.IsUnlockedIn(Root.Instance.Inventory) ?? false;
                    bool enabled = character?.Enabled ?? false;
                    bool available = campaign.IsPoiNarrativeEnabled(poi.POIData.Narrative);
                    bool hasActionPoints = Root.GetGlobalComponent<Economy>().GetBalance(CurrencyType.ActionPoint) > 0;

                    Game.DataTables.ConfigDataTable configDataTable = Root.GetGlobalComponent<Game.DataTables.ConfigDataTable>();

                    if (!available)
                    {
                        result = true;
                    }
                    else if (configDataTable.Config.ShowCharactersBeforeUnlock && (poi.POIData.Type == CampaignDataTable.PoiType.Regular || poi.POIData.Type == CampaignDataTable.PoiType.Neutral) && enabled)
                    {
                        result = progression.IsNarrativeCompleted(poi.POIData.Narrative) ||
                            progression.IsNarrativeCompleted(poi.POIData.CustomizationNarrative1) ||
                            progression.IsNarrativeCompleted(poi.POIData.CustomizationNarrative2);
                    }
                    else
                    {
                        // Example: nothing in progress, narrative available, show-before-unlock
                        // off, required narratives complete, character locked, and 3 action points
                        // keeps the notification.
                        result = !campaign.IsRequiredPoiNarrativesAreComplete(poi.POIData.Narrative) || gacha || !hasActionPoints;
                    }
                }
                return result;
            });

            DisplayQuestIndicators();

            DisplayIslandNavigationIndicators();
        }

        private void RefreshNotificationPositions()
        {
            // Positions update only while MainMenuLogic and its map exist.
            if (Root.GetGlobalComponent<MainMenuLogic>()?.Map != null)
            {
                Notifications.ForEach(notificationBtn =>
                {
                    var pos = GetNotificationPosition(notificationBtn);
                    notificationBtn.X = pos.X;
                    notificationBtn.Y = pos.Y;
                });
            }
        }

        private Vector2 GetNotificationPosition(HomePanel_CharacterButton notificationButton)
        {
            // Buttons are matched to POIs by Name equal to the narrative id. A button with no
            // match passes null to the map.
            var notificationPoi = displayedNotificationPois.FirstOrDefault(poi => poi.POIData.Narrative == notificationButton.Name);
            var notificationPosition = Root.GetGlobalComponent<MainMenuLogic>().Map.GetNotificationNodePositionForPOI(notificationPoi);
            // The map's world position is converted into this menu's local space for the button's
            // X and Y.
            return this.WorldToLocal(notificationPosition);
        }

        /// <summary>
        /// Camera moves and map changes do the same refresh.
        /// </summary>
        void OnCameraMoved()
        {
            RefreshNotificationPositions();
            RefreshIslandNavigationIndicatorPositions();
        }

        /// <summary>
        /// The checks run in order: the debug level selector; then the no-more-levels message when
        /// disabled with no saga and no new levels pending; then a one-time DLC reminder for
        /// postponed events; otherwise the level starts.
        /// </summary>
        async void BtnStart_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction.PLAY_BUTTON_TAPPED);

            LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
            // The debug selector wins over every other check, including a disabled button.
            if (EnableLevelSelector)
            {
                Root.Instance.MenuStack.Push(typeof(LevelSelector));
            }
            else if (btnStart.IsDisabled && !levelManager.HasNextLevel(LevelType.PostProgress) && !Root.GetGlobalComponent<PostProgressManager>().MayNeedNewLevels)
            {
                Vector2 pos = new Vector2(btnStart.X, btnStart.Y);
                // Falls back to the button's position when there is no touch event, as with
                // HandleLevelIntroRedirection.
                Root.Instance.ShowFloatingText(touchEvent?.StagePos ?? pos, Root.Instance.Localization.FormatString("UI.SeeYouTomorrow"));
            }
            else if (Root.GetGlobalComponent<SEMComponent>().ShouldShowEventDLCReminder && Root.GetGlobalComponent<SEMComponent>().PostponedEvents.OfType<IDownloadableContent>().Any())
            {
                // Cleared before the popup, so the reminder shows once until something sets the
                // flag again.
                Root.GetGlobalComponent<SEMComponent>().ShouldShowEventDLCReminder = false;
                // Collects the DLC names across all postponed downloadable events and removes
                // duplicates before the missing dependencies are looked up.
                string[] dlcNames = Root.GetGlobalComponent<SEMComponent>().PostponedEvents.OfType<IDownloadableContent>().SelectMany((content) => DownloadableContent.AllDlcs(content)).Distinct().ToArray();
                IEnumerable<string> missingDLCs = DlcManager.Instance.GetMissingDlcWithDependencies(dlcNames);
                DlcManager.Instance.ShowDLCPopup(missingDLCs.ToArray());
            }
            else
            {
                // Disabled up front. Each exit below either re-enables it or hands over to the
                // level load.
                FlashTools.DisableUiInput(true);

                // With an invalid level changer, the TOC and mandatory DLC are refreshed and level
                // data reloaded. DLC errors are swallowed and the validity check below decides.
                if (!levelManager.IsChangerValid())
                {
                    IngameLoading.ShowLoading();
                    try
                    {
                        DlcManager dlcManager = DlcManager.Instance;
                        // Update TOC and download the DLC
                        await dlcManager.UpdateToc();
                        await dlcManager.DownloadMandatoryDlc(true);
                        // Update Level data
                        Root.GetGlobalComponent<LevelDataTable>().Reload();
                    }
                    catch (DlcManager.DlcException)
                    {
                        //Softly fail
                    }
                    finally
                    {
                        IngameLoading.HideLoading();
                    }
                }

                // Chosen after any reload. Main wins whenever it has a next level; otherwise the
                // saga line is loaded.
                var levelType = levelManager.HasNextLevel(LevelType.Main) ? LevelType.Main : LevelType.PostProgress;
                if (levelManager.IsChangerValid() && (levelManager.HasNextLevel(LevelType.Main) || levelManager.HasNextLevel(LevelType.PostProgress)))
                {
                    CharacterData nextCharacter = HandleNewCharacters.GetNextLockedCharacter(levelManager.LevelsCompleted);
                    // The next locked character's mesh must be installed before the level loads,
                    // because the unlock shows after the level.
                    if (nextCharacter != null && !DlcManager.Instance.IsTemplateInstalled(nextCharacter.Mesh, out string dlcName))
                    {
                        // Input is given back before the popup, so the player can act on it.
                        FlashTools.DisableUiInput(false);
                        DlcManager.Instance.ShowDLCPopup(new string[] { dlcName });
                        return;
                    }
                    Topbar.Instance.Hide();
                    // Topbar hidden first; AnimateOut then hides the buttons and starts the load.
                    await AnimateOut(levelType);
                }
                else
                {
                    // An invalid changer, or no next level after the reload, shows
                    // PostProgressNoInternet with input enabled.
                    FlashTools.DisableUiInput(false);
                    PostProgressNoInternet postProgressNoInternetScreen = new PostProgressNoInternet();
                    await FlashTools.PushScreenWithBlurAsync(postProgressNoInternetScreen);

                }
            }
        }

        /// <summary>
        /// Waits a fixed second for the hide animation. If this menu's cancellation fires
        /// meanwhile, no level is loaded and IsLoading stays set.
        /// </summary>
        async Task AnimateOut(LevelType levelType)
        {
            FlashTools.DisableUiInput(true);

            // Dear artists: if you change these timings, make sure you check the respective actions too.
            HideButtons().FireAndForgetTask();

            // Notifications are disposed at once, so they leave while the buttons are still
            // sliding out.
            DisposeNotifications();
            // Set before the wait. OnCameraTap and EnterPOI check it to ignore taps while loading.
            MainMenuLogic.IsLoading = true;

            // Created before the one-second wait, so a cancellation during the wait stops the
            // load.
            TweenCancellationToken cancellationToken = this.CreateCancellation();
            await Task.Delay(TimeSpan.FromSeconds(1));
            if (!cancellationToken.HasBeenInvoked)
            {
                await Root.GetGlobalComponent<LevelManager>().LoadNextLevel(levelType);
            }
        }

        #endregion Button Events

        #region Cleanup

        /// <summary>
        /// Commands and notifications are released before the base dispose. Only the commands that
        /// hold subscriptions are disposed individually.
        /// </summary>
        public override void Dispose()
        {
            // Cleared first so no lookup during teardown finds stale POIs.
            displayedNotificationPois.Clear();
            DisposeNotifications();

            RemoveChild(CharacterButtonLayer);
            CharacterButtonLayer.Dispose();

            // The command executor is disposed first, then the individual commands, and the base
            // dispose runs last.
            commandExecutor.Dispose();
            showLotteryScreenCommand.Dispose();
            showSideProgressEventMainCommand.Dispose();
            showSideProgressEventStartedCommand.Dispose();
            redirectToTenLevelChallengeEventMainCommand.Dispose();
            handleDailyLoginCommand.Dispose();
            handleOnlineSwitchCommand.Dispose();
            applyHestiaConfigCommand.Dispose();
            handleAccountConflictCommand.Dispose();
            triggerLaunchPointcutCommand.Dispose();
            triggerMapPointcutCommand.Dispose();

            base.Dispose();
        }

        private void DisposeNotifications()
        {
            // Removing all children also drops the island navigation indicators from the layer,
            // which are then disposed below.
            CharacterButtonLayer.RemoveAllChildren();
            Notifications.ForEach(characterButton =>
            {
                characterButton.Dispose();
            });
            Notifications.Clear();

            // Nulled so DisplayIslandNavigationIndicators creates fresh indicators on the next
            // refresh.
            if (IslandNavigationIndicatorLeft != null)
            {
                IslandNavigationIndicatorLeft.Dispose();
                IslandNavigationIndicatorLeft = null;
            }
            if (IslandNavigationIndicatorRight != null)
            {
                IslandNavigationIndicatorRight.Dispose();
                IslandNavigationIndicatorRight = null;
            }
        }

        /// <summary>
        /// Wrapper method for track calls
        /// </summary>
        private void TrackUiEvent(Game.Tracking.GameTrackingComponent.UiAction uiAction) => Root.GetGlobalComponent<Game.Tracking.GameTrackingComponent>().UiEvent(uiAction);
        #endregion Cleanup
    }
}
