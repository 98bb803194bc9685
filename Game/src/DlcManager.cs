/*
 * Downloads, installs and mounts downloadable content archives through a Manhattan AssetManager,
 * and tells the rest of the game when content becomes usable. Creating the system initializes the
 * asset manager, whose delegate callbacks fetch the table of contents, mount archives already on
 * disk and queue one Installation per missing asset. Each frame, OnUpdate pumps the asset manager
 * and then pauses or resumes the background queue depending on network state and user settings,
 * while ForceInstallation and Download move a single DLC to the front. Finished installations are
 * mounted into GlfStream, and the mount events wake any code waiting on a template that needs that
 * content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.DataTables;
using Game.Items;
using Game.Rewards;
using Game.Scripts.Events;
using Game.Tracking;
using Game.Utils;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Templates;
using Ixtarex.Util;
using Manhattan;
using Newtonsoft.Json.Linq;
using DebugAttribute = Ixtarex.Engine.UI.Diagnostics.DebugAttribute;

namespace Game
{
    /// <summary>
    /// The system depends on CaptainPlanet because it reads the download directory, the network and
    /// Wi-Fi state, the Pandora URL and the CRM config from it.
    /// </summary>
    [DependsOn(typeof(CaptainPlanet))]
    public class DlcManager : ISystem, IDLCAssetManagerDelagete
    {
        public const string DlcPrefix = "DLC";
        public const string CharacterPostfix = "Character";
        public const string ContentPostfix = "Content";
        
        private const string NullDlcName = "null";

        /// <summary>
        /// Base type for the failures this class reports through its tasks, so callers can catch
        /// DLC problems as one type.
        /// </summary>
        public class DlcException : Exception
        {
            public DlcException()
            {
            }

            public DlcException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// Set on TocAvailable when the asset manager reports that initialization failed.
        /// </summary>
        public class InitializationFailedException : DlcException
        {
            public InitializationFailedException()
            {
            }
        }

        /// <summary>
        /// Raised when the TOC check fails, both on the update task and, through DownloadToc, on
        /// TocAvailable.
        /// </summary>
        public class TocDownloadFailedException : DlcException
        {
            public TocDownloadFailedException()
            {
            }
        }

        /// <summary>
        /// Thrown by ForceInstallation before any TOC check has finished, and set on the task
        /// returned by Download when the installation fails.
        /// </summary>
        public class DlcDownloadFailedException : DlcException
        {
            public DlcDownloadFailedException()
            {
            }
        }

        public class DuplicatedInstallException : DlcException
        {
            public DuplicatedInstallException(string dlcName) : base("Duplicated Installation " + dlcName)
            {
            }
        }
        
        /// <summary>
        /// Optional DLC names that ResumeBackgroundInstallations may download in the background;
        /// the set only grows, through RequestBackgroundDownload.
        /// </summary>
        private HashSet<string> RequestedDlcs = new HashSet<string>();
        
        public bool IsAutomaticDownloadEnabled { get; set; } = false;

        private enum InstallationState
        {
            Idle,
            Started,
            Paused
        }
        
        /// <summary>
        /// Ids are lowercased, so they match installation names only when those names are lowercase
        /// as well.
        /// </summary>
        public IEnumerable<string> MandatoryDlc =>
            DLCDataTable.Instance.Dependencies.Where(dlc => dlc.Priority == DLCPriority.Mandatory)
                .Select(dlc => dlc.Id.ToLower());

        public IEnumerable<string> OptionalDlc => DLCDataTable.Instance.Dependencies
            .Where(dlc => dlc.Priority == DLCPriority.Optional).Select(dlc => dlc.Id.ToLower());

        /// <summary>
        /// RunContinuationsAsynchronously keeps awaiting code from running inline inside the
        /// delegate callback that completes these sources.
        /// </summary>
        private TaskCompletionSource<bool> initializationCompletionSource =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Replaced by RetryToc, so code that awaits TocAvailable after a retry sees the new
        /// attempt rather than the earlier failure.
        /// </summary>
        private TaskCompletionSource<bool> tocAvailableCompletionSource =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Replaced each time UpdateToc starts a new check; it completes in OnTocIsUpToDate or
        /// faults in OnTocUpdateFailed.
        /// </summary>
        private TaskCompletionSource<bool> tocUpdateCompletionSource =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        [DebugAttribute("DLC")]
        public static bool EnableDLC { get; set; } = true;
        
        [DebugAttribute("DLC")]
        public static bool SimulateMobileConnection { get; set; } = false;

        /// <summary>
        /// Each subscription attaches its own handler to OnDlcMounted, and disposing the
        /// subscription detaches it.
        /// </summary>
        public IObservable<string> WhenDlcMounted =>
            Observable.FromEvent<string>(h => OnDlcMounted += h, h => OnDlcMounted -= h);

        public static DlcManager Instance => GameApplication.Instance.GetSystem<DlcManager>();

        public Task InitializationFinished => initializationCompletionSource.Task;
        public Task TocAvailable => tocAvailableCompletionSource.Task;

        /// <summary>
        /// Counts only installations that are running, not paused ones, so a queue paused for lack
        /// of Wi-Fi does not report as downloading.
        /// </summary>
        public bool IsDownloading => activeInstallations.Values.Where(i => i.IsActive && !i.IsPaused).Count() > 0;

        public event Action OnDownloadStateChanged;
        public event Action<string> OnDlcMounted;
        /// <summary>
        /// Private mount event used by TemplateRequired waiters; it fires before the public
        /// OnDlcMounted, and ClearMountHandlers drops every handler at once.
        /// </summary>
        private event Action<string> OnDlcMounted_Leaky;

        /// <summary>
        /// Maps a mounted asset name to the archive path that was added to GlfStream, so Unmount
        /// and ClearDLCsCheat can remove the same path.
        /// </summary>
        private Dictionary<string, string> mountedDLCs = new Dictionary<string, string>();
        private List<string> DLCMountHistory = new List<string>();

        public bool IsDlcMounted(string dlcName)
        {
            // With DLC disabled everything counts as mounted; otherwise the name "null" matches in
            // any case ("NULL" returns true), while other names must match a mountedDLCs key
            // exactly.
            return 
                EnableDLC == false || 
                dlcName != null && 
                (NullDlcName == dlcName.ToLower() || this.mountedDLCs.ContainsKey(dlcName));
        }
        /// <summary>
        /// True when at least one asset known to the asset manager is not yet installed; a null
        /// asset set counts as zero.
        /// </summary>
        public bool IsDownloadAvaiable =>
            EnableDLC && (assetManager.GetAssets(asset => asset.IsInstalled == false)?.Count() ?? 0) > 0;

        /// <summary>
        /// One installation per DLC name, from GetOrAddInstallation until Installation_OnFinished
        /// removes it.
        /// </summary>
        private Dictionary<string, Installation> activeInstallations = new Dictionary<string, Installation>();
        /// <summary>
        /// Installations driven by the background rules in OnUpdate; ForceInstallation takes one
        /// out and CancelInstallation puts it back.
        /// </summary>
        private HashSet<Installation> automaticInstallations = new HashSet<Installation>();
        private HashSet<string> cancelledInstallations = new HashSet<string>();
        private List<string> inactiveInstallations = new List<string>();
        /// <summary>
        /// Tracks which installations this manager has started or paused, so
        /// PauseBackgroundInstallations pauses only those it started and not ones that are still
        /// Idle.
        /// </summary>
        private Dictionary<Installation, InstallationState> installationState = new Dictionary<Installation, InstallationState>();

        public List<Installation> ActiveInstallations => activeInstallations.Values.ToList();

        public bool IsInstallationActive(string dlcName) => activeInstallations.ContainsKey(dlcName);
        public bool IsInstallationCancelled(string dlcName) => cancelledInstallations.Contains(dlcName);

        private Task TocUpdateFinished => tocUpdateCompletionSource.Task;

        /// <summary>
        /// A paused installation is resumed and an inactive one is started; one that is already
        /// running is left alone.
        /// </summary>
        private void ContinueInstallation(Installation installation)
        {
            if (installation.IsPaused)
            {
                installation.Resume();
            }
            else if (!installation.IsActive)
            {
                installation.Start();
            }
        }

        /// <summary>
        /// Returns null and does nothing when the name is empty or no installation exists for it,
        /// for example after the DLC has finished installing.
        /// </summary>
        public Installation ForceInstallation(string dlcName)
        {
            Installation installation = null;
            if (!string.IsNullOrEmpty(dlcName))
            {
                if (activeInstallations.TryGetValue(dlcName, out installation))
                {
                    // Leaving the automatic set keeps OnUpdate from pausing this download when
                    // Wi-Fi is lost.
                    automaticInstallations.Remove(installation);

                    ContinueInstallation(installation);
                    installationState[installation] = InstallationState.Started;
                    // Priority 5 here against 0 in CancelInstallation moves a forced download
                    // ahead of background ones.
                    installation.SetDownloadPriority(5.0f);
                }
            }
            return installation;
        }

        public void ForceInstallation(Installation installation)
        {
            // A faulted TOC update also counts as completed, so only a missing or still-running
            // check makes this throw.
            if (!tocUpdateCompletionSource.Task.IsCompleted)
            {
                throw new DlcDownloadFailedException();
            }
            else
            {
                // An installation that is not in the dictionary yields a null key, and the string
                // overload then returns without doing anything.
                string dlcName = activeInstallations.SingleOrDefault(kv => kv.Value == installation).Key;
                ForceInstallation(dlcName);
            }
        }

        /// <summary>
        /// The installation is not stopped; it goes back to the background queue at priority 0,
        /// where OnUpdate decides whether it runs.
        /// </summary>
        private void CancelInstallation(string dlcName)
        {
            if (!String.IsNullOrEmpty(dlcName))
            {
                Installation installation;
                activeInstallations.TryGetValue(dlcName, out installation);
                if (installation != null)
                {
                    automaticInstallations.Add(installation);
                    installation.SetDownloadPriority(0.0f);
                }
            }
        }

        public void CancelInstallation(Installation installation)
        {
            string dlcName = activeInstallations.SingleOrDefault(kv => kv.Value == installation).Key;
            CancelInstallation(dlcName);
        }

        /// <summary>
        /// Selects assets by exact name with FIFO scheduling; a new installation starts Idle,
        /// belongs to the automatic set, and is not started here.
        /// </summary>
        public Installation GetOrAddInstallation(string dlcName)
        {
            Installation installation;
            if (!activeInstallations.TryGetValue(dlcName, out installation))
            {
                AssetSelector selector = (s => s.Name == dlcName);
                installation = assetManager.CreateInstallation(SchedulingPolicy.Fifo, selector,
                    new DLCInstallationStrategy(this));
                installationState[installation] = InstallationState.Idle;
                installation.OnStarted += Installation_OnStarted;
                installation.OnProgress += Installation_OnProgress;
                installation.OnFinished += Installation_OnFinished;
                activeInstallations.Add(dlcName, installation);
                automaticInstallations.Add(installation);
            }
            return installation;
        }

        private void Installation_OnStarted(object sender, Installation.StartedEventData e)
        {
            if (sender is Installation installation)
            {
                // The handler detaches itself, so the state change is reported once per
                // installation.
                installation.OnStarted -= Installation_OnStarted;
                OnDownloadStateChanged?.Invoke();
                installationState[installation] = InstallationState.Started;
            }
        }

        private void Installation_OnProgress(object sender, Installation.ProgressEventData e)
        {
            if (sender is Installation installation)
            {
                // The selector matches assets by name, so the first asset's name serves as the DLC
                // key.
                var assets = installation.GetAssets();
                string dlcName = assets.FirstOrDefault()?.Name;
                if (!String.IsNullOrEmpty(dlcName))
                {
                    // The stored value is later added to byte totals in GetGlobalDownloadProgress.
                    progresses[dlcName] = e.Progress.DownloadProgress.CurrentValue;
                }
            }
        }

        private void Installation_OnFinished(object sender, Installation.FinishedEventData e)
        {
            if (sender is Installation installation)
            {
                // The name is looked up before the entry is removed further down, since it is
                // needed for tracking and for requeueing.
                string dlcName = GetActiveInstallationName(installation);
                installation.OnProgress -= Installation_OnProgress;
                installation.OnFinished -= Installation_OnFinished;
                // Mounting and tracking happen only when the context reports the content as
                // installed; a user cancel is instead remembered in cancelledInstallations.
                if (!e.IsCancelled && e.Context.IsInstalled)
                {
                    if (e.IsSucceeded)
                    {
                        MountContext(e.Context);
                    }

                    Track(GetTrackingName(dlcName), e.Result, automaticInstallations.Contains(installation));
                }
                else
                {
                    if (e.CancellationReason == CancellationReason.User)
                    {
                        cancelledInstallations.Add(dlcName);
                    }
                }
                activeInstallations.Remove(dlcName);
                // Remove reports whether this was a background installation, which decides below
                // whether the retry is forced.
                bool isAutomaticInstallation = automaticInstallations.Remove(installation);
                installationState.Remove(installation);
                // When the content did not install, a fresh installation replaces the finished
                // one, and its name is queued so ReactivateInstallations starts it once a network
                // is available.
                if (!e.Context.IsInstalled)
                {
                    Installation newInstallation = GetOrAddInstallation(dlcName);
                    inactiveInstallations.Add(dlcName);
                    // A download the user forced is forced again, which throws
                    // DlcDownloadFailedException if no TOC check has completed.
                    if (!isAutomaticInstallation)
                    {
                        ForceInstallation(newInstallation);
                    }
                }
                
                OnDownloadStateChanged?.Invoke();
            }
        }

        private string GetActiveInstallationName(Installation installation)
        {
            string dlcName = activeInstallations.FirstOrDefault(kv => kv.Value == installation).Key;

            return dlcName;
        }

        /// <summary>
        /// Assets that are already mounted are skipped, which also keeps MountAsset from adding a
        /// duplicate key.
        /// </summary>
        private void MountContext(AssetSet context)
        {
            foreach (Asset asset in context)
            {
                if(mountedDLCs.ContainsKey(asset.Name))
                    continue;
                
                // During gameplay, mounting waits for the next scene load and is posted to the
                // world context, so archives are not swapped while a scene is running.
                if (GameApplication.Instance.World.PlayMode == PlayMode.Game)
                {
                    // Will mount once the next scene has loaded
                    GameApplication.Instance.World.LoadedScene += Game_LoadedScene;
                }
                else MountAsset(asset);//Mount by Default

                // Each loop pass captures its own asset, and the handler detaches itself after one
                // scene load.
                void Game_LoadedScene(object sender, World.LoadingEventArgs e)
                {
                    GameApplication.Instance.World.LoadedScene -= Game_LoadedScene;
                    GameApplication.Instance.World.Context.Post(() => MountAsset(asset));
                }
            }
        }

        /// <summary>
        /// Unmount needs the asset to be mounted already, because it indexes mountedDLCs directly.
        /// </summary>
        public void RemountAsset(Asset asset)
        {
            Unmount(asset.Name);
            MountAsset(asset);
        }

        private void MountAsset(Asset asset)
        {
            // The archive path is added before InvalidateExistsCache, so later existence checks
            // can find files inside the new archive.
            GlfStream.AddZipPath(asset.InstalledFilePath);
            mountedDLCs.Add(asset.Name, asset.InstalledFilePath);
            GlfStream.InvalidateExistsCache();

            // Templates that report an error are released from the manager, so templates that
            // failed before this archive was mounted are not kept in their failed state.
            foreach (TObject t in TemplateManager.Default.Templates.ToList())
            {
                if (t.GetError() != TemplateError.NoErrors)
                {
                    TemplateManager.Default.ReleaseTemplate(t);
                }
            }

            // The full list of mounted file names is sent to Crashlytics as a custom key, so crash
            // reports show which archives were mounted.
            DLCMountHistory.Add(asset.FileName);
            FirebaseCrashlytics.Instance.SetCustomKey("DLC mount history", string.Join(",", DLCMountHistory));

            OnDlcMounted_Leaky?.Invoke(asset.Name);
            OnDlcMounted?.Invoke(asset.Name);
        }

        private void Unmount(string assetName)
        {
            // Throws KeyNotFoundException if the asset is not mounted.
            string path = mountedDLCs[assetName];
            GlfStream.RemoveZipPath(path);
            mountedDLCs.Remove(assetName);
            GlfStream.InvalidateExistsCache();
        }

        /// <summary>
        /// Drops every TemplateRequired waiter at once, including handlers that would otherwise
        /// stay attached.
        /// </summary>
        public void ClearMountHandlers()
        {
            OnDlcMounted_Leaky = null;
        }

        /// <summary>
        /// Unlike MountContext, this does not skip assets that are already mounted.
        /// </summary>
        private void MountInstalledAssets()
        {
            AssetSet assets = assetManager.GetAssets(asset => asset.IsInstalled);
            foreach (var asset in assets)
            {
                MountAsset(asset);
            }
        }

        /// <summary>
        /// Only registers the installations; they stay Idle until OnUpdate or ForceInstallation
        /// starts them.
        /// </summary>
        private void AddUninstalledAssetsToQueue()
        {
            AssetSet assets = assetManager.GetAssets(asset => !asset.IsInstalled);
            foreach (var asset in assets)
            {
                Installation installation = GetOrAddInstallation(asset.Name);
            }
        }

        public void RetryToc()
        {
            tocAvailableCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            DownloadToc();
        }

        /// <summary>
        /// While a check is already running, callers share the same pending task instead of
        /// starting a second check.
        /// </summary>
        public Task UpdateToc()
        {
            if (EnableDLC)
            {
                if (!this.assetManager.IsCheckingUpdate())
                {
                    tocUpdateCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    this.assetManager.CheckUpdate();
                }
                return tocUpdateCompletionSource.Task;
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        [DebugAttribute("DLC")]
        public static void ClearDLCs()
        {
            Instance.ClearDLCsCheat();
        }
        
        public void ClearDLCsCheat()
        {
            foreach (string path in this.mountedDLCs.Values)
            {
                GlfStream.RemoveZipPath(path);
            }
            this.mountedDLCs.Clear();
            assetManager.Terminate();

            // Deleting the folder waits on a separate task, which yields until the asset manager
            // has terminated.
            Task tsk = new Task(() =>
            {
                while (!assetManager.IsTerminated())
                {
                    Thread.Yield();
                }
                Directory.Delete(GetDLCRootFolder(), true);
            });
            tsk.Start();
        }

        /// <summary>
        /// Installed assets count in full and others count their last reported progress; for
        /// example, 100 installed bytes plus 50 of 300 bytes gives 150/400 = 0.375, and no assets
        /// gives 0.
        /// </summary>
        public float GetGlobalDownloadProgress()
        {
            ulong totalSize = 0UL;
            ulong downloadedSize = 0UL;
            var assets = this.assetManager.GetAssets((a) => true);
            foreach (Asset a in assets)
            {
                totalSize += a.SizeInBytes;
                if (a.IsInstalled)
                {
                    downloadedSize += a.SizeInBytes;
                }
                else if (progresses.TryGetValue(a.Name, out var progress))
                {
                    downloadedSize += progress;
                }
            }

            float result = totalSize > 0
                ? (float) downloadedSize / totalSize
                : 0f;
            return result;
        }
        
        public List<Asset> GetInstalledDlcs()
        {
            return assetManager.GetAssets(a => a.IsInstalled).ToList();
        }
        
        /// <summary>
        /// Builds diagnostic lines; the letters stand for the installation's IsActive, IsCancelled,
        /// IsFinished and IsPaused flags.
        /// </summary>
        public IEnumerable<string> GetDLCStatusText()
        {
            var assets = assetManager.GetAssets((a) => true);
            foreach (Asset asset in assets)
            {
                if (asset.IsInstalled)
                {
                    yield return $"{asset.FileName} - Installed";
                }
                else if (activeInstallations.TryGetValue(asset.Name, out var installation))
                {
                    yield return $"{asset.FileName} - A:{installation.IsActive} C:{installation.IsCancelled} F:{installation.IsFinished} P:{installation.IsPaused}";
                }
                else
                {
                    yield return $"{asset.FileName} - Unknown";
                }
            }
        }

        /// <summary>
        /// Parent of the installed and temp folders, and the folder that ClearDLCsCheat deletes.
        /// </summary>
        private static string GetDLCRootFolder()
        {
            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            string dlcFolder = System.IO.Path.Combine(captainPlanet.GetDownloadDirectory(), "dlc");
            return dlcFolder;
        }

        private Manhattan.AssetManager assetManager;
        private bool isInited;

        void ISystem.OnCreate()
        {
            this.isInited = false;
            this.assetManager = new Manhattan.AssetManager(new DLCAssetManagerStrategy(this));
            Init();
        }

        /// <summary>
        /// The isInited flag keeps initialization to one run; with DLC disabled, both public tasks
        /// complete at once so awaiting code does not block.
        /// </summary>
        private void Init()
        {
            if (!this.isInited)
            {
                this.isInited = true;
                if (EnableDLC)
                {
                    this.assetManager.Initialize(new Settings()
                    {
                        Prefix = Settings.ManhattanPrefix.PromocodeBased,
                        Platform = GetPlatform(),
                        ClientId = GameApplication.Instance.Defs.ClientID,
                        InstallationFolder = System.IO.Path.Combine(GetDLCRootFolder(), "installed"),
                        TempFolder = System.IO.Path.Combine(GetDLCRootFolder(), "temp"),
                        GameVersion = GameApplication.Instance.Defs.ClientID_Version,
                        Profile = "default",
                        ThreadPoolConfiguration = ThreadPoolConfiguration.Medium(),
                        DecompressionConfiguration = DecompressionConfiguration.High()
                    });
                }
                else
                {
                    tocAvailableCompletionSource.TrySetResult(true);
                    initializationCompletionSource.TrySetResult(true);
                }
            }
        }

        /// <summary>
        /// Android and UWP have their own names, and every other platform is reported as "ios".
        /// </summary>
        private string GetPlatform()
        {
            switch (PlatformInfo.CurrentPlatform)
            {
                case PlatformInfo.PlatformType.Android:
                    return "android";
                case PlatformInfo.PlatformType.UWP:
                    return "uwp";
                default:
                    return "ios";
            }
        }

        void ISystem.OnDestroy()
        {
            assetManager?.Dispose();
            assetManager = null;
        }

        /// <summary>
        /// Does nothing while CaptainPlanet has no Pandora URL, which is why OnInitializationOk
        /// calls this again after Gaia initializes; a failed check faults TocAvailable.
        /// </summary>
        private void DownloadToc()
        {
            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            if (!String.IsNullOrEmpty(captainPlanet.PandoraURL))
            {
                assetManager.UpdatePandoraURL(captainPlanet.PandoraURL);
                var updateTask = UpdateToc();
                updateTask.ContinueWith(
                    t => { tocAvailableCompletionSource.TrySetException(new TocDownloadFailedException()); },
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        void IDLCAssetManagerDelagete.OnInitializationOk()
        {
            initializationCompletionSource.TrySetResult(true);

            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();

            // Detaches itself, so the retry runs only on the first Gaia initialization after this
            // point.
            void GaiaInitialized(CaptainPlanet.ConnectionStatus configStatus, string banMessage)
            {
                captainPlanet.OnGaiaInitialized -= GaiaInitialized;

                DownloadToc();
            }

            captainPlanet.OnGaiaInitialized += GaiaInitialized;

            DownloadToc();

            // A non-zero version lets archives already on disk be mounted now, without waiting for
            // the TOC check.
            if (assetManager.GetVersion() != 0)
            {
                MountInstalledAssets();
            }
        }

        /// <summary>
        /// The initialization task completes with false rather than faulting, while TocAvailable
        /// faults, so code awaiting the TOC sees the failure.
        /// </summary>
        void IDLCAssetManagerDelagete.OnInitializationFailed(Result result)
        {
            Track(GameTrackingComponent.DlcAssetName.INIT, result);
            initializationCompletionSource.TrySetResult(false);
            tocAvailableCompletionSource.TrySetException(new InitializationFailedException());
        }

        void IDLCAssetManagerDelagete.OnTocUpdateAvailable(UpdateContext updateContext)
        {
            updateContext.SwitchTo();
        }

        /// <summary>
        /// Mounting here covers the case where no earlier version existed, which OnInitializationOk
        /// skips because the version was zero.
        /// </summary>
        void IDLCAssetManagerDelagete.OnTocIsUpToDate(SwitchedToUpdateContext updateContext)
        {
            if (updateContext != null)
            {
                if (updateContext.PreviousVersion == 0)
                {
                    MountInstalledAssets();
                    updateContext.CleanUp();
                }
            }
            AddUninstalledAssetsToQueue();

            tocAvailableCompletionSource.TrySetResult(true);
            // SetResult throws if this source has already completed.
            tocUpdateCompletionSource.SetResult(true);

            Track(GameTrackingComponent.DlcAssetName.TOC);
        }

        void IDLCAssetManagerDelagete.OnTocUpdateFailed(Result result)
        {
            tocUpdateCompletionSource.TrySetException(new TocDownloadFailedException());
            Track(GameTrackingComponent.DlcAssetName.TOC, result);
        }

        /// <summary>
        /// The asset manager is pumped every frame, but installation rules apply only once
        /// TocAvailable has completed, whether it succeeded or failed.
        /// </summary>
        void ISystem.OnUpdate(double dt)
        {
            assetManager?.Update();

            if (!TocAvailable.IsCompleted)
            {
                return;
            }
            
            bool somethingChanged = false;

            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            // Background downloads run only when automatic download is enabled and real Wi-Fi is
            // available; the debug mobile flag and every other case pause them.
            if(IsAutomaticDownloadEnabled)
            {
                if (captainPlanet.IsWifiAvailable && !SimulateMobileConnection)
                {
                    somethingChanged = ResumeBackgroundInstallations();
                }
                else
                {
                    somethingChanged = PauseBackgroundInstallations();
                }
            }
            else
            {
                somethingChanged = PauseBackgroundInstallations();
            }
            
            // Retries of failed installations need any network, not only Wi-Fi.
            if (captainPlanet.IsNetworkAvailable)
            {
                somethingChanged |= ReactivateInstallations();
            }

            if (somethingChanged)
            {
                OnDownloadStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Restarts paused or inactive background installations for requested DLC and for any DLC
        /// not listed as optional, which covers mandatory and unlisted names.
        /// </summary>
        private bool ResumeBackgroundInstallations()
        {
            bool result = false;

            IEnumerable<Installation> cancelledInstallations =
                automaticInstallations.Where(i => i.IsPaused || !i.IsActive);

            foreach (Installation installation in cancelledInstallations)
            {
                var assets = installation.GetAssets();
                string dlcName = assets.FirstOrDefault()?.Name;
                
                if (RequestedDlcs.Contains(dlcName) || !OptionalDlc.Contains(dlcName))
                {
                    ContinueInstallation(installation);
                    installationState[installation] = InstallationState.Started;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts a fresh installation for every name queued by Installation_OnFinished and then
        /// empties the queue; the result stays false.
        /// </summary>
        private bool ReactivateInstallations()
        {
            bool result = false;
            foreach (var dlcName in inactiveInstallations)
            {
                Installation installation = GetOrAddInstallation(dlcName);
                installation.Start();
            }

            inactiveInstallations.Clear();
            return result;
        }

        /// <summary>
        /// Installations that are still Idle or already marked Paused are skipped, so each one is
        /// paused once per Started state.
        /// </summary>
        private bool PauseBackgroundInstallations()
        {
            bool result = false;
            var activeInstallations = automaticInstallations.Where(i => !i.IsPaused);
            foreach (Installation installation in activeInstallations)
            {
                if (installationState.TryGetValue(installation, out var state))
                {
                    if (state == InstallationState.Started)
                    {
                        installation.Pause();
                        installationState[installation] = InstallationState.Paused;
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Last reported download progress per DLC name, written by Installation_OnProgress and
        /// read by GetGlobalDownloadProgress.
        /// </summary>
        private Dictionary<string, ulong> progresses = new Dictionary<string, ulong>();

        private void Track(GameTrackingComponent.DlcAssetName name, Result result = null, bool isBackgroundDownload = true)
        {
            JObject crm = GameApplication.Instance.GetSystem<CaptainPlanet>().CrmGameConfig;

            string message = "";
            // Error text is sent only when a result exists and the CRM config turns on
            // EnableDLCErrorTracking; otherwise the message is empty.
            if (result != null && crm != null && crm.SafeGetBool("EnableDLCErrorTracking", false))
            {
                message = result.Description + result.InnerResult?.Description;
            }
             
            // With no result the code is 0; a background download is reported as AUTOMATIC and a
            // forced one as MANUAL.
            GameApplication.Instance.World.GetGlobalComponent<GameTrackingComponent>()
                .DlcEvent((int) assetManager.GetVersion(),
                    result?.Code.ToInt() ?? 0,
                    message,
                    name,
                    isBackgroundDownload
                        ? GameTrackingComponent.DlcTrigger.AUTOMATIC
                        : GameTrackingComponent.DlcTrigger.MANUAL);
        }

        private GameTrackingComponent.DlcAssetName GetTrackingName(string assetName)
        {
            // The asset name is uppercased and parsed as an enum member; any name that does not
            // match falls back to DLCUNKNOWN.
            if (Enum.TryParse(assetName.ToUpper(), out GameTrackingComponent.DlcAssetName result))
            {
                return result;
            }
            else
            {
                return GameTrackingComponent.DlcAssetName.DLCUNKNOWN;
            }
        }

        /// <summary>
        /// Starts a download for each mandatory DLC that is not mounted; the task completes when
        /// all of them finish and faults if any download fails.
        /// </summary>
        public Task DownloadMandatoryDlc(bool remount)
        {
            return Task.WhenAll(MandatoryDlc.Select(dlcName =>
            {
                if (!IsDlcMounted(dlcName))
                {
                    return Download(dlcName);
                }
                else
                {
                    return Task.CompletedTask;
                }
            }));
        }

        /// <summary>
        /// Creates installations for names that lack one, so the popup always receives one entry
        /// per name.
        /// </summary>
        public void ShowDLCPopup(params string[] assetNames)
        {
            var installations = new List<Installation>();
            foreach (string assetName in assetNames)
            {
                installations.Add(GetOrAddInstallation(assetName));
            }

            GameApplication.Instance.World.GetGlobalComponent<EventManager>().UI_ShowDLCPopup?.Invoke(installations);
        }

        public void ShowDownloadAllPopup()
        {
            if (ActiveInstallations.Any())
            {
                GameApplication.Instance.World.GetGlobalComponent<EventManager>().UI_ShowDLCPopup?.Invoke(ActiveInstallations);
            }
        }

        /// <summary>
        /// Awaits the TOC first, then returns without waiting when no installation exists for the
        /// name, or when it is already mounted and no remount was asked for.
        /// </summary>
        public async Task Download(string dlcName, bool remount = false)
        {
            if (EnableDLC)
            {
                await TocAvailable;
                Installation installation = ForceInstallation(dlcName);
                if (installation != null && (!IsDlcMounted(dlcName) || remount))
                {
                    TaskCompletionSource<bool> completionSource =
                        new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                    // The handler detaches itself after one finish; a failure faults the task, and
                    // a success with remount reloads each asset that is already mounted.
                    void Handler(object sender, Installation.FinishedEventData e)
                    {
                        installation.OnFinished -= Handler;
                        if (e.IsFailed)
                        {
                            completionSource.TrySetException(new DlcDownloadFailedException());
                        }
                        else if (e.IsSucceeded && remount)
                        {
                            foreach (Asset asset in e.Context)
                            {
                                if (mountedDLCs.ContainsKey(asset.Name))
                                {
                                    RemountAsset(asset);
                                }
                            }
                        }
                        
                        completionSource.TrySetResult(e.IsSucceeded);
                    }
                    installation.OnFinished += Handler;
                    await completionSource.Task;
                }
            }
        }

        public void RequestBackgroundDownload(params string[] dlcNames)
        {
            foreach (var dlc in dlcNames)
            {
                this.RequestedDlcs.Add(dlc);
            }
        }

        /// <summary>
        /// Looks only at the first item that parses as a character or an inventory item; a
        /// character yields the DLC for its mesh, and an inventory item yields nothing.
        /// </summary>
        public IEnumerable<string> GetMissingDlcForIapItem(IapStoreItem iapItem)
        {
            var rewardFacade = GameApplication.Instance.World.GetGlobalComponent<RewardFacade>();
            IEnumerable<string> items = iapItem.HasBundleItems ? iapItem.BundleItems.Select(i => i.Item) : iapItem.ItemType.Yield();

            foreach (string item in items)
            {
                switch (rewardFacade.Parse(item))
                {
                    case CharacterData characterData:
                        return GetMissingDlcForTemplate(characterData.Mesh);
                    case IInventoryItem _:
                        return Enumerable.Empty<string>();
                }
            }

            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetMissingDlcForTemplate(params string[] templates)
        {
            IEnumerable<string> missingDlc =
                GetMissingDlcWithDependencies(templates.Select(t =>
                {
                    IsTemplateInstalled(t, out var dlcName);
                    return dlcName;
                }).ToArray());
            return missingDlc;
        }

        /// <summary>
        /// Adds only direct dependencies: for example "a" with dependencies ["b","c"] plus "b"
        /// gives a,b,c,b, then a,b,c after Distinct, minus any that are mounted.
        /// </summary>
        public IEnumerable<string> GetMissingDlcWithDependencies(params string[] dlcNames)
        {
            List<string> allMandatoryDlc = new List<string>();

            foreach (string dlcName in dlcNames)
            {
                if (!string.IsNullOrEmpty(dlcName))
                {
                    allMandatoryDlc.Add(dlcName);
                    allMandatoryDlc.AddRange(DLCDataTable.Instance.Dependencies.FirstOrDefault(dep => dep.Id == dlcName)?.Dependencies ?? Enumerable.Empty<string>());
                }
            }

            return allMandatoryDlc.Distinct().Where(dlcName => !IsDlcMounted(dlcName));
        }
        
        public Task TemplateRequired(string template, CancellationToken cancellationToken = default)
            => TemplateRequired(template, null, cancellationToken);

        /// <summary>
        /// Waits only for the content to be mounted and does not start a download; cancellation
        /// surfaces as a canceled task.
        /// </summary>
        public async Task TemplateRequired(string template, Action<string> onPlaceholderUsed, CancellationToken cancellationToken = default)
        {
            await InitializationFinished;
            cancellationToken.ThrowIfCancellationRequested();

            if (DLCDataTable.Instance.Templates.TryGetValue(template, out var dlcData))
            {
                if (!IsDlcMounted(dlcData.RequiredDLC))
                {
                    onPlaceholderUsed?.Invoke(dlcData.Placeholder);

                    TaskCompletionSource<bool> promise = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                    void Handler(string mountedDlcName)
                    {
                        if (dlcData.RequiredDLC == mountedDlcName)
                            promise.TrySetResult(true);
                    }
                    // The handler is attached before awaiting and detached in finally, whether the
                    // wait ends by mount or by cancellation.
                    OnDlcMounted_Leaky += Handler;
                    var cancellation = cancellationToken.Register(() => promise.TrySetCanceled());
                    try
                    {
                        await promise.Task;
                    }
                    finally
                    {
                        OnDlcMounted_Leaky -= Handler;
                        cancellation.Dispose();
                    }
                }
            }
        }

        [Obsolete("Callback based TemplateRequireds are dangerous! Use Task-returning overloads")]
        public void TemplateRequired(string template, Action<string, bool, CancellationToken> callback)
            => TemplateRequired(template, CancellationToken.None, callback);

        [Obsolete("Callback based TemplateRequireds are dangerous! Use Task-returning overloads")]
        public async void TemplateRequired(string template, CancellationToken cancellationToken, Action<string, bool, CancellationToken> callback)
        {
            await InitializationFinished;
            if (DLCDataTable.Instance.Templates.TryGetValue(template, out var dlcData) && !IsDlcMounted(dlcData.RequiredDLC))
            {
                CancellationTokenSource placeholderCancellationSource =
                    CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                // ProxyCallback stays attached until ClearMountHandlers runs, so it fires on every
                // later mount but acts only on the matching name.
                OnDlcMounted_Leaky += ProxyCallback;

                callback.Invoke(dlcData.Placeholder, true, placeholderCancellationSource.Token);

                void ProxyCallback(string mountedDlcName)
                {
                    if (dlcData.RequiredDLC == mountedDlcName)
                    {
                        placeholderCancellationSource.Cancel();
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            try
                            {
                                callback.Invoke(template, false, cancellationToken);
                            }
                            catch (OperationCanceledException)
                            {
                            }
                        }
                    }
                }
            }
            else
            {
                callback.Invoke(template, false, cancellationToken);
            }
        }

        /// <summary>
        /// Templates missing from the data table count as installed and leave dlcName null.
        /// </summary>
        public bool IsTemplateInstalled(string template, out string dlcName)
        {
            dlcName = null;
            if (DLCDataTable.Instance.Templates.TryGetValue(template, out var data))
            {
                dlcName = data.RequiredDLC;
                return IsDlcMounted(data.RequiredDLC);
            }
            else
            {
                return true;
            }
        }
        
    }
}
