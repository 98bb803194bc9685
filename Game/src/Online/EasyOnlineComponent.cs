/*
 * Connects the game client to its online game server and tracks the connection state. It waits for
 * the CaptainPlanet system to initialise, which supplies a federation or Pandora URL. It then
 * obtains a room over HTTP and runs a JSON handshake on a GameSocket, or logs straight in to a
 * local server. Once the message dispatcher has registered its messages it sends LOGIN_START, and
 * the server's reply flips the state to online. ConnectionStatus is worked out from a handful of
 * shared flags that Connect, GoOffline and the message handlers set. All HTTP goes through one
 * HttpClient whose FedDelegator handler retries, re-authorises and races IPv6 against IPv4.
 */
using Game.Components;
using Game.Levels;
using Game.Scripts;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Ixtarex.CaptainPlanet.CaptainPlanet;
using CaptainPlanet = Ixtarex.CaptainPlanet;

namespace Game.Online
{
    /// <summary>
    /// The lifecycle runs in this order. OnCreate fetches the tracker. OnStart hooks the
    /// CaptainPlanet events and starts its initialisation. OnUpdate drives the reconnect back-off
    /// and runs queued work. OnStop removes the same hooks, and OnDestroy disposes the socket.
    /// </summary>
    [Component("Online/Easy Online")]
    public class EasyOnlineComponent : Ixtarex.Engine.Component
    {
        //only usable to lie to ourselves with fake internet connection problems
        [DebugAttribute("Online")]
        public static bool HasInternet { get; set; } = true;
        [DebugAttribute("Online")]
        public static bool SpamUpdate { get; set; } = false;

        /// <summary>
        /// Filled from CaptainPlanet.PandoraURL when full initialisation finishes. It is used for
        /// login only when useHolos is false, and by LocateService whenever federationUrl is empty.
        /// </summary>
        public string PandoraUrl { get; private set; }

        [TemplateIgnore(true)]
        public string Credential
        {
            get
            {
                // OverrideCredential wins whenever it holds text. Because it has a non-empty
                // default, the anonymous credential from CaptainPlanet is used only after the
                // override is cleared.
                return string.IsNullOrEmpty(OverrideCredential)
                    ? GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().AnonymousCredential
                    : OverrideCredential;
            }
        }

        public event Action<EConnectionStatus> OnConnectionStatusChanged;
        public event Action OnDesynced;
        public event EventHandler CanApplyHestiaConfigChanged;

        /// <summary>
        /// Each subscriber attaches to OnConnectionStatusChanged and detaches on dispose. It only
        /// sees the explicit Invoke calls in this class, not every change of the computed
        /// ConnectionStatus.
        /// </summary>
        public IObservable<EConnectionStatus> WhenConnectionStatusChanged => Observable.FromEvent<EConnectionStatus>(h => OnConnectionStatusChanged += h, h => OnConnectionStatusChanged -= h);

        /// <summary>
        /// With no socket this falls back to the local UTC epoch, so callers always get a value
        /// even while offline.
        /// </summary>
        public long ServerTime => socket?.ServerTime ?? DateTime.UtcNow.ToEpoch();
        public long ServerTimeOffset => socket?.ServerTimeOffset ?? 0;
        private string SessionIDPath => GlfStream.SavePath + "/SID.txt";

        /// <summary>
        /// The timeout field is copied into every FederationRequestAsync as its per-attempt limit.
        /// This reports true only while timeout equals longTimeout, and setting false restores
        /// shortTimeout.
        /// </summary>
        [TemplateIgnore(true)]
        public bool LongTimeout
        {
            get
            {
                return timeout == longTimeout;
            }
            set
            {
                if (value)
                {
                    timeout = longTimeout;
                }
                else
                {
                    timeout = shortTimeout;
                }
            }
        }

        /// <summary>
        /// Set from the "tags" array of each dispatched Hestia config, joined with CRLF. A config
        /// without tags gives an empty string.
        /// </summary>
        [TemplateIgnore(true)]
        public string ActiveCampaignTags { get; private set; }

        /// <summary>
        /// The checks run in priority order. A pending conflict question beats everything, then a
        /// sync key, the loading phase and plain connecting. ONLINE needs connecting to be false,
        /// so a connected socket still reads CONNECTING until HandleLoginStatus clears the flag.
        /// For example, connecting with userSyncKey 7 gives STANDBY even when serverLoadingPhase is
        /// also true.
        /// </summary>
        public EConnectionStatus ConnectionStatus
        {
            get
            {
                if (pendingConflictQuestion != null)
                {
                    return EConnectionStatus.CONFLICT;
                }
                else if (connecting && userSyncKey != 0)
                {
                    //we're back online so we can update our data
                    return EConnectionStatus.STANDBY;
                }
                else if (connecting && serverLoadingPhase)
                {
                    return EConnectionStatus.LOADING;
                }
                else if (connecting)
                {
                    return EConnectionStatus.CONNECTING;
                }
                else if (socket != null && socket.Connected)
                {
                    return EConnectionStatus.ONLINE;
                }
                else
                {
                    return EConnectionStatus.OFFLINE;
                }
            }
        }

        /// <summary>
        /// This is the remaining back-off, and it goes negative once the threshold has passed. With
        /// the default threshold of 300 and a last attempt 320 units ago, it returns -20. It is
        /// computed whenever the status is not ONLINE, including while an attempt is running.
        /// </summary>
        public long SecUntilNextReconnect
        {
            get
            {
                if (ConnectionStatus == EConnectionStatus.ONLINE)
                    return 0;

                var currTime = DateTime.UtcNow.ToEpoch();
                return GetReconnectThreshold() - (currTime - lastConnectionAttempt);
            }
        }

        /// <summary>
        /// The HTTP probe runs even when the status is not ONLINE, so this always costs a request
        /// of up to about five seconds.
        /// </summary>
        public async Task<bool> IsOnlineWithAvailableInternetAsync()
        {
            var isOnline = ConnectionStatus == EConnectionStatus.ONLINE;
            var isInternetAvailable = await IsInternetAvailable();
            return isOnline && isInternetAvailable;
        }

        /// <summary>
        /// Reading the diagnostics first switches the socket to SlowRead as a side effect, so
        /// calling this changes how the socket reads.
        /// </summary>
        public string GetSocketStatusString()
        {
            if (socket == null)
            {
                return "NO SOCKET";
            }
            else
            {
                socket.SlowRead = true;
                return $"Receive: [{socket.ReceiveState}]{socket.LastReceiveStarted} - {socket.LastReceivePassed} \nSend: [{socket.SendState}]{socket.LastSentMessageStarted} - {socket.LastSentMessagePassed} \nLastMessage: {socket.LastArrivedMessageTimeLocal}\nLastReadSize: {socket.LastReadSize}";
            }
        }

        /// <summary>
        /// Empty at the start of each Connect and "SUCCESS" after a good login. Otherwise it holds
        /// the failure text built by Connect, HandleAnubisResponse or HandleLoginStatus.
        /// </summary>
        public string LastConnectionError { get; private set; } = "";

        public bool CaptainPlanetInitialized { get; private set; } = false;

        /// <summary>
        /// Null until full CaptainPlanet initialisation reports a status.
        /// </summary>
        public ConnectionStatus? ConfigStatus { get; private set; } = null;

        /// <summary>
        /// Its name matches the string in the VisibleIf and VisibleIfNot attributes on the editor
        /// Connect and Disconnect verbs.
        /// </summary>
        private bool Online => ConnectionStatus == EConnectionStatus.ONLINE;

        /// <summary>
        /// Returns whichever task is current. The constructor pre-completes one with false and each
        /// Connect swaps in a new one, so a caller that fetched the task before an attempt began
        /// sees false rather than that attempt's result.
        /// </summary>
        public Task<bool> AwaitForConnection()
        {
            return connectedTask.Task;
        }

        /// <summary>
        /// Completes once, after full initialisation, with true only for a Success status. It is
        /// never replaced, so later re-initialisations do not affect it.
        /// </summary>
        public Task<bool> AwaitForCaptainPlanet()
        {
            return captainPlanetTask.Task;
        }

        /// <summary>
        /// Stays false until EnableConnection is called or HandleInitMessage finds no age gate is
        /// needed. While false, CheckConnection and OnUpdate never start an attempt.
        /// </summary>
        private bool enableConnection = false;
        /// <summary>
        /// connecting covers a whole attempt, from Connect until the login result or GoOffline.
        /// serverLoadingPhase is set after the online-switch ack. properlyOffline is true only once
        /// GoOffline has finished, so it blocks a second attempt while one is under way.
        /// </summary>
        private bool connecting = false, serverLoadingPhase = false, properlyOffline = true;
        /// <summary>
        /// Set at the start of every Connect and on each disconnect, in the units of ToEpoch. The
        /// back-off is measured from this value.
        /// </summary>
        private long lastConnectionAttempt = 0;
        /// <summary>
        /// A value of -1 means no automatch retry schedule is running, and any other value indexes
        /// automatchRetryTiming. After an AUTOMATCH_FAILURE the index becomes 0, giving a threshold
        /// of 2. Each later CheckConnection attempt bumps it before connecting, to 1 (10) and then
        /// 2 (20). At 3 it is out of range and the threshold falls back to 300. Any success or any
        /// other failure resets it to -1.
        /// </summary>
        private int automatchRetryTimeIndex = -1;
        private int[] automatchRetryTiming = new int[] { 2, 10, 20 };

        [Category("Federation")]
        public string EveUrl { get; set; } = "https://eve.backend.example";
        [Category("Federation")]
        public string DataCenter { get; set; } = "mdc";
        [Category("Federation")]
        public string Scope { get; set; } = "auth lobby matchmaker";
        [Category("Federation")]
        public string OverrideCredential { get; set; } = "anonymous:test1";
        /// <summary>
        /// When empty, re-authorisation uses CaptainPlanet's anonymous password instead.
        /// </summary>
        [Category("Federation")]
        public string OverrideCredentialPassword { get; set; } = "password";

        [Category("Debug")]
        public string OverrideLanguage { get; set; } = "";
        [Category("Debug")]
        public string OverrideCountry { get; set; } = "";

        /// <summary>
        /// Overwritten by CreateHolosSession or Automatch on each successful room request and then
        /// passed to AnubisLogin, so editor values only matter if that step is skipped.
        /// </summary>
        [Category("Debug")]
        [EnabledIfNot("LocalServer")]
        public string ControllerHost { get; set; } = "";
        [Category("Debug")]
        [EnabledIfNot("LocalServer")]
        public int ControllerPort { get; set; } = 0;
        [Category("Debug")]
        [EnabledIfNot("LocalServer")]
        public string RoomId { get; set; } = "";

        /// <summary>
        /// When true, ConnectToServer skips every HTTP step and makes a raw socket login to
        /// LocalHost:LocalPort.
        /// </summary>
        [Category("LocalServer")]
        public bool LocalServer { get; set; } = true;

        [Category("LocalServer")]
        [EnabledIf("LocalServer")]
        public string LocalHost { get; set; } = "10.52.8.92";

        [Category("LocalServer")]
        [EnabledIf("LocalServer")]
        public int LocalPort { get; set; } = 5001;

        /// <summary>
        /// Connect still stamps lastConnectionAttempt before returning, so the back-off keeps
        /// running while no socket is ever opened.
        /// </summary>
        [Category("Debug")]
        public bool ForceOffline { get; set; } = false;

        [TemplateIgnore(true)]
        public List<DesyncMsg> DesyncMessages { get; private set; } = new List<DesyncMsg>();

        [TemplateIgnore(true)]
        public int SessionCounter { get; private set; } = 0;

        [TemplateIgnore(true)]
        public List<string> KnownCredentials { get; private set; } = new List<string>();

        /// <summary>
        /// Serialised with JObject.FromObject in ServerLogin. The JsonProperty names are the keys
        /// the server receives in LOGIN_START.
        /// </summary>
        private struct LoginMessage
        {
            [JsonProperty("country")]
            public string Country { get; set; }
            [JsonProperty("language")]
            public string Language { get; set; }
            [JsonProperty("device_id")]
            public string DeviceId { get; set; }
            [JsonProperty("firmware")]
            public string Firmware { get; set; }
            [JsonProperty("model")]
            public string Model { get; set; }
            [JsonProperty("save_uuid")]
            public string Uuid { get; set; }
            [JsonProperty("time_token")]
            public long TimeToken { get; set; }
            [JsonProperty("dirtiness")]
            public long Dirtiness { get; set; }
            [JsonProperty("compatibility")]
            public int Compatibility { get; set; }
            [JsonProperty("hestiaSlot")]
            public int HestiaSlot { get; set; }
            [JsonProperty("level_version")]
            public int LevelVersion { get; set; }
            [JsonProperty("old_save")]
            public string OldSave { get; set; }
            [JsonProperty("total_playtime")]
            public long Playtime { get; set; }
            [JsonProperty("offline_events")]
            public List<string> OfflineEvents { get; set; }
        }

        /// <summary>
        /// Appended to the host taken from the fast-init URL to form federationUrl.
        /// </summary>
        private static readonly string federationApiVersion = "v1";

        /// <summary>
        /// Set by Disconnect(true) so the next CheckConnection ignores the back-off once; it is
        /// cleared when that attempt starts.
        /// </summary>
        private bool forceNextConnect = false;

        /// <summary>
        /// Remembers the last reported direction, so each online or offline transition is sent to
        /// the connectivity tracker only once.
        /// </summary>
        private OCTLaunchState octState = OCTLaunchState.PreConnection;

        /// <summary>
        /// Completed with true by fast initialisation and with false by an Error init status.
        /// ReinitializeGaiaAsync replaces it unless it already holds true, and Connect awaits it
        /// before contacting any server.
        /// </summary>
        public TaskCompletionSource<bool> EveResultArived = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// The single HttpClient routes every request through FedDelegator. connectedTask is
        /// pre-completed with false so AwaitForConnection never hangs before the first attempt.
        /// </summary>
        public EasyOnlineComponent()
        {
            client = new HttpClient(new FedDelegator(this));
            PandoraUrl = "";
            federationUrl = "";
            connectedTask.TrySetResult(false);
        }

        /// <summary>
        /// Once a true result has arrived this returns the finished task and does not
        /// re-initialise. Otherwise the old task is cancelled, so any earlier awaiter gets a
        /// cancellation. A fresh source is created before ReInitGaia runs, so the fast-init handler
        /// completes the new one.
        /// </summary>
        public Task<bool> ReinitializeGaiaAsync()
        {
            if (!(EveResultArived.Task.IsCompleted && EveResultArived.Task.Result))
            {
                EveResultArived.TrySetCanceled();
                EveResultArived = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().ReInitGaia();
            }
            return EveResultArived.Task;
        }

        protected override void OnCreate()
        {
            // Connect, GoOffline and HandleLoginStatus report through this tracker, so it must be
            // set before any connection attempt.
            gameTracker = World.GetGlobalComponent<Tracking.GameTrackingComponent>();
        }

        public void EnableConnection()
        {
            enableConnection = true;
        }

        public bool IsKnownCredential(string cred)
        {
            return KnownCredentials.Contains(cred);
        }

        public override void OnStart()
        {
            // The hooks are attached before InitializeCaptainPlanet calls Init, so an
            // initialisation event raised during Init is not missed.
            SetCrashlyticsValues();
            GenerateAndSaveSessionID();
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnGaiaInitialized += CaptainPlanetComponent_OnGaiaInitialized;
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnGaiaFastInitialized += CaptainPlanetComponent_OnGaiaFastInitialized;
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnHestiaDispatched += CaptainPlanetComponent_HestiaDispatched;
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnIGBErrCodeChanged += CaptainPlanetComponent_OnIGBErrCodeChanged;
            var em = World.GetGlobalComponent<Scripts.Events.EventManager>();
            em.OnLevelStarted += OnLevelStarted;

            // Initialisation only happens when the world has a MainMenuLogic; otherwise no init
            // events arrive and no connection is enabled from here.
            InitializeCaptainPlanet();
            World.GetApplicationSystem<CaptainPlanet.CaptainPlanet>().CanApplyStashedHestiaConfigChanged += CanApplyStashedHestiaConfigChanged;
        }

        private void CanApplyStashedHestiaConfigChanged(object sender, EventArgs args)
        {
            // Re-raises CaptainPlanet's stashed-config notification with this component as the
            // sender.
            CanApplyHestiaConfigChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Called at start and again on both init events, so the keys pick up values such as GDID
        /// and DataCenter once CaptainPlanet has them.
        /// </summary>
        void SetCrashlyticsValues()
        {
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey("Anonymous", GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().AnonymousCredential);
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey("GDID", GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().GDID);
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey("renderThreadMode", GameApplication.Instance.RenderThreadMode.ToString());
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey("GameVersion", GameApplication.Instance.Defs.ClientID_Version);
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey("ClientIdVersion", GameApplication.Instance.Defs?.ClientID_Version);
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey("DataCenter", GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().DataCenter);
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey("Revision", GameApplication.Instance.Defs?.Revision);
        }

        private void GenerateAndSaveSessionID()
        {
            // Next(int.MaxValue) gives a value from 0 up to int.MaxValue - 1.
            sessionID = new System.Random().Next(int.MaxValue);
            Ixtarex.Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey(sessionIDKey, sessionID);
            List<string> ids = null;
            // The file keeps a rolling list of recent session IDs. With 10 lines already stored,
            // the oldest is dropped and the new one appended, keeping 10. Only one line is removed
            // per start, so a longer file shrinks by one at most.
            if (File.Exists(SessionIDPath))
            {
                ids = File.ReadLines(SessionIDPath, Encoding.UTF8).ToList();
                if (ids.Count >= maxSessionIDCount)
                {
                    ids.RemoveAt(0);
                }
            }
            else
            {
                ids = new List<string>();
                // A missing file is created and closed at once; WriteAllLines below then writes
                // the list.
                var fs = File.Create(SessionIDPath);
                fs.Close();
            }
            ids.Add(sessionID.ToString());
            try
            {
                File.WriteAllLines(SessionIDPath, ids);
            }
            catch (System.IO.IOException)
            {
                // If the write fails the file is deleted, so the next start begins a fresh list.
                File.Delete(SessionIDPath);
            }
        }

        /// <summary>
        /// Must run before the Gaia init events arrive, because both init handlers read
        /// captainPlanetWatch started here.
        /// </summary>
        public void InitializeCaptainPlanet()
        {
            if (World.GetGlobalComponent<MainMenuLogic>() != null)
            {
                captainPlanetWatch = new Stopwatch();
                captainPlanetWatch.Start();
                GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().Init();
                CaptainPlanetInitialized = true;
                // Listeners are told initialisation has begun with true; the actual status arrives
                // later through OnCaptainPlanetStatusArrived.
                World.GetGlobalComponent<Scripts.Events.EventManager>().OnCaptainPlanetInitialized?.Invoke(true);
            }
        }

        public void ConnectivityTracking(EConnectionStatus eConnection)
        {
            // Only ONLINE and OFFLINE are reported, and a CONFLICT status passes through without
            // effect. The octState check sends a repeated status only after the opposite one was
            // seen.
            if (eConnection == EConnectionStatus.ONLINE && octState != OCTLaunchState.PrevOnline)
            {
                octState = OCTLaunchState.PrevOnline;
                Ixtarex.Engine.GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().OnlineFramework_SendConnectivityEvent(OF_ConnectivityType.LoginTracker, OF_ConnectivityStatus.Success, "Success");
            }
            else if (eConnection == EConnectionStatus.OFFLINE && octState != OCTLaunchState.PrevOffline)
            {
                octState = OCTLaunchState.PrevOffline;
                // A failure event is skipped when the last error text is "SUCCESS". The text is
                // "SessionCounter:error" capped at 100 characters, so with counter 2 and error
                // AUTOMATCH_FAILURE it sends "2:AUTOMATCH_FAILURE".
                if (LastConnectionError != ELoginStatus.SUCCESS.ToString())
                {
                    string error = $"{SessionCounter}:{LastConnectionError}";
                    Ixtarex.Engine.GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().OnlineFramework_SendConnectivityEvent(OF_ConnectivityType.LoginTracker, OF_ConnectivityStatus.Fail, error.Substring(0, error.Length < 100 ? error.Length : 100));
                }
            }
        }

        public override void OnStop()
        {
            // Removes exactly the handlers OnStart added, so a restarted component does not
            // receive each event twice.
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnGaiaInitialized -= CaptainPlanetComponent_OnGaiaInitialized;
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnGaiaFastInitialized -= CaptainPlanetComponent_OnGaiaFastInitialized;
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnHestiaDispatched -= CaptainPlanetComponent_HestiaDispatched;
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnIGBErrCodeChanged -= CaptainPlanetComponent_OnIGBErrCodeChanged;

            var em = World.GetGlobalComponent<Scripts.Events.EventManager>();
            em.OnLevelStarted -= OnLevelStarted;

            World.GetApplicationSystem<CaptainPlanet.CaptainPlanet>().CanApplyStashedHestiaConfigChanged -= CanApplyStashedHestiaConfigChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (socket != null)
            {
                // The disconnect handler is removed before disposal, so a disconnect raised during
                // or after it does not run GoOffline on this component.
                socket.ClientDisconnected -= ClientDisconnected;
                socket.Dispose();
                socket = null;
            }

            // Kill is posted to the world context rather than run inline during destruction.
            World.Context.Post(_ => GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().Kill(), null);
        }

        /// <summary>
        /// Returns true only when it actually started an attempt. Nothing starts when connections
        /// are disabled, when an attempt is already running, or while status is OFFLINE but
        /// GoOffline has not finished.
        /// </summary>
        public bool CheckConnection()
        {
            if (!enableConnection)
            {
            }
            else if (ConnectionStatus == EConnectionStatus.CONNECTING || ConnectionStatus == EConnectionStatus.STANDBY || ConnectionStatus == EConnectionStatus.LOADING || ConnectionStatus == EConnectionStatus.CONFLICT)
            {
                // No other call to CheckConnection should initiate another connection attempt, while we're already online or connecting
            }
            else if (ConnectionStatus == EConnectionStatus.OFFLINE && properlyOffline)
            {
                // if we're supposedly offline, we shouldn't call Connect() too frequently (back-off algorithm)
                // this also prevents from calling Connect() inside OnUpdate() every frame when Internet connection drops
                var currTime = DateTime.UtcNow.ToEpoch();
                // Either the back-off has passed or Disconnect(true) asked for an immediate
                // reconnect.
                if (IsTimeForConnectionAttempt() || forceNextConnect)
                {
                    forceNextConnect = false;
                    // Advancing here, before the attempt, is what steps the automatch schedule
                    // through 2, 10 and 20.
                    if (automatchRetryTimeIndex != -1)
                    {
                        automatchRetryTimeIndex += 1;
                    }
                    EasyConnect();
                    return true;
                }
            }

            return false;
        }

        private bool CheckConnectionHolos()
        {
            // True when fast initialisation has supplied a non-blank federation URL.
            return !string.IsNullOrWhiteSpace(federationUrl);
        }

        public void OnLevelStarted()
        {
            // Nothing is sent when no level is current. Otherwise the started-levels counter is
            // saved first, then LEVEL_START carries the level number, type and generated booster
            // IDs.
            LevelManager lm = World.GetGlobalComponent<LevelManager>();
            LevelInfo currLevel = lm.CurrentLevel;
            if (currLevel != null)
            {
                LevelStartMsg msg = new LevelStartMsg
                {
                    level = currLevel.Number,
                    type = currLevel.Type.ToString(),
                    boosters = World.GetGlobalComponent<BoosterGenerator>().GeneratedBoosters.ConvertAll(i => i.Id)
                };
                var playerSave = World.GetGlobalComponent<PlayerSave>();
                playerSave.SaveData.LevelsStarted++;
                World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
                TypedNetworkMessage<JToken>.Send(ENetworkMessageType.LEVEL_START, JObject.FromObject(msg));
            }
        }


        /// <summary>
        /// Turns the init status into saved flags and enables connecting. It is async void, so the
        /// status event at the end fires only after the compliance check, which can be after the
        /// caller has returned.
        /// </summary>
        async void HandleInitMessage(ConnectionStatus configStatus, string banMessage)
        {
            PlayerSave playerSave = World.GetGlobalComponent<PlayerSave>();
            // A ban is written to the save so it can still be shown when a later initialisation
            // fails.
            if (configStatus == CaptainPlanet.CaptainPlanet.ConnectionStatus.Ban)
            {
                playerSave.SaveData.IsBanned = true;
                playerSave.SaveData.BanMessage = banMessage;
                World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            }
            else if (configStatus == CaptainPlanet.CaptainPlanet.ConnectionStatus.Success
                || configStatus == CaptainPlanet.CaptainPlanet.ConnectionStatus.Optional)
            {
                // A successful status lifts any stored ban and mandatory-update flag and records
                // whether an optional update is offered.
                if (playerSave.SaveData.IsBanned)
                {
                    playerSave.SaveData.IsBanned = false;
                    playerSave.SaveData.BanMessage = "";
                    World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
                }
                playerSave.SaveData.IsMandatoryUpdate = false;
                playerSave.SaveData.IsOptionalUpdate = configStatus == CaptainPlanet.CaptainPlanet.ConnectionStatus.Optional;
                EncryptableLocalStorageComponent lst = World.GetGlobalComponent<EncryptableLocalStorageComponent>();
                if (!lst.ForceResetAgeGate)
                {
                    try
                    {
                        // Connections are enabled only when no age gate is needed. A registration
                        // exception leaves enableConnection as it was, and a ForceResetAgeGate
                        // skips the check entirely.
                        bool isAgeGateNeeded = await GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().InitCompliancy(CancellationToken.None);
                        enableConnection = !isAgeGateNeeded;
                    }
                    catch (CompliancyRegistrationException) { }
                }
                // Called even if connections stay disabled, in which case it does nothing.
                CheckConnection();
            }
            else if (configStatus == CaptainPlanet.CaptainPlanet.ConnectionStatus.MandatoryUpdate)
            {
                if (!playerSave.SaveData.IsMandatoryUpdate)
                {
                    playerSave.SaveData.IsMandatoryUpdate = true;
                    World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
                }
            }
            else if (configStatus == CaptainPlanet.CaptainPlanet.ConnectionStatus.Error)
            {
                //fall back ask for update if we are offline with this info
                EveResultArived.TrySetResult(false);
                if (playerSave.SaveData.IsBanned)
                {
                    configStatus = CaptainPlanet.CaptainPlanet.ConnectionStatus.Ban;
                }
                else if (playerSave.SaveData.IsMandatoryUpdate)
                {
                    configStatus = CaptainPlanet.CaptainPlanet.ConnectionStatus.MandatoryUpdate;
                }
                else if (playerSave.SaveData.IsOptionalUpdate && playerSave.IsVersionMatch)
                {
                    configStatus = CaptainPlanet.CaptainPlanet.ConnectionStatus.Optional;
                }
            }
            World.GetGlobalComponent<Scripts.Events.EventManager>().OnCaptainPlanetStatusArrived?.Invoke(configStatus, playerSave.SaveData.BanMessage);
        }

        /// <summary>
        /// Completes EveResultArived with true even when the URL is blank or useHolos is off. In
        /// that case Connect goes on and ConnectToServer falls back to the Pandora path or returns
        /// a status.
        /// </summary>
        private void CaptainPlanetComponent_OnGaiaFastInitialized(string fedUrl)
        {
            SetCrashlyticsValues();
            EveResultArived.TrySetResult(true);
            onlineTimings.captainPlanetFastInit = captainPlanetWatch.ElapsedMilliseconds;
            if (!useHolos)
                return;
            if (String.IsNullOrWhiteSpace(fedUrl))
            {
                // A blank URL switches off the federation path, and nothing in this class turns it
                // back on.
                useHolos = false;
            }
            else
            {
                federationUrl = fedUrl;
                federationUrl = federationUrl.Substring(federationUrl.IndexOf('/') + 2) + "/" + federationApiVersion;
                CheckConnection();
            }
        }

        /// <summary>
        /// Full initialisation stores the Pandora URL, the config status and any shifted alias,
        /// then hands the status to HandleInitMessage. captainPlanetTask is completed right after,
        /// without waiting for that async method.
        /// </summary>
        private void CaptainPlanetComponent_OnGaiaInitialized(ConnectionStatus configStatus, string banMessage)
        {
            SetCrashlyticsValues();
            PandoraUrl = GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().PandoraURL;
            captainPlanetWatch.Stop();
            onlineTimings.captainPlanetFullInit = captainPlanetWatch.ElapsedMilliseconds;
            ConfigStatus = configStatus;
            Ixtarex.Engine.LocalStorageComponent lsc = World.GetGlobalComponent<Ixtarex.Engine.LocalStorageComponent>();
            string alias = GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().ShiftedAlias;
            // Only a non-empty alias is written, so an earlier stored alias is kept otherwise.
            if (alias != null && alias != "")
            {
                lsc.Set("alias", alias);
                lsc.Save();
            }
            HandleInitMessage(configStatus, banMessage);
            captainPlanetTask.TrySetResult(configStatus == CaptainPlanet.CaptainPlanet.ConnectionStatus.Success);
        }

        /// <summary>
        /// The error code is not inspected; every change shows the same OK popup. A cancelled popup
        /// is swallowed.
        /// </summary>
        private async void CaptainPlanetComponent_OnIGBErrCodeChanged(int errCode)
        {
            try
            {
                TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                World.GetGlobalComponent<Scripts.Events.EventManager>().UI_ShowOKPopup?.Invoke(completion, "You don't have permission to access the browser or there is no browser app installed", true, null);
                await completion.Task;
            }
            catch (TaskCanceledException) { }
        }

        void CaptainPlanetComponent_HestiaDispatched(JObject config)
        {
            ActiveCampaignTags = String.Join("\r\n", config.SafeGetArray("tags", new string[] { }));
        }

        /// <summary>
        /// The socket is closed with a reconnect request first. In edit mode the restart waits for
        /// the next scene load. The LoadedScene handler is never removed, so restartHandled makes
        /// it act only once.
        /// </summary>
        public void HandleRestartRequest(NetworkMessage msg)
        {
            World.GetGlobalComponent<EasyOnlineComponent>().Disconnect(true);
            if (World.PlayMode == PlayMode.EditMode)
            {
                bool restartHandled = false;
                World.LoadedScene += (_, e) =>
                {
                    if (restartHandled)
                        return;
                    restartHandled = true;
                    // The restart reason comes from the integer parameter; any value other than
                    // ProgressReset is treated as a profile reload.
                    EClientRestartReason reason = (EClientRestartReason)(int)((msg as MessageIntParam).Value);
                    Scripts.Events.GameRestartEventArgs args = new Scripts.Events.GameRestartEventArgs();
                    if (reason == EClientRestartReason.ProgressReset)
                    {
                        var PlayerSaveStorage = World.GetGlobalComponent<PlayerSaveStorage>();
                        // Progress is deleted and serialisation turned off before OnGameRestart is
                        // raised with the reset cause.
                        PlayerSaveStorage.DeleteProgress(false);
                        PlayerSaveStorage.DisableSerialize = true;
                        args.RestartCause = Scripts.Events.EventManager.GameRestartCause.ProfileReset;
                        World.GetGlobalComponent<Scripts.Events.EventManager>().OnGameRestart?.Invoke(args);
                    }
                    else
                    {
                        args.RestartCause = Scripts.Events.EventManager.GameRestartCause.ProfileReload;
                        World.GetGlobalComponent<Scripts.Events.EventManager>().OnGameRestart?.Invoke(args);
                    }
                };
            }
            else
            {
                EClientRestartReason reason = (EClientRestartReason)(int)((msg as MessageIntParam).Value);
                Scripts.Events.GameRestartEventArgs args = new Scripts.Events.GameRestartEventArgs();
                if (reason == EClientRestartReason.ProgressReset)
                {
                    var PlayerSaveStorage = World.GetGlobalComponent<PlayerSaveStorage>();

                    PlayerSaveStorage.DeleteProgress(false);
                    PlayerSaveStorage.DisableSerialize = true;
                    args.RestartCause = Scripts.Events.EventManager.GameRestartCause.ProfileReset;
                    World.GetGlobalComponent<Scripts.Events.EventManager>().OnGameRestart?.Invoke(args);
                }
                else
                {
                    args.RestartCause = Scripts.Events.EventManager.GameRestartCause.ProfileReload;
                    World.GetGlobalComponent<Scripts.Events.EventManager>().OnGameRestart?.Invoke(args);
                }
            }
        }

        public void HandleDailyRewardTest(NetworkMessage msg)
        {
            JToken response = (msg as MessageJsonParam).Value;
            // Only a reply that contains "gifts" bumps the save's dirtiness counter.
            if ((response as JObject).ContainsKey("gifts"))
            {
                GameApplication.Instance.World.GetGlobalComponent<PlayerSave>().SaveData.DirtinessCounter++;
            }
        }

        public void Disconnect(bool reconnect = false)
        {
            // Requires socket to be set. The reconnect flag is OR-ed in, so a pending forced
            // reconnect is never cleared here.
            socket.Close();
            forceNextConnect |= reconnect;
        }

        //EDITOR UI VERBS
        [Category("Debug")]
        [Verb("Connect")]
        [VisibleIfNot("Online")]
        public void ConnectButton()
        {
            // Not forced, so it does nothing unless the status is OFFLINE after a finished
            // GoOffline.
            EasyConnect();
        }

        [Category("Debug")]
        [Verb("Disconnect")]
        [VisibleIf("Online")]
        public void DisconnectButton()
        {
            socket.Close();
        }

        [DebugAttribute("Online")]
        public static void DesyncTest()
        {
            TypedNetworkMessage<object>.Send(ENetworkMessageType.CHEAT_DESYNC_TEST, 0);
        }

        [DebugAttribute("Online")]
        public static void RebootConnection()
        {
            // Restarts the existing socket's receive loop against the global dispatcher, if a
            // socket exists.
            GameApplication.Instance.World.GetGlobalComponent<EasyOnlineComponent>().socket?.ReceiveMessages(GameApplication.Instance.World.GetGlobalComponent<MessageDispatcherComponent>());
        }

        [DebugAttribute("Online")]
        public static void DisconnectFromGS()
        {
            GameApplication.Instance.World.GetGlobalComponent<EasyOnlineComponent>().socket?.Close();
        }

        [DebugAttribute("Online")]
        public static void ConnectToGS()
        {
            GameApplication.Instance.World.GetGlobalComponent<EasyOnlineComponent>().EasyConnect();
        }

        [DebugAttribute("Online")]
        public static async void CheckInternet()
        {
            HttpClient client = new HttpClient();
            try
            {
            }
            catch
            {
            }
        }

        [DebugAttribute("Online")]
        public static void ReadInbox()
        {
            TypedNetworkMessage<long>.Send(ENetworkMessageType.READ_INBOX, 0);
        }

        [DebugAttribute("Online")]
        public static void GetSaveFromServer()
        {
            TypedNetworkMessage<object>.Send(ENetworkMessageType.CHEAT_SEND_SAVE_TO_CLIENT, 0);
        }

        [DebugAttribute("Online")]
        public static async void TestConnection()
        {
            try
            {
                // The heartbeat reply and any failure are discarded; the 5000 limit is passed to
                // SendRPC as its timeout.
                NetworkMessage msg = await TypedNetworkMessage<object>.SendRPC(ENetworkMessageType.HEART_BEAT, 0, 5000);
            }
            catch (Exception)
            {
            }
        }

        [DebugAttribute("Online")]
        public static void RandomizeSaveUUID()
        {
            TypedNetworkMessage<object>.Send(ENetworkMessageType.CHEAT_RANDOMIZE_SAVE_UUID, 0);
        }

        [DebugAttribute("Online")]
        public static void ReinitGaia()
        {
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().ReInitGaia();
        }

        [DebugAttribute("Online")]
        public static void ActivateEvents()
        {
            TypedNetworkMessage<object>.Send(ENetworkMessageType.ACTIVATE_SEM_EVENTS, 0);
        }

        [DebugAttribute("Online")]
        public static void QuantumRefresh()
        {
            TypedNetworkMessage<object>.Send(ENetworkMessageType.QUERY_HESTIA_CONFIG, 0);
        }

        [DebugAttribute("Online")]
        public static void ParticipateEvent()
        {
            // Sends this fixed event ID as the participation request.
            string evId = "d694054a-5257-11ea-b43d-109836a62353";
            TypedNetworkMessage<string>.Send(ENetworkMessageType.PARTICIPATE_EVENT, evId);
        }

        #region MESSAGE HANDLERS
        /// <summary>
        /// The JSON fields come from the server payload. timestamp has no JsonProperty and is
        /// filled from the message's Timestamp after deserialising.
        /// </summary>
        public struct DesyncMsg
        {
            [JsonProperty("msg")]
            public string msg;
            [JsonProperty("pid")]
            public int pid;
            [JsonProperty("tag")]
            public string tag;
            public uint timestamp;
        }

        /// <summary>
        /// Records the report and raises OnDesynced; HandleOnlineLog stores the same shape without
        /// raising the event.
        /// </summary>
        public void HandleDesync(NetworkMessage msg)
        {
            DesyncMsg message = (msg as MessageJsonParam).Value.ToObject<DesyncMsg>();
            message.timestamp = msg.Timestamp;
            DesyncMessages.Add(message);
            OnDesynced?.Invoke();
        }

        /// <summary>
        /// Uses the global component's client and EveUrl, with no re-authorisation, at most 2
        /// attempts and 5000 ms per attempt. An outer 5000 ms race caps the total wait. A slower
        /// request is abandoned rather than cancelled.
        /// </summary>
        public static async Task<bool> IsInternetAvailable()
        {
            try
            {
                HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, GameApplication.Instance.World.GetGlobalComponent<EasyOnlineComponent>().EveUrl + "/");
                msg.Content = null;
                msg.Properties.Add("canAuthorize", false);
                msg.Properties.Add("maxAttempts", 2);
                msg.Properties.Add("timeout", 5000);

                var responseTask = GameApplication.Instance.World.GetGlobalComponent<EasyOnlineComponent>().client.SendAsync(msg);

                await Task.WhenAny(responseTask, Task.Delay(5000));
                HttpResponseMessage response;
                if (responseTask.IsCompleted)
                {
                    response = await responseTask;
                }
                else
                {
                    return false;
                }

                // A 200 still returns HasInternet, so setting that flag false makes the probe
                // report no internet.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return HasInternet;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Registered as a no-op so heartbeat replies have a handler.
        /// </summary>
        public void HandleHeartBeat(NetworkMessage msg) { }

        /// <summary>
        /// Disconnects without a reconnect request when the 4000 heartbeat RPC returns null or is
        /// cancelled. Other exceptions propagate to the caller.
        /// </summary>
        public async Task CheckConnectionStatus()
        {
            bool isConnected = false;
            try
            {
                var result = await TypedNetworkMessage<object>.SendRPC(ENetworkMessageType.HEART_BEAT, 0, 4000);
                if (result != null)
                {
                    isConnected = true;
                }
            }
            catch (TaskCanceledException) { }

            if (!isConnected)
            {
                Disconnect();
            }
        }

        public void HandleOnlineLog(NetworkMessage msg)
        {
            DesyncMsg message = (msg as MessageJsonParam).Value.ToObject<DesyncMsg>();
            message.timestamp = msg.Timestamp;
            DesyncMessages.Add(message);
        }

        /// <summary>
        /// The message index becomes the sync key. Any non-zero value turns a connecting status
        /// into STANDBY until AckingOnlineSwitch or GoOffline clears it.
        /// </summary>
        public void ReadyToOnlineSwitch(NetworkMessage msg)
        {
            userSyncKey = msg.Index;
            OnConnectionStatusChanged?.Invoke(ConnectionStatus);
        }

        /// <summary>
        /// Starts a forced attempt only from OFFLINE. The forced flag only matters if GoOffline has
        /// not finished, in which case Connect closes the socket and goes on.
        /// </summary>
        public void ProvideOnlineConnectionStatus()
        {
            if (ConnectionStatus == EConnectionStatus.OFFLINE)
            {
                EasyConnect(true);
            }
        }

        public void AckingOnlineSwitch()
        {
            // The ack carries the save's dirtiness, or 0 if the save is not loaded, tagged with
            // the pending sync key. It then enters the loading phase and clears the key, so the
            // status moves from STANDBY to LOADING.
            if (userSyncKey != 0 || ConnectionStatus == EConnectionStatus.STANDBY)
            {
                PlayerSaveStorage playerSaveStorage = World.GetGlobalComponent<PlayerSaveStorage>();
                var ps = World.GetGlobalComponent<PlayerSave>();
                TypedNetworkMessage<long>.Send(ENetworkMessageType.SWITCH_TO_ONLINE_ACK, playerSaveStorage.IsLoaded ? ps.SaveData.DirtinessCounter : 0, userSyncKey);
                serverLoadingPhase = true;
                userSyncKey = 0;
                OnConnectionStatusChanged?.Invoke(ConnectionStatus);
            }
        }

        /// <summary>
        /// The server's login reply. Any value of 0 or more counts as success and is handed to
        /// SendCachedMessages. Negative values become error text and end the attempt. Every result
        /// is reported to the tracker.
        /// </summary>
        public void HandleLoginStatus(NetworkMessage msg)
        {
            loginWatch.Stop();
            onlineTimings.completeLogin = loginWatch.ElapsedMilliseconds;
            var result = (msg as MessageIntParam).Value;
            if (result >= 0) //Success
            {
                LastConnectionError = ELoginStatus.SUCCESS.ToString();
                // Clearing connecting here is what lets ConnectionStatus read ONLINE.
                SessionCounter++;
                connecting = false;
                serverLoadingPhase = false;
                OnConnectionStatusChanged?.Invoke(EConnectionStatus.ONLINE);
                ConnectivityTracking(EConnectionStatus.ONLINE);
                connectedTask.TrySetResult(true);
                dispatcher.SendCachedMessages((int)result);

                //Add age_processed flag to offline save(once)
                Ixtarex.Engine.LocalStorageComponent lsc = World.GetGlobalComponent<Ixtarex.Engine.LocalStorageComponent>();
                // Stores age_processed as true the first time a login succeeds when the key is
                // missing or false.
                if (lsc != null && !lsc.Get("age_processed", false))
                {
                    lsc.Set("age_processed", true);
                    lsc.Save();
                }
            }
            else
            {
                if (result == -13)
                {
                    LastConnectionError = "SERVER_Cloud save is too new please update your client!(-13)";
                }
                else if (result == -14)
                {
                    LastConnectionError = "SERVER_Offline save is too new, update your client!(-14)";
                }
                else
                {
                    // Other negative codes become "SERVER_" plus the number, such as "SERVER_-5".
                    LastConnectionError = "SERVER_" + ((int)result).ToString();
                }
                GoOffline();
            }
            gameTracker.GameServerConnectionStatus((int)result, "");
        }

        /// <summary>
        /// The token is applied and acked only when the save next reports it has loaded. The
        /// handler stays subscribed, so it runs again on each later OnSaveLoaded.
        /// </summary>
        public void HandleTimeTokenNegotiation(NetworkMessage msg)
        {
            var timeToken = (msg as MessageIntParam).Value;
            World.GetGlobalComponent<PlayerSaveStorage>().OnSaveLoaded += new Action(() =>
            {
                World.GetGlobalComponent<PlayerSave>().TimeToken = timeToken;
                TypedNetworkMessage<object>.Send(ENetworkMessageType.TIME_TOKEN_ACK, 0, msg.Index);
            });
        }

        private class SPendingConflictQuestion
        {
            public JToken data;
            public uint msgIndex;
        }
        /// <summary>
        /// While non-null, ConnectionStatus reads CONFLICT whatever else is set.
        /// </summary>
        private SPendingConflictQuestion pendingConflictQuestion = null;

        /// <summary>
        /// The question payload and index are kept until AnswerDataConflict sends the reply.
        /// </summary>
        public void HandleAccountConflictQuestion(NetworkMessage msg)
        {
            pendingConflictQuestion = new SPendingConflictQuestion();
            pendingConflictQuestion.data = (msg as MessageJsonParam).Value;
            pendingConflictQuestion.msgIndex = msg.Index;
            OnConnectionStatusChanged?.Invoke(ConnectionStatus);
            ConnectivityTracking(ConnectionStatus);
        }

        public enum EDataConflictAnswer
        {
            LOCAL,
            REMOTE
        }

        /// <summary>
        /// With no pending question this returns LOCAL and sends nothing.
        /// </summary>
        public EDataConflictAnswer AnswerDataConflict()
        {
            if (pendingConflictQuestion == null)
                return EDataConflictAnswer.LOCAL;

            PlayerSaveStorage playerSaveStorage = World.GetGlobalComponent<PlayerSaveStorage>();
            int levelCompleted = World.GetGlobalComponent<PlayerSave>().LevelsCompleted;

            // The local count comes from the loaded save's levelsCompleted token when present, and
            // from PlayerSave.LevelsCompleted otherwise.
            if (playerSaveStorage.IsLoaded)
            {
                JToken widget = playerSaveStorage.GetToken("PlayerSave.levelsCompleted.Main");
                if (widget != null)
                {
                    levelCompleted = widget.ToObject<int>();
                }
            }

            int remoteLevelDone = pendingConflictQuestion.data.Value<int>("levelsCompleted");
            // The remote save wins only with strictly more completed levels. Local 40 against
            // remote 45 gives REMOTE and sends 2, while a tie gives LOCAL and sends 3.
            var answerCn = (EDataConflictAnswer)(levelCompleted < remoteLevelDone ? 1 : 0);

            TypedNetworkMessage<long>.Send(ENetworkMessageType.ACCOUNT_CONFLICT_ANSWER, answerCn == EDataConflictAnswer.REMOTE ? 2 : 3, pendingConflictQuestion.msgIndex);
            pendingConflictQuestion = null;
            OnConnectionStatusChanged?.Invoke(ConnectionStatus);
            ConnectivityTracking(ConnectionStatus);
            return answerCn;
        }

        #endregion
        #region LOGIN OPERATIONS
        /// <summary>
        /// Selects the federation path: session creation, the per-user authorize URL and the
        /// encrypted lobby token. When false it uses Pandora automatch, the plain authorize URL and
        /// a nonce-encrypted access token.
        /// </summary>
        bool useHolos = true;

        /// <summary>
        /// Checks that the needed URL, and on the Pandora path the access token, are present. It
        /// then gets a room over HTTP and runs the socket handshake, or logs in to the local
        /// server. On any failure the socket is closed and the status returned. On success the
        /// dispatcher takes over the socket and its receive loop.
        /// </summary>
        async Task<ELoginStatus> ConnectToServer()
        {
            dispatcher = World.GetGlobalComponent<MessageDispatcherComponent>();
            if (useHolos)
            {
                if (String.IsNullOrEmpty(federationUrl))
                {
                    return ELoginStatus.NO_FEDERATION_URL;
                }
            }
            else
            {
                if (String.IsNullOrEmpty(PandoraUrl))
                {
                    return ELoginStatus.NO_PANDORA;
                }
            }
            string accessToken = GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().AccessToken;
            if (!useHolos && String.IsNullOrEmpty(accessToken))
            {
                return ELoginStatus.NO_ACCESS_TOKEN;
            }
            Stopwatch sw = new Stopwatch();
            ELoginStatus status;
            if (!LocalServer)
            {
                sw.Start();
                HttpStatusCode eveResult;
                if (useHolos)
                {
                    eveResult = await CreateHolosSession();
                }
                else
                {
                    eveResult = await Automatch();
                }
                sw.Stop();

                onlineTimings.reachGS = sw.ElapsedMilliseconds;
                if (eveResult != HttpStatusCode.OK)
                {
                    // Any non-200 reply from session creation or automatch is reported as
                    // AUTOMATCH_FAILURE, which starts the short retry schedule.
                    return ELoginStatus.AUTOMATCH_FAILURE;
                }

                sw.Reset();
                sw.Start();
                status = await AnubisLogin(ControllerHost, ControllerPort, RoomId);
                sw.Stop();

                onlineTimings.anubisLogin = sw.ElapsedMilliseconds;
            }
            else
            {
                sw.Start();
                // The local path has no HTTP step, so its whole login time is recorded as reachGS
                // and anubisLogin is 0.
                status = await LocalServerLogin(LocalHost, LocalPort);
                sw.Stop();

                onlineTimings.reachGS = sw.ElapsedMilliseconds;
                onlineTimings.anubisLogin = 0;
            }
            if (status != ELoginStatus.SUCCESS)
            {
                if (socket != null && socket.Connected)
                {
                    socket.Close();
                }
                return status;
            }
            // The dispatcher gets the socket before receiving starts, so incoming messages can be
            // answered on it.
            dispatcher.Socket = socket;
            socket.ReceiveMessages(dispatcher);
            return status;
        }

        /// <summary>
        /// Returns 300 unless an automatch retry index is in range. Index 1, for example, gives 10.
        /// </summary>
        private int GetReconnectThreshold()
        {
            var retryThresh = 300;
            if (automatchRetryTimeIndex >= 0 && automatchRetryTimeIndex < automatchRetryTiming.Length)
            {
                retryThresh = automatchRetryTiming[automatchRetryTimeIndex];
            }
            return retryThresh;
        }

        private bool IsTimeForConnectionAttempt()
        {
            var currTime = DateTime.UtcNow.ToEpoch();
            // Strictly greater, so an attempt exactly at the threshold waits one more unit.
            return (currTime - lastConnectionAttempt) > GetReconnectThreshold();
        }

        public override void OnUpdate()
        {
            if (SpamUpdate)
            {
            }
            // The back-off is polled every frame, but an attempt starts only when connections are
            // enabled, the last attempt finished properly and the threshold has passed.
            if (ConnectionStatus == EConnectionStatus.OFFLINE)
            {
                if (enableConnection && properlyOffline)
                {
                    if (IsTimeForConnectionAttempt())
                    {
                        CheckConnection();
                    }
                }
            }

            // Runs the work queued on syncContext, the context EasyConnect enters around Connect.
            // Connection steps that resume there advance only while OnUpdate is being called.
            syncContext.ExecuteItems();
        }

        GameSynchronizationContext syncContext = new GameSynchronizationContext();
        /// <summary>
        /// Connect is async void, so the scope only wraps it up to its first await; the rest runs
        /// from whatever context the awaits resume on.
        /// </summary>
        public void EasyConnect(bool forced = false)
        {
            using (var scope = syncContext.Scope())
            {
                Connect(forced);
            }
        }

        private async void Connect(bool forced = false)
        {
            // The attempt time is stamped before the ForceOffline check, so even a suppressed
            // attempt restarts the back-off.
            lastConnectionAttempt = DateTime.UtcNow.ToEpoch();
            loginWatch = new Stopwatch();
            if (ForceOffline)
                return;
            loginWatch.Start();
            try
            {
                // An attempt already running, or one whose GoOffline has not finished, is left
                // alone unless forced. A forced call closes the current socket and starts over.
                if ((ConnectionStatus != EConnectionStatus.OFFLINE) || (properlyOffline == false))
                {
                    if (forced)
                        socket.Close();
                    else
                        return;
                }
                // Each attempt gets a fresh task, so AwaitForConnection callers from now on see
                // this attempt's result.
                connectedTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                connecting = true;
                properlyOffline = false;
                serverLoadingPhase = false;
                LastConnectionError = "";
                OnConnectionStatusChanged?.Invoke(EConnectionStatus.CONNECTING);

                bool gaiaInitialized = false;
                try
                {
                    // A cancelled Gaia wait is rethrown and lands in the outer catch, which goes
                    // offline with OTHER_FAILURE.
                    gaiaInitialized = await ReinitializeGaiaAsync();
                }
                catch (OperationCanceledException ex)
                {
                    throw ex;
                }

                if (!gaiaInitialized)
                {
                    GoOffline();
                    gameTracker.GameServerConnectionStatus((int)ELoginStatus.NO_FEDERATION_URL, "");
                    return;
                }

                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The DNS choice is reset every attempt, so FedDelegator probes the address
                // families again on the first request.
                dnsResolutionType = EDNSResolutionType.Unspecified;
                ELoginStatus status = await ConnectToServer();
                sw.Stop();

                onlineTimings.connectToServer = sw.ElapsedMilliseconds;
                if (status == ELoginStatus.SUCCESS)
                {
                    serverLoginWatch = new Stopwatch();
                    serverLoginWatch.Start();
                    // Removing before adding keeps exactly one subscription across repeated
                    // attempts; the dispatcher's registration event then triggers ServerLogin.
                    World.GetGlobalComponent<MessageDispatcherComponent>().OnMessagesRegistered -= OnDispatcherMessagesRegistered;
                    World.GetGlobalComponent<MessageDispatcherComponent>().OnMessagesRegistered += OnDispatcherMessagesRegistered;
                    // A new socket is made each login, so this hooks the disconnect handler once
                    // per socket.
                    socket.ClientDisconnected += ClientDisconnected;
                    GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().SetCRMOnlineStatus(true);
                    automatchRetryTimeIndex = -1;
                }
                else
                {
                    // Any detail already written by the handshake is kept behind the status name.
                    // For example, LOGIN_FAILURE with detail code-R:reason E:error becomes
                    // "LOGIN_FAILURE:code-R:reason E:error".
                    if (LastConnectionError != "")
                    {
                        LastConnectionError = status.ToString() + ":" + LastConnectionError;
                        gameTracker.GameServerConnectionStatus((int)status, LastConnectionError);
                    }
                    else
                    {
                        LastConnectionError = status.ToString();
                        gameTracker.GameServerConnectionStatus((int)status, "");
                    }

                    // signal to check connection again
                    if (status == ELoginStatus.AUTOMATCH_FAILURE)
                    {
                        if (automatchRetryTimeIndex == -1)
                        {
                            automatchRetryTimeIndex = 0;
                        }
                    }
                    else
                    {
                        automatchRetryTimeIndex = -1;
                    }
                    GoOffline();
                }

                // The social manager is initialised after every attempt, successful or not, first
                // as unsupported and then with the SNS type for the current platform.
                GameApplication.Instance.GetSystem<SocialManager>().Init(SocialManager.SNSType.Unsupported);
                if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Unknown)
                    GameApplication.Instance.GetSystem<SocialManager>().Init(SocialManager.SNSType.Facebook);
                if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
                    GameApplication.Instance.GetSystem<SocialManager>().Init(SocialManager.SNSType.Google);
                if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP)
                    GameApplication.Instance.GetSystem<SocialManager>().Init(SocialManager.SNSType.AppleSignIn);
            }
            catch (Exception ex)
            {
                // Any unexpected exception ends the attempt. Its message becomes the error, an
                // open socket is closed and the state goes offline.
                LastConnectionError = ex.Message;
                if (socket != null && socket.Connected)
                {
                    socket.Close();
                }
                GoOffline();
                gameTracker.GameServerConnectionStatus((int)ELoginStatus.OTHER_FAILURE, "");
            }
        }

        /// <summary>
        /// Only runs after a successful ConnectToServer has subscribed it.
        /// </summary>
        private void OnDispatcherMessagesRegistered()
        {
            ServerLogin();
        }

        /// <summary>
        /// Requires loginWatch, which Connect creates. Pending cached messages are flushed with 0
        /// and any stashed Hestia config dropped. properlyOffline is set last, so a handler that
        /// calls Connect during these notifications is turned away unless forced.
        /// </summary>
        void GoOffline()
        {
            loginWatch.Stop();
            userSyncKey = 0;
            onlineTimings.completeLogin = loginWatch.ElapsedMilliseconds;
            connecting = false;
            serverLoadingPhase = false;
            connectedTask.TrySetResult(false);
            OnConnectionStatusChanged?.Invoke(EConnectionStatus.OFFLINE);
            ConnectivityTracking(EConnectionStatus.OFFLINE);
            dispatcher?.SendCachedMessages(0);
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().StashHestiaConfig(null);
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().SetCRMOnlineStatus(false);
            properlyOffline = true;
        }
        #endregion

        #region DISCONNECTION
        /// <summary>
        /// The save is written before going offline. The attempt time is reset so the reconnect
        /// back-off counts from the disconnect.
        /// </summary>
        private void ClientDisconnected(object sender, EventArgs e)
        {
            World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            lastConnectionAttempt = DateTime.UtcNow.ToEpoch();
            GoOffline();
        }
        #endregion

        #region SERVICES
        /// <summary>
        /// Used by the Pandora login path. It posts the access token and the server nonce to the
        /// auth service's token/encrypt endpoint, with 3 attempts and re-authorisation allowed. The
        /// reply body comes back as text, or an empty string when the service is missing or the
        /// call fails.
        /// </summary>
        private async Task<string> EncryptAccessTokenAsync(string nonce)
        {
            CancellationToken emptyCt = new CancellationToken();

            var tokenUri = await LocateService("auth", emptyCt);
            if (tokenUri == "")
            {
                return "";
            }
            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]{
                new KeyValuePair<string, string>("access_token", GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().AccessToken),
                new KeyValuePair<string, string>("nonce" , nonce)
            });

            var response = await FederationRequestAsync("https://" + tokenUri + "/token/encrypt", emptyCt, content, 3, true);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync());
            }
            return "";
        }

        /// <summary>
        /// With a federation URL that URL is returned for any service name. Otherwise Pandora's
        /// locate endpoint is asked for the host. Without either, the result is empty and callers
        /// skip their request.
        /// </summary>
        private async Task<string> LocateService(string service, CancellationToken ct)
        {
            if (federationUrl.Length == 0)
            {
                if (PandoraUrl.Trim() == "")
                {
                    return "";
                }
                var response = await FederationRequestAsync(PandoraUrl + "/locate?service=" + service, ct);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync());
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return federationUrl;
            }
        }

        public struct STokenInfo
        {
            public HttpStatusCode statusCode;
            public string fedId;
            public string token;
        }

        public async Task<STokenInfo> Authorize(string credential, string pwd, string scope)
        {
            CancellationToken emptyCt = new CancellationToken();

            // Unused is the status returned when no auth service can be located.
            STokenInfo res = new STokenInfo()
            {
                statusCode = HttpStatusCode.Unused
            };
            var janusUri = await LocateService("auth", emptyCt);
            if (janusUri != "")
            {
                // Re-authorisation is disabled on this call because FedDelegator itself calls
                // Authorize on a 401. The two URL shapes follow useHolos. The token and fed ID are
                // only returned, not stored here.
                var response = await FederationRequestAsync(useHolos ? $"https://{janusUri}/users/{Uri.EscapeDataString(credential)}/authorize?client_id={GameApplication.Instance.Defs.ClientID}&password={pwd}&scope={scope}" : $"https://{janusUri}/authorize?client_id={GameApplication.Instance.Defs.ClientID}&username={credential}&password={pwd}&scope={scope}", emptyCt, null, 3, false);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var ob = JObject.Parse(Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync()));
                    res.token = ob.Value<string>("access_token");
                    res.fedId = ob.Value<string>("fed_id");
                }
                res.statusCode = response.StatusCode;
            }
            return res;
        }

        public async Task<HttpStatusCode> RefreshCredentialList()
        {
            CancellationToken emptyCt = new CancellationToken();

            var janusUri = await LocateService("auth", emptyCt);
            if (janusUri != "")
            {
                // A non-200 reply leaves KnownCredentials unchanged and its status is returned.
                var response = await FederationRequestAsync("https://" + janusUri + "/users/me" + "?access_token=" + Uri.EscapeDataString(GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().AccessToken), emptyCt);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var ob = JObject.Parse(Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync()));
                    var credentials = ob.Value<JArray>("credentials");
                    KnownCredentials = credentials.ToObject<List<string>>();
                }
                return response.StatusCode;
            }
            return HttpStatusCode.Unused;
        }

        /// <summary>
        /// The lowercased name is sent as if_exists, for example Relink_All as "relink_all".
        /// </summary>
        public enum ELinkCredentialType
        {
            Error,
            Relink,
            Relink_All
        }

        public async Task<HttpStatusCode> LinkCredential(string credential, string secret, string token, ELinkCredentialType type)
        {
            CancellationToken emptyCt = new CancellationToken();

            var janusUri = await LocateService("auth", emptyCt);
            if (janusUri != "")
            {
                var request = new FormUrlEncodedContent(new[]{
                    new KeyValuePair<string, string>("access_token", token),
                    new KeyValuePair<string, string>("credential", credential),
                    new KeyValuePair<string, string>("password", secret),
                    new KeyValuePair<string, string>("if_exists", type.ToString().ToLower()),
                });
                // Having content makes FederationRequestAsync send this as a POST.
                var response = await FederationRequestAsync("https://" + janusUri + "/users/me/credentials", emptyCt, request);
                return response.StatusCode;
            }
            return HttpStatusCode.Unused;
        }
        private HttpClient client;

        /// <summary>
        /// Every request sent through the component's HttpClient passes through this handler. It
        /// reads per-request "maxAttempts", "timeout" and "canAuthorize" properties, retries
        /// failures with a doubling delay and re-authorises once per 401 when allowed. When a host
        /// has both IPv4 and IPv6 addresses it races the two and stores the winner in the owner's
        /// dnsResolutionType.
        /// </summary>
        private class FedDelegator : DelegatingHandler
        {
            EasyOnlineComponent owner;
            public FedDelegator(EasyOnlineComponent owner)
            {
                InnerHandler = new HttpClientHandler();
                this.owner = owner;
            }

            async Task<HttpResponseMessage> DelayedSendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Gives the IPv6 request a 300 ms head start in the address-family race.
                await Task.Delay(300);
                return await base.SendAsync(request, cancellationToken);
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                HttpResponseMessage response = null;
                int attempt = 0;
                // Defaults of 4 attempts and shortTimeout apply when the request carries no
                // properties.
                int maxAttempts = 4;
                int timeout = shortTimeout;
                object maxAttemptsObj;
                if (request.Properties.TryGetValue("maxAttempts", out maxAttemptsObj))
                {
                    maxAttempts = (int)maxAttemptsObj;
                }
                object timoutObj;
                if (request.Properties.TryGetValue("timeout", out timoutObj))
                {
                    timeout = (int)timoutObj;
                }
                int delay = 500;
                bool runIpTest = false;
                IPAddress ipv6 = null;
                request.Headers.Add("Host", request.RequestUri.Host);

                EDNSResolutionType localDNSResType = owner.dnsResolutionType;

                // The first request after a reset resolves the host once. Both families present
                // means race them, IPv6 only means use IPv6 literals, and IPv4 only or nothing
                // means let the system resolve the name (Any).
                if (localDNSResType == EDNSResolutionType.Unspecified)
                {
                    IPHostEntry entry = await Dns.GetHostEntryAsync(request.RequestUri.Host);
                    var ipv4 = entry.AddressList.FirstOrDefault(addr => addr.AddressFamily == AddressFamily.InterNetwork);
                    ipv6 = entry.AddressList.FirstOrDefault(addr => addr.AddressFamily == AddressFamily.InterNetworkV6);

                    if (ipv4 == null && ipv6 == null)
                    {
                        localDNSResType = EDNSResolutionType.Any;
                    }
                    else if (ipv4 == null)
                    {
                        localDNSResType = EDNSResolutionType.IPv6;
                    }
                    else if (ipv6 == null)
                    {
                        localDNSResType = EDNSResolutionType.Any;
                    }
                    else
                    {
                        runIpTest = true;
                    }
                }

                do
                {
                    response?.Dispose();
                    // Each attempt has its own timeout linked to the caller's token, so either one
                    // cancels it.
                    CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    cts.CancelAfter(timeout);
                    try
                    {
                        if (runIpTest)
                        {
                            // The IPv6 leg is a copy aimed at the bracketed IPv6 literal with the
                            // original Host header. The body is copied into memory because one
                            // content instance cannot be sent by both requests.
                            HttpRequestMessage req2 = new HttpRequestMessage(request.Method, request.RequestUri.ToString());
                            if (request.Content != null)
                            {
                                MemoryStream ms = new MemoryStream();
                                await request.Content.CopyToAsync(ms);
                                ms.Position = 0;
                                req2.Content = new StreamContent(ms);
                                foreach (var header in request.Content.Headers)
                                {
                                    req2.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                                }
                            }

                            UriBuilder ipv6Builder = new UriBuilder(request.RequestUri);
                            UriBuilder ipv4Builder = new UriBuilder(request.RequestUri);
                            ipv6Builder.Host = "[" + ipv6.ToString() + "]";
                            req2.Headers.Add("Host", request.RequestUri.Host);
                            req2.RequestUri = ipv6Builder.Uri;

                            var ipv6Result = base.SendAsync(req2, cts.Token);
                            var ipv4Result = DelayedSendAsync(request, cts.Token);

                            // Whichever leg finishes first is used. If that one threw
                            // HttpRequestException the other leg is awaited instead, and the
                            // family that answered is recorded. Other exceptions go to the retry
                            // catch below.
                            await Task.WhenAny(ipv6Result, ipv4Result);

                            Task<HttpResponseMessage> slowResult = null;
                            EDNSResolutionType slowProtocol = EDNSResolutionType.Unspecified;

                            if (ipv6Result.IsCompleted)
                            {
                                try
                                {
                                    response = await ipv6Result;
                                    localDNSResType = EDNSResolutionType.IPv6;
                                }
                                catch (HttpRequestException)
                                {
                                    slowResult = ipv4Result;
                                    slowProtocol = EDNSResolutionType.Any;
                                }
                            }
                            else
                            {
                                try
                                {
                                    response = await ipv4Result;
                                    localDNSResType = EDNSResolutionType.Any;
                                }
                                catch (HttpRequestException)
                                {
                                    slowResult = ipv6Result;
                                    slowProtocol = EDNSResolutionType.IPv6;
                                }
                            }

                            if (localDNSResType == EDNSResolutionType.Unspecified)
                            {
                                response = await slowResult;
                                localDNSResType = slowProtocol;
                            }

                            slowResult = null;
                        }
                        else if (localDNSResType == EDNSResolutionType.Any)
                        {
                            // Any sends to the hostname and lets the system pick the address.
                            response = await base.SendAsync(request, cts.Token);
                        }
                        else if (localDNSResType == EDNSResolutionType.IPv4)
                        {
                            IPHostEntry entry = await Dns.GetHostEntryAsync(request.RequestUri.Host);
                            UriBuilder ipv4Builder = new UriBuilder(request.RequestUri);
                            var ipv4 = entry.AddressList.FirstOrDefault(addr => addr.AddressFamily == AddressFamily.InterNetwork);
                            ipv4Builder.Host = ipv4.ToString();
                            request.RequestUri = ipv4Builder.Uri;
                            response = await base.SendAsync(request, cts.Token);
                        }
                        else if (localDNSResType == EDNSResolutionType.IPv6)
                        {
                            IPHostEntry entry = await Dns.GetHostEntryAsync(request.RequestUri.Host);
                            UriBuilder ipv6Builder = new UriBuilder(request.RequestUri);
                            ipv6 = entry.AddressList.FirstOrDefault(addr => addr.AddressFamily == AddressFamily.InterNetworkV6);
                            ipv6Builder.Host = "[" + ipv6.ToString() + "]";
                            request.RequestUri = ipv6Builder.Uri;
                            response = await base.SendAsync(request, cts.Token);
                        }
                    }
                    catch (Exception ex)
                    {
                        // With maxAttempts 3, the first failure waits 1000 ms and the second 2000
                        // ms. The third ends the loop with the last response, or a synthetic
                        // Unused response carrying the exception message. runIpTest stays set, so
                        // each retry races again.
                        if (++attempt < maxAttempts)
                        {
                            delay *= 2;
                            await Task.Delay(delay);
                            continue;
                        }
                        else
                        {
                            if (localDNSResType != EDNSResolutionType.Unspecified)
                            {
                                owner.dnsResolutionType = localDNSResType;
                            }

                            if (response == null)
                                response = new HttpResponseMessage
                                {
                                    StatusCode = HttpStatusCode.Unused,
                                    ReasonPhrase = ex.Message,
                                    Content = new ByteArrayContent(Encoding.UTF8.GetBytes(ex.Message))
                                };
                            return response;
                        }
                    }
                    cts.Dispose();
                    HttpStatusCode result = response.StatusCode;
                    switch (result)
                    {
                        case HttpStatusCode.Unauthorized:
                            object canAuthorize;
                            request.Properties.TryGetValue("canAuthorize", out canAuthorize);
                            // A 401 is retried after a fresh Authorize only when the request
                            // allows it. When attempts run out the loop exits and the 401 response
                            // is returned.
                            if (canAuthorize is bool && (bool)canAuthorize)
                            {
                                await owner.Authorize(owner.Credential, owner.OverrideCredentialPassword == "" ? GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().AnonymousPassword : owner.OverrideCredentialPassword, owner.Scope);
                                if (++attempt < maxAttempts)
                                {
                                    delay *= 2;
                                    await Task.Delay(delay);
                                }
                            }
                            else
                            {
                                if (localDNSResType != EDNSResolutionType.Unspecified)
                                {
                                    owner.dnsResolutionType = localDNSResType;
                                }
                                return response;
                            }
                            break;
                        // Server errors 500, 502 and 503 are retried with the same doubling delay;
                        // any other status is returned at once.
                        case HttpStatusCode.InternalServerError:
                        case HttpStatusCode.BadGateway:
                        case HttpStatusCode.ServiceUnavailable:
                            if (++attempt < maxAttempts)
                            {
                                delay *= 2;
                                await Task.Delay(delay);
                            }
                            break;
                        default:
                            if (localDNSResType != EDNSResolutionType.Unspecified)
                            {
                                owner.dnsResolutionType = localDNSResType;
                            }
                            return response;
                    }
                } while (attempt < maxAttempts);
                // The chosen family is stored on the owner so later requests in this attempt skip
                // the DNS probe.
                if (localDNSResType != EDNSResolutionType.Unspecified)
                {
                    owner.dnsResolutionType = localDNSResType;
                }
                return response;
            }
        }

        /// <summary>
        /// Sends POST when content is given and GET otherwise, carrying the current timeout and
        /// retry settings to FedDelegator. A SocketException becomes a NotFound response so callers
        /// only ever check a status code.
        /// </summary>
        private async Task<HttpResponseMessage> FederationRequestAsync(string url, CancellationToken token, HttpContent content = null, int maxAttempts = 3, bool canAuthorize = true)
        {
            HttpRequestMessage msg = new HttpRequestMessage(content != null ? HttpMethod.Post : HttpMethod.Get, url);
            msg.Content = content;
            msg.Properties.Add("canAuthorize", canAuthorize);
            msg.Properties.Add("maxAttempts", maxAttempts);
            msg.Properties.Add("timeout", timeout);
            Stopwatch w = new Stopwatch();
            w.Start();
            HttpResponseMessage code;
            try
            {
                // ConfigureAwait(false) lets the continuation run off the game's synchronization
                // context.
                code = await client.SendAsync(msg).ConfigureAwait(false);
            }
            catch (SocketException)
            {
                code = new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            w.Stop();
            return code;
        }
        #endregion
        #region SERVER OPERATIONS
        /// <summary>
        /// Milliseconds, as passed to CancelAfter for each HTTP attempt.
        /// </summary>
        private const int shortTimeout = 10000;
        private const int longTimeout = 60000;
        int timeout = shortTimeout;
        /// <summary>
        /// Empty until fast initialisation. Afterwards it holds host plus API version without a
        /// scheme, and serves as the base for every service.
        /// </summary>
        private string federationUrl = "";
        /// <summary>
        /// Replaced by every LocalServerLogin or AnubisLogin. OnDestroy sets it to null, which the
        /// handshake checks after each await.
        /// </summary>
        GameSocket socket;
        Stopwatch loginWatch = null;
        Stopwatch captainPlanetWatch = null;
        Stopwatch serverLoginWatch = null;

        string lobbyToken;
        /// <summary>
        /// The encrypted form of the session token, sent as the access_token of the socket login on
        /// the federation path.
        /// </summary>
        string lobbyTokenEncrypted;

        /// <summary>
        /// Values are sent to the game tracker as (int), so the order of members decides the
        /// reported codes.
        /// </summary>
        private enum ELoginStatus
        {
            SUCCESS,
            CREATE_CONNECTION_PARSING_FAILURE,
            CREATE_CONNECTION_FAILURE,
            LOGIN_PARSING_FAILURE,
            LOGIN_FAILURE,
            CONNECT_GAME_PARSING_FAILURE,
            CONNECT_GAME_FAILURE,
            NO_PANDORA,
            AUTOMATCH_FAILURE,
            NO_ACCESS_TOKEN,
            OTHER_FAILURE,
            NO_FEDERATION_URL,
            ANUBIS_CONNECTION_INTERRUPTED_1,
            ANUBIS_CONNECTION_INTERRUPTED_2,
            ANUBIS_CONNECTION_INTERRUPTED_3,
            ANUBIS_CONNECTION_INTERRUPTED_4,
            ANUBIS_CONNECTION_INTERRUPTED_5,
            ANUBIS_CONNECTION_INTERRUPTED_6,
        }

        //Federation Set-up
        int sessionID;

        /// <summary>
        /// The maximum number of recent session IDs the SID file is trimmed toward.
        /// </summary>
        private const int maxSessionIDCount = 10;

        Game.Tracking.GameTrackingComponent gameTracker;

        string sessionIDKey = "SessionID";

        enum OCTLaunchState
        {
            PreConnection,
            PrevOnline,
            PrevOffline,
        }
        /// <summary>
        /// The server message index of a pending online switch; 0 means none.
        /// </summary>
        uint userSyncKey = 0;

        /// <summary>
        /// ConnectionStatus yields only the first six values; the others are not produced by this
        /// class.
        /// </summary>
        public enum EConnectionStatus
        {
            OFFLINE,
            CONNECTING,
            STANDBY,
            LOADING,
            ONLINE,
            CONFLICT,
            Expired,
            Failed,
            SWITCH,
            RealTime,
            FailedPurchaseSyncPossible,
            FailedPurchaseManualResolve,
            NoBackend
        }

        /// <summary>
        /// A mutable struct held in a public field, so the timing assignments in this class update
        /// it in place.
        /// </summary>
        [TemplateIgnore(true)]
        public OnlineTimings onlineTimings = new OnlineTimings();
        /// <summary>
        /// All values are milliseconds. The Gaia times run from InitializeCaptainPlanet. reachGS
        /// covers the room request, or the whole local login. completeLogin runs from Connect until
        /// the login result or GoOffline.
        /// </summary>
        public struct OnlineTimings
        {
            public long captainPlanetFullInit;
            public long captainPlanetFastInit;
            public long anubisLogin;
            public long serverLogin;
            public long connectToServer;
            public long reachGS;
            public long completeLogin;
        }

        /// <summary>
        /// Completed with true only by HandleLoginStatus and with false by GoOffline.
        /// </summary>
        TaskCompletionSource<bool> connectedTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        TaskCompletionSource<bool> captainPlanetTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Kept so GoOffline can flush cached messages even after the attempt has ended.
        /// </summary>
        private MessageDispatcherComponent dispatcher;
        enum EDNSResolutionType
        {
            Unspecified,
            IPv4,
            IPv6,
            Any
        }
        /// <summary>
        /// Also tells GameSocket.Connect to prefer IPv6 when IPv6 won the HTTP race.
        /// </summary>
        EDNSResolutionType dnsResolutionType = EDNSResolutionType.Unspecified;

        public enum EClientRestartReason
        {
            ProgressReset,       //the server reset this user profile
            Unknown
        }

        /// <summary>
        /// Serialised into the LEVEL_START payload with these key names.
        /// </summary>
        private struct LevelStartMsg
        {
            [JsonProperty("level")]
            public int level;
            [JsonProperty("type")]
            public string type;
            [JsonProperty("boosters")]
            public List<string> boosters;
        }

        /// <summary>
        /// Posts the anonymous password and device ID to the federation sessions endpoint for this
        /// client ID and credential. A 200 fills the controller host, port, room and both lobby
        /// tokens used by AnubisLogin.
        /// </summary>
        async Task<HttpStatusCode> CreateHolosSession()
        {
            CancellationToken emptyCt = new CancellationToken();
            if (federationUrl != "")
            {
                var postParams = new Dictionary<string, string>
                {
                     { "password", GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().AnonymousPassword },
                     { "device_id", GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().GDID }
                };
                HttpContent content = new FormUrlEncodedContent(postParams);
                var response = await FederationRequestAsync("https://" + federationUrl + "/sessions/" + Uri.EscapeDataString(GameApplication.Instance.Defs.ClientID) + "/" + Uri.EscapeDataString(Credential), emptyCt, content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var ob = JObject.Parse(Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync()));
                    ControllerHost = ob.Value<string>("controller_host");
                    ControllerPort = ob.Value<int>("controller_port");
                    RoomId = ob.Value<string>("room_id");
                    lobbyToken = ob.Value<string>("access_token");
                    lobbyTokenEncrypted = ob.Value<string>("encrypted_access_token");
                }
                return response.StatusCode;
            }
            return HttpStatusCode.Unused;
        }

        /// <summary>
        /// Opens a raw socket and sends the credential as UTF-8 followed by one zero byte, so a
        /// 5-byte credential goes out as 6 bytes. It reports SUCCESS unless the connect or send
        /// throws, which Connect's catch handles.
        /// </summary>
        async Task<ELoginStatus> LocalServerLogin(string host, int port)
        {
            socket = new GameSocket(host, port);
            await socket.Connect(dnsResolutionType == EDNSResolutionType.IPv6);

            var data = Encoding.UTF8.GetBytes(Credential);
            var zeroTerminatedData = new byte[data.Length + 1];

            data.CopyTo(zeroTerminatedData, 0);

            zeroTerminatedData[zeroTerminatedData.Length - 1] = 0;

            await socket.SendAsync(zeroTerminatedData, 0, zeroTerminatedData.Length);

            return ELoginStatus.SUCCESS;
        }

        public bool CanApplyHestiaConfig => World.GetApplicationSystem<CaptainPlanet.CaptainPlanet>().CanApplyStashedHestiaConfig;

        /// <summary>
        /// Applies the stashed config. Only when something was applied and the call is not forced
        /// is the server notified with APPLY_HESTIA_CONFIG; the answer is not used.
        /// </summary>
        public async void ApplyHestiaConfig(bool forced = false)
        {
            if (GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().ApplyStashedHestiaConfig())
            {
                if (!forced)
                {
                    try
                    {
                        MessageIntParam answer = (MessageIntParam)await TypedNetworkMessage<object>.SendRPC(ENetworkMessageType.APPLY_HESTIA_CONFIG, 0, 0);
                    }
                    catch (TaskCanceledException) { }
                }
            }
        }

        /// <summary>
        /// Asks the matchmaker for a room for this client ID. The room ID comes from "id" here,
        /// while session creation reads "room_id".
        /// </summary>
        async Task<HttpStatusCode> Automatch()
        {
            CancellationToken emptyCt = new CancellationToken();

            var matchmaker = await LocateService("matchmaker", emptyCt);
            if (matchmaker != "")
            {
                Dictionary<string, string> postParams = new Dictionary<string, string>
                {
                    { "access_token", GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().AccessToken },
                    { "fill", "1" },
                    { "isolated", "true" },
                    { "server_type", "ts" },
                    { "midgame_join", "false" }
                };

                HttpContent content = new FormUrlEncodedContent(postParams);
                var response = await FederationRequestAsync("https://" + matchmaker + "/rooms/" + GameApplication.Instance.Defs.ClientID + "/automatch/default_automatcher", emptyCt, content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var ob = JObject.Parse(Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync()));
                    ControllerHost = ob.Value<string>("controller_host");
                    ControllerPort = ob.Value<int>("controller_port");
                    RoomId = ob.Value<string>("id");
                }
                return response.StatusCode;
            }
            return HttpStatusCode.Unused;
        }

        /// <summary>
        /// A three-step JSON exchange: read the server greeting, send login and read the result,
        /// then send connect game with the room ID and read the result. Each reply goes through
        /// HandleAnubisResponse. OnDestroy can null the socket during any await, so each await is
        /// followed by a check with its own INTERRUPTED status.
        /// </summary>
        async Task<ELoginStatus> AnubisLogin(string host, int port, string roomId)
        {
            try
            {
                byte[] readBuffer = new byte[1024];

                socket = new GameSocket(host, port);
                await socket.Connect(dnsResolutionType == EDNSResolutionType.IPv6);

                if (socket == null)
                {
                    return ELoginStatus.ANUBIS_CONNECTION_INTERRUPTED_1;
                }

                JObject response = await socket.ReceiveAnubisCommandAsync(readBuffer);

                if (socket == null)
                {
                    return ELoginStatus.ANUBIS_CONNECTION_INTERRUPTED_2;
                }

                var status = HandleAnubisResponse(response, ELoginStatus.CREATE_CONNECTION_PARSING_FAILURE, ELoginStatus.CREATE_CONNECTION_FAILURE);
                if (status != ELoginStatus.SUCCESS)
                {
                    return status;
                }

                JObject login = new JObject();
                login["action"] = "login";
                // On the federation path the encrypted lobby token is sent with a targeted nonce
                // type. Otherwise the greeting's nonce is encrypted by the auth service.
                if (useHolos)
                {
                    login["access_token"] = lobbyTokenEncrypted;
                    login["nonce_type"] = "targeted";
                }
                else
                {
                    var nonce = response.Value<string>("nonce");
                    login["access_token"] = await EncryptAccessTokenAsync(nonce);
                }
                await socket.SendAnubisCommandAsync(login);

                if (socket == null)
                {
                    return ELoginStatus.ANUBIS_CONNECTION_INTERRUPTED_6;
                }

                response = await socket.ReceiveAnubisCommandAsync(readBuffer);

                if (socket == null)
                {
                    return ELoginStatus.ANUBIS_CONNECTION_INTERRUPTED_3;
                }

                status = HandleAnubisResponse(response, ELoginStatus.LOGIN_PARSING_FAILURE, ELoginStatus.LOGIN_FAILURE);
                if (status != ELoginStatus.SUCCESS)
                {
                    return status;
                }

                JObject connect = new JObject();
                connect["action"] = "connect game";
                connect["room_id"] = roomId;
                await socket.SendAnubisCommandAsync(connect);

                if (socket == null)
                {
                    return ELoginStatus.ANUBIS_CONNECTION_INTERRUPTED_4;
                }

                response = await socket.ReceiveAnubisCommandAsync(readBuffer);

                if (socket == null)
                {
                    return ELoginStatus.ANUBIS_CONNECTION_INTERRUPTED_5;
                }

                status = HandleAnubisResponse(response, ELoginStatus.CONNECT_GAME_PARSING_FAILURE, ELoginStatus.CONNECT_GAME_FAILURE);
                if (status != ELoginStatus.SUCCESS)
                {
                    return status;
                }
            }
            catch (SocketException)
            {
                // Only socket errors become OTHER_FAILURE here; other exceptions reach Connect's
                // catch.
                return ELoginStatus.OTHER_FAILURE;
            }
            return ELoginStatus.SUCCESS;
        }

        /// <summary>
        /// Uses the same platform mapping as Connect's social manager setup; any other platform
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static SocialManager.SNSType GetSNSType()
        {
            switch (PlatformInfo.CurrentPlatform)
            {
                case PlatformInfo.PlatformType.Android:
                    return SocialManager.SNSType.Google;
                case PlatformInfo.PlatformType.Unknown:
                    return SocialManager.SNSType.Facebook;
                case PlatformInfo.PlatformType.UWP:
                    return SocialManager.SNSType.AppleSignIn;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private ELoginStatus HandleAnubisResponse(JObject ob, ELoginStatus parseErrorStatus, ELoginStatus errorLoginStatus)
        {
            // A null reply or a missing "success" key gives the parse-error status. Only an
            // explicit false fills LastConnectionError and gives the failure status.
            if (ob == null || ob["success"] == null || ob.Value<bool>("success") == false)
            {
                if (ob == null || ob["success"] == null)
                {
                    return parseErrorStatus;
                }
                else
                {
                    string action = ob.Value<string>("action") ?? "N/A";
                    string reason = ob.Value<string>("reason") ?? "N/A";
                    string error = ob.Value<string>("error") ?? "N/A";
                    string code = ob["code"]?.Value<string>() ?? "N/A";
                    // Missing fields show as N/A, so a reply with only a reason of "full" gives
                    // "N/A-R:full E:N/A".
                    LastConnectionError = $"{code}-R:{reason} E:{error}";
                    return errorLoginStatus;
                }
            }

            return ELoginStatus.SUCCESS;
        }

        /// <summary>
        /// Runs once the dispatcher has registered its messages and sends LOGIN_START; the reply
        /// arrives in HandleLoginStatus. The sync key is cleared first so a stale switch from an
        /// earlier session cannot leave the status in STANDBY.
        /// </summary>
        ELoginStatus ServerLogin()
        {
            userSyncKey = 0;
            CaptainPlanet.CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>();
            var pSave = World.GetGlobalComponent<PlayerSave>();
            var pSaveStorage = World.GetGlobalComponent<PlayerSaveStorage>();
            var oSave = World.GetGlobalComponent<OnlineOnlyComponent>().SaveData;
            Ixtarex.Engine.LocalizationComponent lang = GameApplication.Instance.World.GetGlobalComponent<LocalizationComponent>();
            Ixtarex.Engine.LocalStorageComponent lsc = World.GetGlobalComponent<Ixtarex.Engine.LocalStorageComponent>();
            OverrideCountry = lsc.Get("OverrideCountry", OverrideCountry);

            // Fields that depend on the save are zero or empty while it is not loaded. The raw
            // save is sent as OldSave only when its version does not match the client.
            var lm = new LoginMessage
            {
                DeviceId = captainPlanet.GDID,
                Language = OverrideLanguage == "" ? lang.Culture.Language.LanguageCode : OverrideLanguage,
                Country = String.IsNullOrEmpty(OverrideCountry) ? captainPlanet.CountryCode : OverrideCountry,
                Dirtiness = !pSaveStorage.IsLoaded ? 0 : pSave.SaveData.DirtinessCounter,
                Uuid = pSaveStorage.IsLoaded ? pSave.SaveData.UUID : "",
                TimeToken = pSaveStorage.IsLoaded ? pSave.TimeToken : 0,
                Compatibility = pSaveStorage.IsLoaded ? pSave.SaveData.CompatibilityVersion : 0,
                Playtime = !pSaveStorage.IsLoaded ? 0 : World.GetGlobalComponent<PlayTime>()?.SaveData?.PlayTimeSeconds ?? 0,
                HestiaSlot = captainPlanet.HestiaSlot,
                LevelVersion = 0,
                OfflineEvents = World.GetGlobalComponent<Game.SocialEvents.SEMComponent>().GetCachedEventIds(),
                OldSave = !pSave.IsVersionMatch ? pSaveStorage.RawSaveData : ""
            };
            JObject json = JObject.FromObject(lm);

            // send age to server
            var age = captainPlanet.GetCompliancyAge();
            var gender = captainPlanet.GetCompliancyGender().ToString();
            var regionCode = captainPlanet.CountryCode;

            // Age, gender and registration country are added only when the stored flag exists and
            // is false. A missing key counts as processed here, whereas HandleLoginStatus treats a
            // missing key as unprocessed and writes true.
            if (lsc != null && !lsc.Get("age_processed", true))
            {
                json["age"] = age;
                json["gender"] = gender;
                json["registration_country"] = regionCode;
            }

            TypedNetworkMessage<JToken>.Send(ENetworkMessageType.LOGIN_START, json);
            // serverLoginWatch started when ConnectToServer succeeded, so serverLogin measures the
            // wait for message registration.
            serverLoginWatch.Stop();
            onlineTimings.serverLogin = serverLoginWatch.ElapsedMilliseconds;
            return ELoginStatus.SUCCESS;
        }
        #endregion
    }
}
