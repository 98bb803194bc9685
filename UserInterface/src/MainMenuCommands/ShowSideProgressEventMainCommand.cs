/*
 * Decides whether the side-progress event entry in the main menu is available and, when run, opens
 * that event's screen. The constructor subscribes to side-progress changes, main-menu entry,
 * downloaded assets and social-event state changes, and each of these calls UpdateState.
 * UpdateState recomputes availability and caches the campaign location of the active event.
 * ExecuteAsync relies on that cached location: it may check connectivity, blocks input, and either
 * offers missing downloadable content or moves the map to the event location and pushes the event,
 * completed or battle pass screen. Dispose removes the handlers and the reactive subscription.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Flash.Display;
using Game;
using Game.Components;
using Game.Components.CampaignMap;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using UserInterface.Commands;
using UserInterface.Components;
using UserInterface.Screens;
using Component = Ixtarex.Engine.Component;
using SEMComponent = Game.SocialEvents.SEMComponent;

namespace UserInterface.MainMenuCommands
{
    public class ShowSideProgressEventMainCommand : AsyncCommand, IDisposable
    {
        /// <summary>
        /// Re-resolved on every access, unlike the readonly fields below, which capture their
        /// global component once when the command is constructed.
        /// </summary>
        private Campaign Campaign => Root.GetGlobalComponent<Campaign>();
        private readonly SideProgressManager sideProgressManager = Root.GetGlobalComponent<SideProgressManager>();
        private MainMenuLogic mainMenuLogic => Root.GetGlobalComponent<MainMenuLogic>();
        private Map map => Root.GetGlobalComponent<MainMenuLogic>().Map;

        private readonly BattlePassDataProvider battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();

        private readonly EventManager eventManager = Root.GetGlobalComponent<EventManager>();
        private readonly SEMComponent sem = Root.GetGlobalComponent<SEMComponent>();

        /// <summary>
        /// Holds the social-event subscription made in the constructor; it is released in Dispose.
        /// </summary>
        private readonly IDisposable disposables;

        /// <summary>
        /// Campaign location whose Id equals the active event's prefixed name, set by UpdateState.
        /// It stays null when no event-type battle pass is active or no location matches, and
        /// ExecuteAsync switches the map only when it is non-null.
        /// </summary>
        private CampaignDataTable.LocationData activeEventLocation;
        /// <summary>
        /// Keeps a second Dispose call from removing the event handlers again.
        /// </summary>
        private bool disposed;

        public ShowSideProgressEventMainCommand()
        {
            sideProgressManager.PropertyChanged += SideProgressManagerPropertyChanged;
            eventManager.OnEnterMainMenu += EnterMainMenu;
            eventManager.OnIrisAssetDownloaded += OnIrisAssetDownloaded;
            var d = new CompositeDisposable();
            d.Add(sem.WhenSocialEventStateChanged.Subscribe(SocialEventChanged));
            disposables = d;
            // Computes the initial availability, so CanExecute is correct before any notification
            // arrives.
            UpdateState();
        }

        public void Dispose()
        {
            disposables.Dispose();
            if(!disposed)
            {
                sideProgressManager.PropertyChanged -= SideProgressManagerPropertyChanged;
                eventManager.OnEnterMainMenu -= EnterMainMenu;
                eventManager.OnIrisAssetDownloaded -= OnIrisAssetDownloaded;
                disposed = true;
            }
        }

        private void EnterMainMenu(EnterMainMenuEventArgs args) => UpdateState();
        private void OnIrisAssetDownloaded(string assetName) => UpdateState();
        private void SocialEventChanged(SocialEvent socialEvent) => UpdateState();
        private void SocialEventChanged(object sender, EventArgs eventArgs) => UpdateState();

        private void UpdateState()
        {
            bool state = false;
            // Cleared first so that a location from an earlier event never outlives a recompute.
            activeEventLocation = null;
            if(battlePassData.IsEventActive)
            {
                if(battlePassData.BattlePassType == BattlePassType.Event)
                {
                    var ev = sideProgressManager.ActiveEvent;
                    if(ev != null && Campaign != null)
                        activeEventLocation = Campaign.EventLocations.SingleOrDefault(x => x.Id == ev.NameWithTLEPrefix);
                    state = activeEventLocation != null;
                }
                else
                {
                    // For non-event battle passes the entry shows only when the icon asset is
                    // present and the event is running. OnIrisAssetDownloaded re-runs this check
                    // whenever an asset arrives.
                    state = FlashTools.IsIrisAssetExists(battlePassData.IrisEventIconName) && battlePassData.IsEventRunning;
                }
            }

            // Notifies only on a real change: going from false to true raises once, and a repeated
            // true raises nothing.
            if(state != canExecute)
            {
                canExecute = state;
                RaiseCanExecuteChanged();
            }
        }

        private bool canExecute;
        /// <summary>
        /// Makes a second ExecuteAsync return at once while the first is still awaiting.
        /// </summary>
        private bool isExecuting;

        private void SideProgressManagerPropertyChanged(Component sender, string propertyName)
        {
            // Only a change of the active event affects availability; every other property name is
            // ignored.
            if(propertyName == "ActiveEvent")
            {
                UpdateState();
            }
        }

        public override bool CanExecute() => canExecute;

        public override async Task ExecuteAsync()
        {
            if(isExecuting)
                return;
            isExecuting = true;

            bool hasInternet = true;
            // Connectivity is checked for event-type passes or when content isn't ready, except
            // while the battle pass event tutorial is running.
            if(battlePassData.BattlePassType == BattlePassType.Event || battlePassData.IsContentReady == false)
            {
                if(Root.Instance.TutorialManager.CurrentTutorial?.ID != "BattlePassEventTutorial")
                {
                    // The callback clears hasInternet, which skips all the remaining work apart
                    // from the input block.
                    await NoInternetHandler.HandleNoInternet(null, () =>
                    {
                        hasInternet = false;
                    });
                }
            }
            
            // Input stays blocked through the awaited location switch and the screen pushes, and
            // is released when the returned handle is disposed.
            using(FlashTools.BlockInput(this))
            {
                if(hasInternet)
                {
                    // If the active provider's downloadable content isn't ready, a popup offers
                    // the missing DLCs together with their dependencies instead of opening the
                    // event.
                    if(battlePassData.GetActiveProvider() is IDownloadableContent downloadContent &&
                       !DownloadableContent.IsContentReady(downloadContent))
                    {
                        var missingDLCs = DlcManager.Instance.GetMissingDlcWithDependencies(
                            DownloadableContent.AllDlcs(downloadContent).ToArray());
                        DlcManager.Instance.ShowDLCPopup(missingDLCs.ToArray());
                    }
                    else
                    {
                        // Nothing is shown when the map has no current location.
                        if(map.CurrentLocation != null)
                        {
                            if(activeEventLocation != null)
                            {
                                await SwitchLocation();
                            }

                            if(battlePassData.BattlePassType == BattlePassType.Event)
                            {
                                Root.Instance.MenuStack.Push(new EventMain(battlePassData.BattlePassType));
                            }
                            else
                            {
                                if(battlePassData.IsEventCompleted)
                                {
                                    await new ShowBattlePassEventCompletedCommand().ExecuteAsync();
                                }
                                else
                                {
                                    await new BattlePass().PushScreenWithBlurAsync();
                                }
                            }
                        }
                    }
                }
            }
            
            isExecuting = false;
        }

        private Task SwitchLocation()
        {
            // Clears the base camera before the cloud transition to the event location starts.
            mainMenuLogic.CameraBrain.SetBaseCamera(null);
            return map.SwitchLocationWithClouds(activeEventLocation);
        }
    }
}
