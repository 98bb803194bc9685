/*
 * Drives an event main screen for a side-progress event: the constructor attaches the controller
 * to an EventMain view, and while the view is on stage it lays out the buttons and handles their
 * taps, redirections and frame ticks. On focus it picks one path: start the forced narrative,
 * leave the event, hold the home button behind a connectivity check, or show the map and queue
 * handlers on the event manager's MainMenuMapCreated event. Those queued handlers run once the map
 * exists and refresh the header and buttons, continue the story, open the battle pass or show the
 * end scene. Every way out goes through StartHideAnimation, which takes the screen off the menu
 * stack and moves the map to the location Progression chooses. A cancellation source made on each
 * add to stage is cancelled on removal and stops any pending no-internet check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Game.Components;
using Game.Components.CampaignMap;
using Game.DataTables;
using Game.Levels;
using Game.Narrative;
using Game.Online;
using Game.Scripts;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.Tutorials;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Manhattan;
using UserInterface.Components;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;
using UserInterface.Redirections;

using EasyOnlineComponent = Game.Online.EasyOnlineComponent;
using EConnectionStatus = Game.Online.EasyOnlineComponent.EConnectionStatus;
using EventManager = Game.Scripts.Events.EventManager;
using MapSwitchingEventArgs = Game.Scripts.Events.MapSwitchingEventArgs;
using System.Collections.Generic;

namespace UserInterface.Screens
{
    public class EventMainForSideprogress : IEventMainController
    {
        private readonly ShowPhotoWall showPhotoWall;
        /// <summary>
        /// Set to true only after ShowEndSceneAsync shows the battle pass event-completed screen,
        /// so that screen opens once. SuccessfulFocusIn reads it to leave an expired, fully
        /// rewarded event, and resets it when it does.
        /// </summary>
        private bool eventCompletedOpenedBefore;
        /// <summary>
        /// Replaced on each OnAddedToStage and cancelled in OnRemovedFromStage; its token goes to
        /// NoInternetHandler in HandleNoInternet.
        /// </summary>
        private CancellationTokenSource cancellationSource;

        /// <summary>
        /// These properties look up the global component on every access instead of caching it. map
        /// is null when there is no MainMenuLogic, and OnFocusIn checks for that.
        /// </summary>
        private EventManager eventManager => Root.GetGlobalComponent<EventManager>();
        private SideProgressNarrative spn => Root.GetGlobalComponent<SideProgressNarrative>();
        private SideProgressManager spm => Root.GetGlobalComponent<SideProgressManager>();
        private Map map => Root.GetGlobalComponent<MainMenuLogic>()?.Map;
        private EasyOnlineComponent easyOnline => Root.GetGlobalComponent<EasyOnlineComponent>();

        private BattlePassDataProvider battlePassData => Root.GetGlobalComponent<BattlePassDataProvider>();

        /// <summary>
        /// Checks the paid reward track only when the event is active and the pass is bought,
        /// otherwise the free track. For example, an active event with no purchase gives
        /// HasAllFreeRewards().
        /// </summary>
        private bool HasRewards()
        {
            return battlePassData.IsEventActive && battlePassData.IsBattlePassPurchased ?
                battlePassData.HasAllRewards() : battlePassData.HasAllFreeRewards();
        }

        public EventMain EventMain { get; set; }
        public bool HeaderShown { get; private set; }
        private readonly ShowOffersCommand showOffersCommand;

        /// <summary>
        /// The instance is not stored here; the constructor hands it to EventMain.SetController,
        /// which keeps it reachable.
        /// </summary>
        public static void Init(EventMain eventMain)
        {
            new EventMainForSideprogress(eventMain);
        }

        /// <summary>
        /// Cleared only when the no-internet check fails in HandleNoInternet, and never set again.
        /// After that, OnFocusIn stops right after hiding the topbar.
        /// </summary>
        private bool canFocusIn = true;

        /// <summary>
        /// The same ShowOffersCommand goes to btnOffers and to UpdateOffersVisibility, so the
        /// button and the visibility check share one command.
        /// </summary>
        private EventMainForSideprogress(EventMain eventMain)
        {
            EventMain = eventMain;
            showPhotoWall = new ShowPhotoWall(EventMain);
            showOffersCommand = new ShowOffersCommand();
            EventMain.btnOffers.ShowOffersCommand = showOffersCommand;
            EventMain.SetController(this);
        }

        IEventMainHeaderUpdater IEventMainController.CreateHeaderUpdater() => new EventMainHeaderForSideprogress();
        void IEventMainController.OnAddedToStage(object sender, EventArgs e)
        {
            // Centres a 1080-wide layout in the viewport. For example, a 1440-wide viewport gives
            // X = 720 - 540 = 180.
            EventMain.X = Root.Instance.LocalViewport.Width / 2f - 540f;

            EventMain.topbarLife.Init(CurrencyType.SideProgressEventLife);
            // On devices with a notch, the top-row elements move down by the notch height before
            // anchoring.
            if (Root.topNotchSize > 0)
            {
                new DisplayObject[] { EventMain.btnInfo, EventMain.topbarLife, EventMain.topbarSC, EventMain.timer, EventMain.header, EventMain.btnOffers }
                    .ForEach(mc => mc.Y += Root.topNotchSize);
            }

            EventMain.timer.Anchor(HorizontalAnchor.LEFT, 16);
            EventMain.btnInfo.Anchor(HorizontalAnchor.RIGHT, 16);
            // The lives bar sits left of the info button: 16 px margin plus the button's width
            // from the right edge.
            EventMain.topbarLife.Anchor(HorizontalAnchor.RIGHT, 16 + EventMain.btnInfo.Width);
            //According to BD the SC should be centered between lives and timer Width
            EventMain.topbarSC.X = EventMain.topbarLife.GetBounds(EventMain).Right +
                                   (EventMain.timer.GetBounds(EventMain).Left - EventMain.topbarLife.GetBounds(EventMain).Right) / 2 -
                                   EventMain.topbarSC.GetBounds(EventMain.topbarSC).Center.X;

            EventMain.btnHome.Anchor(VerticalAnchor.BOTTOM, 16);
            EventMain.btnShop.Anchor(VerticalAnchor.BOTTOM, 16);
            EventMain.btnAlbum.Anchor(VerticalAnchor.BOTTOM, 16);
            EventMain.btnPhotoWall.Anchor(VerticalAnchor.BOTTOM, 16);
            EventMain.btnStart.Anchor(VerticalAnchor.BOTTOM, 16);
            EventMain.btnHome.Anchor(HorizontalAnchor.RIGHT, 16);
            EventMain.btnStart.Anchor(HorizontalAnchor.LEFT, 16);
            EventMain.btnOffers.Anchor(HorizontalAnchor.LEFT, 16);
            // Starts hidden. UpdateOffersVisibility shows it once the offers command can execute.
            EventMain.btnOffers.Visible = false;

            // X is the midpoint of the gap between Home's right edge and Shop's left edge. For
            // example, Home right 200 and Shop left 400 give X = 200 + 100 = 300.
            EventMain.btnAlbum.X = EventMain.btnHome.GetBounds(EventMain).Right +
                  (EventMain.btnShop.GetBounds(EventMain).Left - EventMain.btnHome.GetBounds(EventMain).Right) * 0.5f;

            // X is the midpoint of the gap between Shop's right edge and Start's left edge. For
            // example, Shop right 600 and Start left 800 give X = 800 - 100 = 700.
            EventMain.btnPhotoWall.X = EventMain.btnStart.GetBounds(EventMain).Left
                                       - (EventMain.btnStart.GetBounds(EventMain).Left - EventMain.btnShop.GetBounds(EventMain).Right) * 0.5f;

            EventMain.btnHome.TouchTap += BtnHome_TouchTap;
            EventMain.btnStart.TouchTap += BtnStart_TouchTap;
            EventMain.btnShop.TouchTap += BtnShop_TouchTap;
            EventMain.btnPhotoWall.TouchTap += BtnPhotoWall_TouchTap;
            EventMain.btnInfo.TouchTap += BtnInfo_TouchTap;
            EventMain.btnAlbum.TouchTap += BtnAlbum_TouchTap;
            EventMain.EnterFrame += EventMain_EnterFrame;
            // A fresh source is needed because OnRemovedFromStage cancelled the previous one.
            cancellationSource = new CancellationTokenSource();

            // Redirection handlers must be registered before OnFocusIn calls
            // CallHandleRedirections.
            SetRedirections();
            easyOnline.OnConnectionStatusChanged += EasyOnline_OnConnectionStatusChanged;
        }

        private void EasyOnline_OnConnectionStatusChanged(EConnectionStatus obj)
        {
            // Connection changes re-evaluate the offers button only while it is hidden, so this
            // handler can reveal it but never hides it.
            if (!EventMain.btnOffers.Visible)
            {
                UpdateOffersVisibility();
            }
        }

        void IEventMainController.OnRemovedFromStage(object sender, EventArgs e)
        {
            eventManager.MainMenuMapCreated -= TryContinueStory;
            eventManager.MainMenuMapCreated -= spn.EnableActivePOI;
            eventManager.MainMenuMapCreated -= UpdateUI;
            EventMain.btnHome.TouchTap -= BtnHome_TouchTap;
            EventMain.btnStart.TouchTap -= BtnStart_TouchTap;
            EventMain.btnShop.TouchTap -= BtnShop_TouchTap;
            EventMain.btnPhotoWall.TouchTap -= BtnPhotoWall_TouchTap;
            EventMain.btnInfo.TouchTap -= BtnInfo_TouchTap;
            EventMain.btnAlbum.TouchTap -= BtnAlbum_TouchTap;
            EventMain.EnterFrame -= EventMain_EnterFrame;
            easyOnline.OnConnectionStatusChanged -= EasyOnline_OnConnectionStatusChanged;
            // Cancels the token given to a no-internet check that may still be pending from
            // BlockTLE.
            cancellationSource.Cancel();
        }

        void IEventMainController.OnFocusIn(ViewsStackActionArgs<Menu> actionArgs, Action<ViewsStackActionArgs<Menu>> baseCallback)
        {
            // The shared topbar is hidden even when focus is refused below.
            UserInterface.MovieClips.Topbar.Instance.Hide(true);

            if (!canFocusIn || map == null)
            {
                return;
            }

            baseCallback(actionArgs);
            // A true result means a redirection was handled and decides what happens next. UI
            // input then stays as the redirection left it.
            bool backButtonCalled = EventMain.CallHandleRedirections();

            if (backButtonCalled) return; // Redirections were made.

            SuccessfulFocusIn();
            // Re-enables UI input, which StartHideAnimation and BtnInfo_TouchTap disable.
            FlashTools.DisableUiInput(false);
        }

        /// <summary>
        /// The order of checks matters: forced stories beat everything, then leaving, then TLE
        /// blocking, then the normal map flow. The forced branch passes the current map straight to
        /// ForceStartNarrative instead of waiting for map creation.
        /// </summary>
        private void SuccessfulFocusIn()
        {
            if (spn.ForceStoriesUntilPhotoShoot)
            {
                ForceStartNarrative(map);
                return;
            }

            // Leave when there is no active event. Also leave when a battle pass event has
            // expired, its completed screen was shown before, and all reachable rewards are
            // collected.
            if (spm.ActiveEvent == null || (spm.BattlePass != null && battlePassData.EventState == EventState.Expired && eventCompletedOpenedBefore && HasRewards()))
            {
                eventCompletedOpenedBefore = false;
                StartHideAnimation().FireAndForgetTask();
                return;
            }

            if (spn.ShouldBlockTLE)
            {
                // Home stays disabled until HandleNoInternet reports success or failure after the
                // map is created.
                EventMain.btnHome.MouseEnabled = false;
                eventManager.MainMenuMapCreated += BlockTLE;
                return;
            }
            map.Show();
            if (!SideProgressNarrative.DisableForcedStory)
            {
                eventManager.MainMenuMapCreated += TryContinueStory;
            }

            eventManager.MainMenuMapCreated += spn.EnableActivePOI;
            // Removing before adding keeps UpdateUI subscribed once, however many times focus
            // comes back.
            eventManager.MainMenuMapCreated -= UpdateUI;
            eventManager.MainMenuMapCreated += UpdateUI;

            eventManager.OnEventMainOpened?.Invoke();
        }

        private void UpdateUI(Map map)
        {
            // HeaderShown is false only while UpdateHeader runs and true once it returns.
            HeaderShown = false;
            EventMain.header.UpdateHeader();
            HeaderShown = true;

            UpdatePhotoWallVisibility();

            UpdateOffersVisibility();

            UpdateStartButtonVisibility();
        }

        private void UpdateStartButtonVisibility()
        {
            // Shows the next level's number when one exists, otherwise the completed count. For
            // example, 5 completed with a next level gives "6"; without one it gives "5".
            int level = Root.GetGlobalComponent<LevelManager>().HasNextLevel(LevelType.SideProgressEvent) ? this.spm.ActiveEvent.LevelsCompleted + 1 : this.spm.ActiveEvent.LevelsCompleted;
            this.EventMain.btnStart.Label = level.ToString();
        }

        private void UpdatePhotoWallVisibility()
        {
            Features features = Root.GetGlobalComponent<Features>();
            NarrativeMode narrativeMode = Root.GetGlobalComponent<NarrativeMode>();
            EventMain.btnPhotoWall.Visible = features.IsPhotoWallEnabled(narrativeMode) && narrativeMode.AnyPhotoExists();
        }

        private void UpdateOffersVisibility()
        {
            // Icons are refreshed whenever offers exist. Visibility is written only when it
            // changes.
            bool canShow = showOffersCommand.CanExecute(null);
            if (canShow)
            {
                EventMain.btnOffers.SetIcons(showOffersCommand.GetOfferItems());
            }

            if (EventMain.btnOffers.Visible != canShow)
            {
                EventMain.btnOffers.Visible = canShow;
            }
        }

        private void SetRedirections()
        {
            // Each known redirection type maps to a handler. Unknown ones fall to Unhandled, which
            // leaves the event screen and reports Forwarded.
            EventMain.RedirectionHandler.SetComplete<OutOfLives.Redirection>(HandleOutOfLivesRedirection);
            EventMain.RedirectionHandler.SetComplete<PhotoWall.PhotoWallRedirection>(HandlePhotoWallRedirection);
            EventMain.RedirectionHandler.SetComplete<BattlePass.Redirection>(HandleBattlePassRedirection);
            EventMain.RedirectionHandler.SetComplete<EventMain.TLERedirection>(HandleTLERedirection);
            EventMain.RedirectionHandler.SetUnhandled(Unhandled);
        }

        private async Task<RedirectionStatus> Unhandled(Redirection arg)
        {
            await StartHideAnimation();
            return RedirectionStatus.Forwarded;
        }

        private async void HandleTLERedirection(EventMain.TLERedirection redirection)
        {
            // Only photo-purchase redirections act. Setting the flag makes the next focus-in force
            // the narrative.
            if (!redirection.IsPhotoPurchaseRedirection()) return;
            spn.ForceStoriesUntilPhotoShoot = true;
            if (map.CurrentLocation.LocationData == redirection.TLELocation)
            {
                // Already at the target location: ForceStartNarrative is queued right away, with
                // no location switch.
                OnSwitchEnded(null);
            }
            else
            {
                // OnSwitchEnded unsubscribes itself, so this subscription fires once, after the
                // cloud switch.
                map.OnSwitchEnded += OnSwitchEnded;
                await map.SwitchLocationWithClouds(redirection.TLELocation);
            }
        }

        private void ForceStartNarrative(Map map)
        {
            // Unsubscribes itself so each subscription runs once. Calling it directly from
            // SuccessfulFocusIn is harmless when it is not subscribed.
            eventManager.MainMenuMapCreated -= ForceStartNarrative;
            map.Show();
            if (!spn.ForceContinueStory()) return;

            Root.Instance.MenuStack.Push(new Narrative());
        }

        private async void HandleBattlePassRedirection(BattlePass.Redirection obj)
        {
            BattlePass battlePass = new BattlePass();
            // Redirect runs only after the screen is pushed.
            await FlashTools.PushScreenWithBlurAsync(battlePass);
            battlePass.Redirect(obj);
        }

        private void OnSwitchEnded(MapSwitchingEventArgs obj)
        {
            map.OnSwitchEnded -= OnSwitchEnded;
            eventManager.MainMenuMapCreated += ForceStartNarrative;
        }

        private async void HandleOutOfLivesRedirection(OutOfLives.Redirection obj)
        {
            await FlashTools.PushScreenWithBlurAsync(new OutOfLives(OutOfLives.OpenLocation.MainMenu, obj.LifeType));
        }

        /// <summary>
        /// Clearing the flag ends forced stories, so the next focus-in takes the normal path.
        /// </summary>
        private void HandlePhotoWallRedirection(PhotoWall.PhotoWallRedirection redirection)
        {
            spn.ForceStoriesUntilPhotoShoot = false;
            showPhotoWall.Execute(redirection.Parameters);
        }

        private void BtnStart_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
            if (spm.ActiveEvent == null)
            {
                // With no active event, a tap leaves the screen; the returned task is not awaited.
                StartHideAnimation();
                return;
            }
            // The level selector, when enabled, takes precedence over loading the next level
            // directly.
            if (MainMenu.EnableLevelSelector)
            {
                LevelSelector levelSelector = new LevelSelector() { LevelSelectoryType = LevelType.SideProgressEvent };
                Root.Instance.MenuStack.Push(levelSelector);
            }
            else if (levelManager.HasNextLevel(LevelType.SideProgressEvent))
            {
                levelManager.LoadNextLevel(LevelType.SideProgressEvent);
            }
            else
            {
                Root.GetGlobalComponent<EventManager>().UI_ShowPostFinalLevel?.Invoke();
            }
        }

        /// <summary>
        /// Runs once after map creation: it unsubscribes itself, shows the map, then starts the
        /// connectivity check.
        /// </summary>
        public void BlockTLE(Map createdMap)
        {
            eventManager.MainMenuMapCreated -= BlockTLE;
            createdMap.Show();
            HandleNoInternet(createdMap);
        }

        private void HandleNoInternet(Map map)
        {
            // On success only Home is re-enabled. On failure the screen also refuses future focus,
            // enables the active POI and leaves. Both paths re-enable Home, and removal from stage
            // cancels the check.
            NoInternetHandler.HandleNoInternet(
                onSuccess: () =>
                {
                    EventMain.btnHome.MouseEnabled = true;
                },
                onFail: () =>
                {
                    canFocusIn = false;
                    spn.EnableActivePOI(map);
                    StartHideAnimation().FireAndForgetTask();
                    EventMain.btnHome.MouseEnabled = true;
                }, cancellationToken: cancellationSource.Token).FireAndForgetTask();
        }

        public void TryContinueStory(Map createdMap)
        {
            var battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();
            eventManager.MainMenuMapCreated -= TryContinueStory;
            createdMap.Show();

            // This compares the map property's location with the event location, while the
            // narrative check below uses createdMap. Outside the event location the screen leaves.
            if (map.CurrentLocation.LocationData != spm.ActiveEventLocation)
            {
                StartHideAnimation().FireAndForgetTask();
                return;
            }

            // Only one outcome is taken, in this order: battle pass screen, then next narrative,
            // then end scene when all narratives are done.
            if (battlePassData.ShouldShowBattlePass)
            {
                FlashTools.PushScreenWithBlurAsync(new BattlePass()).FireAndForgetTask();
                return;
            }
            if (spn.CanContinueStory())
            {
                Root.Instance.MenuStack.Push(new Narrative());
                return;
            }

            if (spn.AllNarrativesCompleted(createdMap.CurrentLocation.LocationData))
            {
                ShowEndSceneAsync();
            }
        }

        private void ShowEndSceneAsync()
        {
            spn.ShowEndScene();
            EventMain.btnStart.Visible = false;

            var battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();
            var isNewBattlePass = battlePassData.BattlePassType == BattlePassType.NewStructure;

            // The completed screen needs a battle pass of the NewStructure type that has not been
            // shown before. The flag is set only when the command can execute.
            if (spm.BattlePass == null || eventCompletedOpenedBefore || !isNewBattlePass)
            {
                return;
            }

            var showBattlePassEventCompletedCommand = new ShowBattlePassEventCompletedCommand();
            if (showBattlePassEventCompletedCommand.CanExecute())
            {
                showBattlePassEventCompletedCommand.ExecuteAsync().FireAndForgetTask();
                eventCompletedOpenedBefore = true;
            }
        }


        private void BtnHome_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            StartHideAnimation().FireAndForgetTask();
        }

        private void BtnShop_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Shop, Photo Wall and Album taps are forwarded to the MainMenu found on the menu
            // stack.
            MainMenu mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
            mainMenu.ShopButton_TouchTap(sender, touchEvent);
        }

        private void BtnPhotoWall_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            MainMenu mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
            mainMenu.BtnPhotoWall_TouchTap(sender, touchEvent);
        }

        private void BtnInfo_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input is disabled, tagged with this screen's name, before the info screen is pushed.
            FlashTools.DisableUiInput(true, EventMain.Name);
            FlashTools.PushScreenWithBlurAsync(new EventInfo()).FireAndForgetTask();
        }

        private void BtnAlbum_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            MainMenu mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
            mainMenu.AlbumButton_TouchTap(sender, touchEvent);
        }

        /// <summary>
        /// Disables input, removes the screen from the stack, then switches the map with clouds.
        /// The returned task is the switch's; input comes back through a later OnFocusIn.
        /// </summary>
        private Task<bool> StartHideAnimation()
        {
            FlashTools.DisableUiInput(true);

            Root.Instance.MenuStack.Remove(EventMain);

            var progression = Root.GetGlobalComponent<Progression>();

            return map.SwitchLocationWithClouds(progression.GetLocationToLoad());
        }

        private void EventMain_EnterFrame(object sender, EventArgs e)
        {
            // Detaches once the view is off stage.
            if (EventMain.Stage == null)
            {
                EventMain.EnterFrame -= EventMain_EnterFrame;
                return;
            }

            var timeManager = Root.GetGlobalComponent<TimeManager>();
            var remainingTime = TimeSpan.Zero;
            // Without an active event the remaining time stays zero. The label then shows a zero
            // duration and the handler detaches on its first frame.
            if (spm.ActiveEvent != null)
            {
                remainingTime = timeManager.GetRemainingServerTime(spm.ActiveEvent.EndTime);
            }

            EventMain.timer.Label = Root.Instance.Localization.FormatDuration(remainingTime, TimeFormat.Round);

            // Stops updating once the event time runs out, leaving the last formatted value on the
            // label.
            if (remainingTime <= TimeSpan.Zero)
            {
                EventMain.EnterFrame -= EventMain_EnterFrame;
            }
        }
    }
}
