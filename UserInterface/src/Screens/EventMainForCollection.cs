/*
 * Drives EventMain for the collection battle pass. Init creates the controller, which links the
 * offers button to its command and registers itself with EventMain. Each add to stage lays out the
 * controls, subscribes the tap, frame and connection handlers, creates a fresh cancellation source
 * and registers the redirection handlers; removal undoes the subscriptions and cancels the source.
 * On focus-in the base focus-in runs, then any pending redirection; with none, the screen either
 * closes or subscribes UpdateUI to map creation, which refreshes the header, photo wall button and
 * offers button. A per-frame handler keeps the countdown label current until the event time runs
 * out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Narrative;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Online;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using static UserInterface.Root;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.Components.CampaignMap;
using Game.Tutorials;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using Ixtarex.Util;

namespace UserInterface.Screens
{
    public class EventMainForCollection : IEventMainController
    {
        public EventMain EventMain { get; set; }

        /// <summary>
        /// False while the header is being updated inside UpdateUI and true afterwards; it also
        /// stays false until the first UpdateUI.
        /// </summary>
        public bool HeaderShown { get; private set; }

        private readonly ShowPhotoWall showPhotoWall;
        /// <summary>
        /// Starts true and is cleared only when no-internet handling fails; after that OnFocusIn
        /// skips the base focus-in and redirections for this instance.
        /// </summary>
        private bool canFocusIn = true;

        private bool eventCompletedOpenedBefore;
        
        /// <summary>
        /// Replaced on each add to stage and cancelled on removal, so pending no-internet handling
        /// stops when the screen leaves.
        /// </summary>
        private CancellationTokenSource cancellationSource;

        private readonly ShowOffersCommand showOffersCommand;

        /// <summary>
        /// Looked up again on every access rather than cached.
        /// </summary>
        private EventManager eventManager => Root.GetGlobalComponent<EventManager>();
        
        #region Life cycle
        public static void Init(EventMain eventMain)
        {
            // The caller does not keep the instance; it stays reachable through the controller
            // field that SetController fills.
            new EventMainForCollection(eventMain);
        }

        private EventMainForCollection(EventMain eventMain)
        {
            EventMain = eventMain;
            showPhotoWall = new ShowPhotoWall(EventMain);
            showOffersCommand = new ShowOffersCommand();
            // The button and UpdateOffersVisibility share one command, so the button's action and
            // its visibility come from the same source.
            EventMain.btnOffers.ShowOffersCommand = showOffersCommand;

            // Called last, once the fields the controller relies on have been assigned.
            EventMain.SetController(this);
        }
        #endregion
        
        #region IEventMainController implementation
        IEventMainHeaderUpdater IEventMainController.CreateHeaderUpdater() => new EventMainHeaderForCollection();
        
        void IEventMainController.OnAddedToStage(object sender, EventArgs e)
        {
            // Centres the layout horizontally, e.g. a viewport 1280 wide gives X = 640 - 540 =
            // 100.
            EventMain.X = Root.Instance.LocalViewport.Width / 2 - 540;

            EventMain.topbarLife.Init(CurrencyType.Life);

            if(Root.topNotchSize > 0) 
            {
                var content = new DisplayObject[]
                {
                    EventMain.btnInfo,
                    EventMain.topbarLife,
                    EventMain.topbarSC,
                    EventMain.timer,
                    EventMain.header,
                    EventMain.btnOffers
                };

                // Moves the top row down by the notch size, e.g. a notch of 44 adds 44 to each
                // item's Y.
                content.ForEach(mc => mc.Y += Root.topNotchSize);
            }

            EventMain.timer.Anchor(HorizontalAnchor.Right, 16f);
            EventMain.btnInfo.Anchor(HorizontalAnchor.Left, 16f);
            EventMain.topbarLife.Anchor(HorizontalAnchor.Left, 16f + EventMain.btnInfo.Width);
            // Centres topbarSC in the gap between the life slot's right edge and the timer's left
            // edge. For example, with edges at 300 and 900 the midpoint is 600, and a local centre
            // of 80 gives X = 520. The anchors above must be applied first because these bounds
            // are read from them.
            EventMain.topbarSC.X = EventMain.topbarLife.GetBounds(EventMain).Right + (EventMain.timer.GetBounds(EventMain).Left - EventMain.topbarLife.GetBounds(EventMain).Right) / 2f - EventMain.topbarSC.GetBounds(EventMain.topbarSC).Center.X;

            EventMain.btnHome.Anchor(VerticalAnchor.Bottom, 16f);
            EventMain.btnShop.Anchor(VerticalAnchor.Bottom, 16f);
            EventMain.btnAlbum.Anchor(VerticalAnchor.Bottom, 16f);
            EventMain.btnPhotoWall.Anchor(VerticalAnchor.Bottom, 16f);
            EventMain.btnStart.Anchor(VerticalAnchor.Bottom, 16f);
            EventMain.btnHome.Anchor(HorizontalAnchor.Left, 16f);
            EventMain.btnStart.Anchor(HorizontalAnchor.Right, 16f);
            EventMain.btnOffers.Anchor(HorizontalAnchor.Right, 16f);
            // Stays hidden until UpdateOffersVisibility finds the offers command executable.
            EventMain.btnOffers.Visible = false;

            // Puts the album button's X at the midpoint of the gap between home and shop, e.g. a
            // home right edge of 200 and a shop left edge of 600 give 400.
            EventMain.btnAlbum.X = EventMain.btnHome.GetBounds(EventMain).Right + (EventMain.btnShop.GetBounds(EventMain).Left - EventMain.btnHome.GetBounds(EventMain).Right) * 0.5f;
            // Equals the midpoint between the shop's right edge and the start button's left edge,
            // e.g. 700 and 1000 give 850.
            EventMain.btnPhotoWall.X = EventMain.btnStart.GetBounds(EventMain).Left - (EventMain.btnStart.GetBounds(EventMain).Left - EventMain.btnShop.GetBounds(EventMain).Right) * 0.5f;

            EventMain.btnHome.TouchTap += BtnHome_TouchTap;
            EventMain.btnStart.TouchTap += BtnStart_TouchTap;
            EventMain.btnShop.TouchTap += BtnShop_TouchTap;
            EventMain.btnPhotoWall.TouchTap += BtnPhotoWall_TouchTap;
            EventMain.btnInfo.TouchTap += BtnInfo_TouchTap;
            EventMain.btnAlbum.TouchTap += BtnAlbum_TouchTap;
            
            // Handlers are added on every add to stage and removed in OnRemovedFromStage. The
            // TouchTap handlers are removed there as well.
            EventMain.EnterFrame += EventMain_EnterFrame;
            // A new source is needed each time because the previous one was cancelled on removal.
            cancellationSource = new CancellationTokenSource();
            // Registered here, before any focus-in calls CallHandleRedirections.
            SetRedirections();

            easyOnline.OnConnectionStatusChanged += EasyOnline_OnConnectionStatusChanged;
        }

        private void EasyOnline_OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus obj)
        {
            // Only re-checks while the button is hidden, so a connection change never hides an
            // already visible offers button here.
            if(!EventMain.btnOffers.Visible)
            {
                UpdateOffersVisibility();
            }
        }

        void IEventMainController.OnRemovedFromStage(object sender, EventArgs e)
        {
            EventMain.EnterFrame -= EventMain_EnterFrame;
            easyOnline.OnConnectionStatusChanged -= EasyOnline_OnConnectionStatusChanged;
            EventMain.btnHome.TouchTap -= BtnHome_TouchTap;
            EventMain.btnStart.TouchTap -= BtnStart_TouchTap;
            EventMain.btnShop.TouchTap -= BtnShop_TouchTap;
            EventMain.btnPhotoWall.TouchTap -= BtnPhotoWall_TouchTap;
            EventMain.btnInfo.TouchTap -= BtnInfo_TouchTap;
            EventMain.btnAlbum.TouchTap -= BtnAlbum_TouchTap;
            // UpdateUI is subscribed in SuccessfulFocusIn, not on add to stage, but it is released
            // here.
            eventManager.MainMenuMapCreated -= UpdateUI;
            cancellationSource.Cancel();
        }

        /// <summary>
        /// Null when there is no MainMenuLogic or it has no map; focus-in then only hides the
        /// Topbar.
        /// </summary>
        private Map map => Root.GetGlobalComponent<MainMenuLogic>()?.Map;

        private EasyOnlineComponent easyOnline => Root.GetGlobalComponent<EasyOnlineComponent>();

        void IEventMainController.OnFocusIn(ViewsStackActionArgs<Menu> actionArgs, Action<ViewsStackActionArgs<Menu>> baseCallback)
        {
            Topbar.Instance.Hide(true);

            if (canFocusIn && map != null)
            {
                    baseCallback(actionArgs);

                    // Redirections run after the base focus-in. When one is taken,
                    // SuccessfulFocusIn is skipped and input is not re-enabled here.
                    bool hasRedirection = EventMain.CallHandleRedirections();
                    if (!hasRedirection)
                    {
                        SuccessfulFocusIn();
                        FlashTools.DisableUiInput(false, null); // out of the redirections support
                    }
            }
        }

        private void SuccessfulFocusIn()
        {
            var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
            // Closes the screen only when rewards are being claimed and the flag is set; the flag
            // is cleared first so this happens once.
            if(battlePassDataProvider.EventState == EventState.EventClaimingRewards && eventCompletedOpenedBefore)
            {
                // Hides event main after first monthly event is completed and main menu has opened 
                // This happen after monthly event is complete and Main Menu has been opened again.
                // This triggers the hide animation
                eventCompletedOpenedBefore = false;
                StartHideAnimation();
            }
            else
            {
                // Keeps a single subscription across repeated focus-ins.
                eventManager.MainMenuMapCreated -= UpdateUI;
                eventManager.MainMenuMapCreated += UpdateUI;
                eventManager.OnEventMainOpened?.Invoke();
            }
        }

        private void UpdateUI(Map map)
        {
            HeaderShown = false;
            EventMain.header.UpdateHeader();
            HeaderShown = true;

            UpdatePhotoWallVisibility();
            // The header is updated first, then the photo wall button, then the offers button.
            UpdateOffersVisibility();
        }

        private void UpdatePhotoWallVisibility()
        {
            var features = Root.GetGlobalComponent<Features>();
            var narrativeMode = Root.GetGlobalComponent<NarrativeMode>();
            // Both conditions are needed: the feature must be enabled for the narrative mode and
            // at least one photo must exist.
            EventMain.btnPhotoWall.Visible = features.IsPhotoWallEnabled(narrativeMode) && narrativeMode.AnyPhotoExists();
        }

        private void UpdateOffersVisibility()
        {
            bool newVisibility = showOffersCommand.CanExecute(null);
            if (newVisibility)
            {
                // if we do this update only when the visibility changes it's possible that the
                // icons will be outdated because of the throttle in EasyOnline components so
                // we should always update the offers which for now we consider it an acceptable
                EventMain.btnOffers.SetIcons(showOffersCommand.GetOfferItems());
            }

            if (EventMain.btnOffers.Visible != newVisibility)
            {
                EventMain.btnOffers.Visible = newVisibility;
            }
        }

        private void SetRedirections()
        {
            // Each redirection type is mapped to its own handler.
            EventMain.RedirectionHandler.SetComplete<OutOfLives.Redirection>(HandleOutOfLivesRedirection);
            EventMain.RedirectionHandler.SetComplete<UserInterface.Screens.PhotoWall.PhotoWallRedirection>(HandlePhotoWallRedirection);
            EventMain.RedirectionHandler.SetComplete<BattlePass.Redirection>(HandleBattlePassRedirection);
            EventMain.RedirectionHandler.SetComplete<EventMain.TLERedirection>(HandleTLERedirection);
            // Any other type closes this screen and reports Forwarded so the redirection continues
            // past it.
            EventMain.RedirectionHandler.SetUnhandled(Unhandled);
        }

        private Task<RedirectionStatus> Unhandled(Redirection arg)
        {
            StartHideAnimation();
            return Task.FromResult(RedirectionStatus.Forwarded);
        }
        #endregion

        #region Handle redirections
        private void HandleTLERedirection(EventMain.TLERedirection redirection)
        {
            // no TLE redirect (as there is no more TLE in this event)
        }

        private async void HandleBattlePassRedirection(BattlePass.Redirection obj)
        {
            var battlePass = new BattlePass();
            await FlashTools.PushScreenWithBlurAsync(battlePass);
            // Redirect runs only after the push has completed, so the BattlePass screen is already
            // on the stack.
            battlePass.Redirect(obj);
        }

        private async void HandleOutOfLivesRedirection(OutOfLives.Redirection obj)
        {
            await FlashTools.PushScreenWithBlurAsync(new OutOfLives(OutOfLives.OpenLocation.MainMenu, obj.LifeType));
        }

        private void HandlePhotoWallRedirection(UserInterface.Screens.PhotoWall.PhotoWallRedirection redirection)
        {
            showPhotoWall.Execute(redirection.Parameters);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Checks run in order: an inactive event closes the screen, then the level selector, then
        /// the next main level, and otherwise the post-final-level callback fires.
        /// </summary>
        private void BtnStart_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var levelManager = Root.GetGlobalComponent<LevelManager>();
            var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
            if (!battlePassDataProvider.IsEventActive)
            {
                //we keep the event open for rewards, press back to hide
                StartHideAnimation();
            }
            else if (MainMenu.EnableLevelSelector)
            {
                var levelSelector = new LevelSelector {LevelSelectoryType = LevelType.Main};
                Root.Instance.MenuStack.Push(levelSelector);
            }
            else if (levelManager.HasNextLevel(LevelType.Main))
            {
                levelManager.LoadNextLevel(LevelType.Main);
            }
            else
            {
                eventManager.UI_ShowPostFinalLevel?.Invoke();
            }
        }

        private void HandleNoInternet(Map map)
        {
            // On success the home button takes taps again. On failure focus-in is blocked for this
            // instance and the screen closes. The token stops the handling when the screen is
            // removed.
            NoInternetHandler.HandleNoInternet(
                onSuccess: () => { EventMain.btnHome.MouseEnabled = true; },
                onFail: () =>
                {
                    canFocusIn = false;
                    StartHideAnimation();
                    EventMain.btnHome.MouseEnabled = true;
                },
                cancellationToken: cancellationSource.Token).FireAndForgetTask();
        }

        private void BtnHome_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            StartHideAnimation();
        }

        private void BtnShop_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
            // Reuses MainMenu's handler so the shop opens the same way as from the main menu; the
            // same applies to the photo wall and album taps.
            mainMenu.ShopButton_TouchTap(sender, touchEvent);
        }

        private void BtnPhotoWall_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
            mainMenu.BtnPhotoWall_TouchTap(sender, touchEvent);
        }

        private void BtnInfo_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input is disabled under this screen's name before EventInfo is pushed, so further
            // taps are not acted on while it opens.
            FlashTools.DisableUiInput(true, EventMain.Name);
            FlashTools.PushScreenWithBlurAsync(new EventInfo()).FireAndForgetTask();
        }

        private void BtnAlbum_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
            mainMenu.AlbumButton_TouchTap(sender, touchEvent);
        }
        #endregion

        private void StartHideAnimation()
        {
            // Disables UI input and then removes EventMain from the menu stack.
            FlashTools.DisableUiInput(true, null);
            Root.Instance.MenuStack.Remove(EventMain);
        }
        
        private void EventMain_EnterFrame(object sender, EventArgs e)
        {
            if (EventMain.Stage == null)
            {
                // Unsubscribes itself once the screen is off the stage, so no more frames reach
                // it.
                EventMain.EnterFrame -= EventMain_EnterFrame;
            }
            else
            {
                var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
                var manager = Root.GetGlobalComponent<TimeManager>();
                // Stays zero when the event is inactive, so the label shows a zero duration.
                TimeSpan remainingServerTime = TimeSpan.Zero;
                if (battlePassDataProvider.IsEventActive)
                {
                    remainingServerTime = manager.GetRemainingServerTime(battlePassDataProvider.GetEventEndTime());
                }

                EventMain.timer.Label = Root.Instance.Localization.FormatDuration(remainingServerTime, 2);

                if (remainingServerTime <= TimeSpan.Zero)
                {
                    // Stops updating once time runs out; the label keeps its last text, and the
                    // handler is subscribed again only on the next add to stage.
                    EventMain.EnterFrame -= EventMain_EnterFrame;
                }
            }
        }
    }
}
