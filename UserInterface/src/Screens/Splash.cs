/*
 * Runs the splash screen. It fits a splash image and a localized logo to the viewport, then drives
 * one async startup sequence that waits for these steps in order: the intro, the local save,
 * fonts, required DLC, the age and consent gates, a connection or timeout, the offline store and
 * the main-menu map. Only after that does it reveal the start and connect buttons. Readiness is
 * tracked by TaskCompletionSource fields that event handlers complete and the sequence awaits, all
 * sharing one CancellationTokenSource. OnAddedToStage must create these before StartSequence runs,
 * and Cancel unsubscribes every handler and cancels the sources. Tapping start, or finishing an
 * account link, ends in StartGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Game;
using Game.Components;
using Game.Components.CampaignMap;
using Game.Components.Notifications;
using Game.DataTables;
using Game.DLC;
using Game.Levels;
using Game.Localization;
using Game.Narrative;
using Game.Online;
using Game.SaveData;
using Game.Scripts;
using Game.Scripts.Events;
using Game.SocialEvents;
using Game.Store;
using Game.Tracking;
using Game.Tutorials;
using static UserInterface.Root;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.Login;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;
using UserInterface.Utils;
using CaptainPlanet = Ixtarex.CaptainPlanet;

namespace UserInterface.Screens
{
    public class Splash : UserInterface.Components.UIMenu
    {
        /// <summary>
        /// When true, HandleConnectionStatus replaces the server-reported status with
        /// CheatConnectionStatus, so the popup branch for any status can be reached on demand.
        /// </summary>
        [DebugAttribute("Online")]
        public static bool UseCheatConnectionStatus { get; set; } = false;
        [DebugAttribute("Online")]
        public static CaptainPlanet.CaptainPlanet.ConnectionStatus CheatConnectionStatus { get; set; } = CaptainPlanet.CaptainPlanet.ConnectionStatus.MandatoryUpdate;
        #region Members

        /// <summary>
        /// Read together with WasIntroShown in StartSequence. When false, the logo and intro are
        /// skipped and introPlayedSource completes at once, which also releases HandleInitMessage
        /// and CheckIfForcedOnline.
        /// </summary>
        [DebugAttribute("UI")]
        static bool IsIntroEnabled { get; set; } = true;
        /// <summary>
        /// Makes HandleAgeGate show the age gate even when InitCompliancy reports that it is not
        /// needed.
        /// </summary>
        [DebugAttribute("UI")]
        static bool IsAgeGateForced { get; set; } = false;

        #region FlashVariables

        /// <summary>
        /// None of these fields is assigned in this class. OnAddedToStage dereferences each of
        /// them, so all must be non-null by the time the screen is added to the stage.
        /// </summary>
        public UIButton btnStart;
        public ButtonFacebook btnConnect; // aka UITextfield_LinkFacebook
        public ButtonConnectRed btnConnectRed;
        public ButtonConnectApple btnConnectApple;
        /// <summary>
        /// Visible only during ShowLogo, for kCyteraSplashShowTime, scaled there to cover the whole
        /// viewport.
        /// </summary>
        public MovieClip cyteraSplash;
        public MovieClip splash;
        public IconLoading iconLoading;
        public SplashConnectedLine connectedLine;
        public UITextField textLoading;
        public UITextField textCopyright;
        /// <summary>
        /// Reparented to the debug layer in OnAddedToStage and removed in OnRemovedFromStage. Its
        /// text comes from RefreshServerInfo.
        /// </summary>
        public Textfield textServerInfo;
        /// <summary>
        /// Visible whenever any connect button is visible. UpdateButtonPosition uses its visibility
        /// to choose between the two button layouts.
        /// </summary>
        public Textfield textSaveProgress;

        #endregion FlashVariables

        /// <summary>
        /// A single AgeGate is shared by HandleAgeGate, HandleCMP and HandleGoogleDisclaimer. When
        /// it is still on the menu stack, the later steps switch its panel instead of pushing a
        /// second one.
        /// </summary>
        AgeGate ageGate;
        readonly TimeSpan kCyteraSplashShowTime = TimeSpan.FromMilliseconds(2300.0);

        /// <summary>
        /// Recreated each time the screen is staged and cancelled by Cancel. The sequence checks it
        /// between awaits, so a removal ends StartSequence with an OperationCanceledException,
        /// which StartSequence swallows.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Completed by OnConnectionStatusChanged on ONLINE. StartSequence awaits it, or races it
        /// against a timeout, and reveals the connect buttons once it finishes.
        /// </summary>
        TaskCompletionSource<bool> connectedSource;
        /// <summary>
        /// Completed immediately if the StoreManager is already loaded, otherwise by
        /// OnOfflineStoreLoaded.
        /// </summary>
        TaskCompletionSource<bool> offlineStoreLoadedSource;
        /// <summary>
        /// Completed by OnMapLoaded when the main-menu map is created. It is the last gate before
        /// the start button appears.
        /// </summary>
        TaskCompletionSource<bool> mapLoadedSource;
        /// <summary>
        /// Completed at the end of DownloadDLCs. HandleInitMessage waits on it, so
        /// connection-status popups never appear before the required DLC is mounted.
        /// </summary>
        TaskCompletionSource<bool> dlcDownloadedSource;
        /// <summary>
        /// Completed by OnSaveLoaded from PlayerSaveStorage. StartSequence blocks on it before it
        /// checks fonts and language.
        /// </summary>
        TaskCompletionSource<bool> saveLoadedSource;
        /// <summary>
        /// Completed by the Intro's Pop handler, or directly when no intro is needed.
        /// HandleInitMessage and CheckIfForcedOnline await it so their popups don't cover the
        /// intro.
        /// </summary>
        TaskCompletionSource<bool> introPlayedSource;

        /// <summary>
        /// Created by AddErrorMessagePossibilityToScreen. StartGame appends failure reasons to it,
        /// and the hidden tap area fills it with the last connection error.
        /// </summary>
        Textfield textErrorMessage; 
        /// <summary>
        /// Counts taps on btnErrorMessage and is never reset, so once past four every further tap
        /// refreshes the message.
        /// </summary>
        int ErrorMessageTapCounter;
        MovieClip btnErrorMessage; 

        /// <summary>
        /// Set by HandleConnectionStatus for blocking statuses. While true, StartSequence neither
        /// shows the start button nor schedules the connect buttons.
        /// </summary>
        bool blockPlaying = false;
        /// <summary>
        /// True only while ShowIntro awaits the intro. Cancel reads it to decide whether to wait
        /// for the intro's Pop or cancel the intro source outright.
        /// </summary>
        bool introPlaying = false;
        /// <summary>
        /// Set by OnNewAccountLinked during a login. SnsLoginHandler reports the inventory tracking
        /// event only when it is set.
        /// </summary>
        bool IsNewAccountLinked = false;

        /// <summary>
        /// Commands are created in OnAddedToStage, with the account-conflict one created in
        /// InitAccountConflict, and OnRemovedFromStage disposes them.
        /// </summary>
        HandleDataConflictCommand handleDataConflictCommand;
        HandleOnlineSwitchCommand handleOnlineSwitchCommand;
        HandleAccountConflictCommand handleAccountConflictCommand;
        ApplyHestiaConfigCommand applyHestiaConfigCommand;
        ApplySEMCommand applySEMCommand;

        /// <summary>
        /// These static flags outlive each Splash instance. WasIntroShown limits the intro to once
        /// per process, and optionalUpdateShown keeps the optional-update popup to one showing
        /// across StartSequence and HandleConnectionStatus.
        /// </summary>
        static bool WasIntroShown = false;
        /// <summary>
        /// Set after a fresh age-gate registration. HandleGoogleDisclaimer then treats the user as
        /// new and shows the panel without a close button.
        /// </summary>
        static bool wasCookiePolicyButtonShown = false;
        static bool optionalUpdateShown = false;
        /// <summary>
        /// Lets ShowStartButtonCallback ignore the first OFFLINE after HideStartButton(false) and
        /// react only to a second one.
        /// </summary>
        bool didWeWentOffline = false;

        #endregion Members

        #region Loading

        /// <summary>
        /// These properties look the service up on every access instead of caching it.
        /// </summary>
        CaptainPlanet.SocialManager socialManager => GameApplication.Instance.GetSystem<CaptainPlanet.SocialManager>();
        PlayerSave playerSave => Root.GetGlobalComponent<PlayerSave>();
        GameLocalizationComponent localization => Root.GetGlobalComponent<GameLocalizationComponent>();
        PlayerSaveStorage playerSaveStorage => Root.GetGlobalComponent<PlayerSaveStorage>();

        /// <summary>
        /// Centres the background bitmap on the splash clip's origin, then centres the logo
        /// horizontally 230 units below the background's top edge. For a background 2048 high, the
        /// background Y is -1024 and the logo Y is -1024 + 230 = -794. Placing the clip's origin at
        /// screen centre then centres both images.
        /// </summary>
        void LoadSplashFromFile()
        {
            var splashBitmapData = BitmapData.FromFile(@"Menus/images/Splash/Splash.png");
            var splashBitmap = new Bitmap(splashBitmapData, true);
            splash.AddChild(splashBitmap);

            splashBitmap.X = -splashBitmap.Width / 2f;
            splashBitmap.Y = -splashBitmap.Height / 2f;

            float logoMargin = 230;

            var logoBitmapData = GetLogoBitmapData();
            var logoSplash = new Bitmap(logoBitmapData, true);

            logoSplash.X = -logoSplash.Width / 2;
            logoSplash.Y = splashBitmap.Y + logoMargin;
            splash.AddChild(logoSplash);
        }

        /// <summary>
        /// Maps the current language to a logo suffix: Russian gives ru, Japanese gives ja, any
        /// code starting with the Portuguese code gives br, so regional variants match, and every
        /// other language falls back to en.
        /// </summary>
        public static BitmapData GetLogoBitmapData()
        {
            string languageExtension = "en";
            string currentLanguage = Root.Instance.Localization.Language.LanguageCode;
            if (currentLanguage == LanguageInfo.Russian.LanguageCode)
                languageExtension = "ru";
            else if (currentLanguage.StartsWith(LanguageInfo.Portuguese.LanguageCode))
                languageExtension = "br";
            else if (currentLanguage == LanguageInfo.Japanese.LanguageCode)
                languageExtension = "ja";

            return BitmapData.FromFile($@"Menus/images/Splash/Logo_{languageExtension}.png");
        }

        /// <summary>
        /// Builds the debug label "version.revision:platform" followed by a newline, the data
        /// centre and the alias. For example, version 1.2, revision 345, the id mapped to iOS and
        /// alias abc give "1.2.345:iOS" above "&lt;DataCenter&gt; abc". A null Defs leaves empty
        /// pieces, because concatenation treats null as empty. It also runs on every
        /// OnUserAliasAvailable.
        /// </summary>
        void RefreshServerInfo(string alias)
        {
            string platformPostfix = "NIF";
            string clientID_GGI = GameApplication.Instance.Defs?.ClientID_GGI;

            // One client id selects the iOS postfix, another selects And, and any other value
            // keeps NIF.
            if (clientID_GGI == "72861")
            {
                platformPostfix = "iOS";
            }
            else if (clientID_GGI == "72863")
            {
                platformPostfix = "And";
            }
            textServerInfo.HtmlText = Root.Instance.Localization.FormatString(GameApplication.Instance.Defs?.ClientID_Version + "." + GameApplication.Instance.Defs?.Revision + ":" + platformPostfix + "\n" + GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().DataCenter + " " + alias);

            LocalStorageComponent lst = GetGlobalComponent<LocalStorageComponent>();
            // Only non-empty aliases are written, and they are saved at once so the next launch
            // can read them back under the "alias" key.
            if(alias != null && alias != "")
            {
                lst.Set("alias", alias);
                lst.Save();
            }
        }

        /// <summary>
        /// Builds the layout, wires the buttons, creates every completion source and the
        /// subscriptions that complete them, starts the commands, and then launches StartSequence.
        /// In the editor it first waits for the scene load, and StartSequence is instead started by
        /// OnMapLoaded once the world runs. This is async void, so callers do not wait for it.
        /// </summary>
        protected override async void OnAddedToStage(object sender, EventArgs e)
        {
            // Add the server info text
            Layers.DebugLayer.AddChild(textServerInfo);
            textServerInfo.X = 16;
            textServerInfo.Y = 16;

            // Set the splash
            LoadSplashFromFile();

            // Resize
            float splashRatio = splash.Width / splash.Height;
            float screenWidth = Instance.LocalViewport.Width;
            float screenHeight = Instance.LocalViewport.Height;
            float aspectRatio = screenWidth / screenHeight;

            // Portrait screens within 1/16 of 9:16, that is a ratio between 0.5 and 0.625, fit to
            // width and then enlarge by 4/3. A 1080x1920 screen (ratio 0.5625) therefore gets a
            // 1440-wide splash that overhangs both sides equally, because the splash is centred.
            if (GameMath.Abs(aspectRatio - 9.0f / 16.0f) < 1.0f / 16.0f)
            {
                splash.Width = screenWidth;
                splash.ScaleX *= 4.0f / 3.0f;
                splash.ScaleY = splash.ScaleX;
            }
            else if (aspectRatio > splashRatio)
            {
                splash.Width = screenWidth;
                splash.ScaleY = splash.ScaleX;
            }
            else
            {
                splash.Height = screenHeight;
                splash.ScaleX = splash.ScaleY;
            }
            splash.X = screenWidth / 2;
            splash.Y = screenHeight / 2;
                     
            //Hide these elements until they are needed
            textLoading.Visible = false;
            iconLoading.Visible = false;
            btnStart.Visible = false;
            textSaveProgress.Visible = false;
            btnConnect.Visible = false;
            btnConnectRed.Visible = false;
            btnConnectApple.Visible = false;
            connectedLine.Visible = false;
            
            // Add Listeners to buttons
            btnStart.TouchTap += BtnStart_TouchTap;
            btnConnect.TouchTap += BtnConnect_TouchTap;
            btnConnectRed.TouchTap += BtnConnectRed_TouchTap;
            // The second connect button shares the same handler, which takes its SNS type from
            // EasyOnlineComponent.GetSNSType rather than from which button was tapped.
            btnConnectApple.TouchTap += BtnConnectRed_TouchTap;

            // Move it at the bottom of the screen
            textCopyright.LabelID = "UI.SplashCopyright";
            connectedLine.LabelID = "UI.Connected";
            textCopyright.Y = screenHeight - 16f - textCopyright.Height - bottomNotchSize;

            btnStart.LabelID = "UI.Start";
            btnConnect.LabelID = "UI.FacebookConnectButton";

            btnConnectRed.PositionRelativeTo(textCopyright, VerticalAnchor.Bottom, 16);
            btnConnectApple.PositionRelativeTo(textCopyright, VerticalAnchor.Bottom, 16);
            btnConnect.PositionRelativeTo(textCopyright, VerticalAnchor.Bottom, 16);
            textSaveProgress.PositionRelativeTo(btnConnect, VerticalAnchor.Bottom, 16);
            btnStart.PositionRelativeTo(textSaveProgress, VerticalAnchor.Bottom, 16);

            // Aligns the loading text's bottom with btnConnect's bounds and puts the spinner half
            // its height plus 16 above the text.
            textLoading.Y = btnConnect.GetBounds(this).Bottom - textLoading.Height;
            iconLoading.Y = textLoading.Y - iconLoading.Height * 0.5f - 16;
            connectedLine.Y = btnConnect.Y;

            // Every control shares the splash's X, which is the screen centre. textSaveProgress
            // subtracts half its width, so it is centred as well.
            btnConnectRed.X = btnConnectApple.X = btnConnect.X = btnStart.X = connectedLine.X = iconLoading.X = textLoading.X = textCopyright.X = splash.X;
            textSaveProgress.X = splash.X - textSaveProgress.Width / 2;

            // In the editor, the global components read below are only used after the scene has
            // loaded.
            if (MainLoop.IsEditor)
            {
                await AwaitLoadedScene();
            }

            // Register a listener to OnUserAliasAvailable, this is for the case when alias is available later
            // or alias is changed
            LocalStorageComponent lst = GetGlobalComponent<LocalStorageComponent>();
            // Shows "----" until a real alias is stored or arrives through OnUserAliasAvailable.
            RefreshServerInfo(lst.Get<string>("alias", "----"));
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnUserAliasAvailable += RefreshServerInfo;

            this.cyteraSplash.Visible = false;

            //error panel
            AddErrorMessagePossibilityToScreen();

            // RunContinuationsAsynchronously stops an event handler that completes a source from
            // resuming StartSequence inline inside that handler's call.
            cancellationTokenSource = new CancellationTokenSource();
            connectedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            offlineStoreLoadedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            mapLoadedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            dlcDownloadedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            saveLoadedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            introPlayedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            EventManager eventManager = GetGlobalComponent<EventManager>();
            eventManager.MainMenuMapCreated += OnMapLoaded;
            playerSaveStorage.OnSaveLoaded += OnSaveLoaded;

            handleDataConflictCommand = new HandleDataConflictCommand();
            // Each command is tried once now and again on every CanExecuteChanged, so it retries
            // whenever its preconditions change.
            handleOnlineSwitchCommand = new HandleOnlineSwitchCommand(handleDataConflictCommand, false);
            CommandExtension.TryExecute(handleOnlineSwitchCommand);
            handleOnlineSwitchCommand.CanExecuteChanged += (s, a) => CommandExtension.TryExecute(handleOnlineSwitchCommand);

            applyHestiaConfigCommand = new ApplyHestiaConfigCommand();
            CommandExtension.TryExecute(applyHestiaConfigCommand);
            applyHestiaConfigCommand.CanExecuteChanged += (s, a) => CommandExtension.TryExecute(applyHestiaConfigCommand);

            applySEMCommand = new ApplySEMCommand();
            CommandExtension.TryExecute(applySEMCommand);
            applySEMCommand.CanExecuteChanged += (s, a) => CommandExtension.TryExecute(applySEMCommand);

            var easyOnline = GetGlobalComponent<EasyOnlineComponent>();
            CaptainPlanet.CaptainPlanet.ConnectionStatus? cpConfigStatus = easyOnline.ConfigStatus;
            // If the config status came before the splash, it is handled now. Otherwise
            // HandleInitMessage waits for OnCaptainPlanetStatusArrived. Either way,
            // HandleInitMessage delays until the intro and DLC are done.
            if (cpConfigStatus.HasValue)
            {
                string banMessage = Root.GetGlobalComponent<PlayerSave>().SaveData.BanMessage;
                HandleInitMessage(cpConfigStatus.GetValueOrDefault(), banMessage);
            }
            else
            {
                eventManager.OnCaptainPlanetStatusArrived += HandleInitMessage;
            }

            eventManager.OnHideStartButton += HideStartButton;

            if (GetGlobalComponent<StoreManager>().IsLoaded)
            {
                offlineStoreLoadedSource.TrySetResult(true);
            }
            else
            {
                GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnOfflineStoreLoaded += OnOfflineStoreLoaded;
            }

            // In the editor, OnMapLoaded starts the sequence instead.
            if (!MainLoop.IsEditor)
            {
                StartSequence();
            }
        }

        /// <summary>
        /// Returns at once unless the world is in Editor play mode. Otherwise it waits for the next
        /// LoadedScene event and removes the local handler in the finally block, so the closure
        /// over tcs is not left attached to the world.
        /// </summary>
        async Task AwaitLoadedScene()
        {
            if (GameApplication.Instance.World.PlayMode != PlayMode.Editor)
                return;

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            
            void onLoadedScene(object sender, World.LoadingEventArgs args)
            {
                tcs.TrySetResult(true);
            }

            try
            {
                GameApplication.Instance.World.LoadedScene += onLoadedScene;
                await tcs.Task;
            }
            finally
            {
                GameApplication.Instance.World.LoadedScene -= onLoadedScene;
            }
        }

        #endregion Loading

        #region Events

        /// <summary>
        /// Re-fits the splash only when the viewport is wider than the splash's current ratio, and
        /// always re-centres it.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            float splashRatio = splash.Width / splash.Height;
            float screenWidth = Instance.LocalViewport.Width;
            float screenHeight = Instance.LocalViewport.Height;
            float currentRatio = screenWidth / screenHeight;

            if (currentRatio > splashRatio)
            {
                splash.Width = screenWidth;
                splash.ScaleY = splash.ScaleX;
            }

            splash.X = screenWidth / 2;
            splash.Y = screenHeight / 2;
        }

        #region ErrorMessage
        /// <summary>
        /// Puts a centred 40-pt white message line on the debug layer at mid-height. It also adds a
        /// transparent (alpha 0) tap area covering the top-left 20% by 20% of the viewport.
        /// textErrorMessage is reused if it already exists, but a new tap area is created on every
        /// call.
        /// </summary>
        public void AddErrorMessagePossibilityToScreen()
        {
            if (textErrorMessage == null)
                textErrorMessage = new Textfield();
            textErrorMessage.Name = "textErrorMessage";
            textErrorMessage.MouseEnabled = false;
            textErrorMessage.FontSize = 40;
            textErrorMessage.TextColor32 = Color32.White;
            textErrorMessage.Filters = new Filter[] { new GlowFilter(Color32.Black, 6.0f, 6.0f, 20.0f) };
            textErrorMessage.HtmlText = " ";
            textErrorMessage.Width = Instance.LocalViewport.Width;
            textErrorMessage.Align = TextFormatAlign.Center;
            textErrorMessage.Y = Instance.LocalViewport.Height / 2;
            Layers.DebugLayer.AddChild(textErrorMessage);

            btnErrorMessage = new MovieClip();
            btnErrorMessage.Name = "btnErrorMessage";
            Color32 color = Color32.Black;
            color.A = 0;
            btnErrorMessage.Graphics.BeginFill(color);
            btnErrorMessage.Graphics.DrawRect(0, 0, Instance.LocalViewport.Width * 0.2f, Instance.LocalViewport.Height * 0.2f);
            Layers.DebugLayer.AddChild(btnErrorMessage);
            btnErrorMessage.TouchTap += ShowLastErrorMessage;
        }

        void ShowLastErrorMessage(object sender, TouchEventArgs touchEvent)
        {
            // The fifth tap and every later one show EasyOnlineComponent.LastConnectionError. Taps
            // one to four do nothing.
            if (++ErrorMessageTapCounter > 4)
            {
                EasyOnlineComponent easyOnlineComponent = GetGlobalComponent<EasyOnlineComponent>();
                textErrorMessage.HtmlText = Root.Instance.Localization.FormatString(easyOnlineComponent.LastConnectionError);
            }
        }
        #endregion ErrorMessage

        /// <summary>
        /// Disposes the commands and detaches the debug text. It then cancels the intro source
        /// before calling Cancel, so Cancel's wait on that source, when the intro is still playing,
        /// ends immediately instead of blocking.
        /// </summary>
        protected override async void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            applySEMCommand?.Dispose();
            applySEMCommand = null;

            applyHestiaConfigCommand?.Dispose();
            applyHestiaConfigCommand = null;

            handleAccountConflictCommand?.Dispose();
            handleAccountConflictCommand = null;

            handleOnlineSwitchCommand?.Dispose();
            handleOnlineSwitchCommand = null;

            handleDataConflictCommand = null;

            Layers.DebugLayer.RemoveChild(textServerInfo);

            // stop any blocking task made in game mode
            introPlayedSource.TrySetCanceled();
            await Cancel();

            // The parent is read from each element itself, because
            // AddErrorMessagePossibilityToScreen put both on the debug layer.
            if (textErrorMessage != null)
            {
                textErrorMessage.Parent.RemoveChild(textErrorMessage);
                btnErrorMessage.TouchTap -= ShowLastErrorMessage;
                btnErrorMessage.Parent.RemoveChild(btnErrorMessage);
            }

            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnUserAliasAvailable -= RefreshServerInfo;
        }

        #endregion Events

        /// <summary>
        /// Wraps a task through WithCancellation with the shared token, so awaiting it ends once
        /// Cancel runs, even if the task itself never completes.
        /// </summary>
        Task Cancellable(Task task)
        {
            return task.WithCancellation(true, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Runs the startup steps strictly in order. It shows the spinner, then the intro, save,
        /// fonts and language, DLC, SEM assets, age gate, connection, offline store, consent steps
        /// and map, and finally the start button. Each step waits for the previous one, and
        /// cancellation anywhere surfaces as an OperationCanceledException that the outer catch
        /// drops silently.
        /// </summary>
        async void StartSequence()
        {
            try
            {
                iconLoading.Init();

                // Start out showing the loading spinner
                ShowLoadingActivity();
                ShowLoadingText();

                EasyOnlineComponent easyOnline = GetGlobalComponent<EasyOnlineComponent>();
                easyOnline.OnConnectionStatusChanged += OnConnectionStatusChanged;
                
                // If the first connection check returns false, it is repeated after the age gate,
                // once EnableConnection has run.
                bool connectAfterAgeGate = !easyOnline.CheckConnection();

                bool isIntroNeeded = !WasIntroShown && IsIntroEnabled;

                if (isIntroNeeded)
                {
                    //Cytera splash screen
                    await ShowLogo();

                    await ShowIntro();

                    // After the intro, this restores the music state stored in the save.
                    Root.Instance.AudioGlobalActor?.StartAction((GetGlobalComponent<PlayerSave>().SaveData.IsMusicEnabled) ? "music_on" : "music_off");
                }
                else
                    introPlayedSource.TrySetResult(true);

                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                Root.Instance.AudioGlobalActor?.StartAction("sfx_amb_main_menu_beach");
                Root.Instance.AudioGlobalActor?.StartAction("m_menu");

                //Wait for save file to be loaded from local storage (or determined that it's a first time launch)
                await saveLoadedSource.Task;
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                GameLocalizationComponent localization = GetGlobalComponent<GameLocalizationComponent>();

                // A false result means the font DLC could not be obtained, and it forces the
                // language selector to appear.
                var hasFont = await UserInterface.Login.DownloadMissingFontDlc.Handle(cancellationTokenSource.Token);

                if (!hasFont)
                {
                    localization.GameLanguagePromptNeeded = true;
                }

                if (localization.GameLanguagePromptNeeded)
                {
                    await ShowLanguageSelector();

                    localization.GameLanguagePromptNeeded = false;
                }

                textSaveProgress.HtmlText = Root.Instance.Localization.FormatString("UI.SplashSaveProgress");
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // DownloadDLCs completes dlcDownloadedSource, which releases any pending
                // HandleInitMessage.
                await DownloadDLCs();

                await PreloadIrisAsset();

                PlatformInfo.KeepScreenOn(false);

                OverrideLocalizations();

                // Compliancy registration finishes before EnableConnection, so the connection is
                // only enabled after the age gate.
                await HandleAgeGate();

                easyOnline.EnableConnection();

                if (connectAfterAgeGate)
                {
                    easyOnline.CheckConnection();
                }

                PlayerSave save = GetGlobalComponent<PlayerSave>();

                // A player who must not play offline gets the long timeout. The code then waits
                // with no time limit, through the internet-required popup, until ONLINE completes
                // connectedSource.
                if (save.ShouldStopUserFromPlaying())
                {
                    easyOnline.LongTimeout = true;
                }

                Task connectionTask = connectedSource.Task;

                if (save.ShouldStopUserFromPlaying())
                {
                    await HandleInternetRequired();
                    await connectionTask;
                    easyOnline.LongTimeout = false;
                }
                else
                {
                    var noNetTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    // noNetTask completes as soon as the internet check returns, whatever its
                    // answer. For example, with a 10 s timeout and a check that answers in 1 s,
                    // the race ends after 1 s even if no connection was made.
                    EasyOnlineComponent.IsInternetAvailable().ContinueWith(x => noNetTask.TrySetResult(true)).FireAndForgetTask();

                    // This delay uses the shared token, so Cancel ends it early. WhenAny does not
                    // throw, so the cancelled offline-store await below is what stops the
                    // sequence.
                    Task connectionTimeoutTask = Task.Delay(TimeSpan.FromSeconds(GetGlobalComponent<ConfigDataTable>().Config.ConnectionTimeoutInSeconds), cancellationTokenSource.Token);
                    await Task.WhenAny(connectedSource.Task, connectionTimeoutTask, noNetTask.Task);
                }

                await offlineStoreLoadedSource.Task;

                await HandleCMP();

                await HandleGoogleDisclaimer();

                await HandleTrackingAuthorization();

                await HandleParentInfoOnStart();

                await mapLoadedSource.Task;

                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                await GetGlobalComponent<NarrativeMode>().RecreateMissingPhotos();
                GetGlobalComponent<Game.Components.Singular.GameSingularModule>().Initialize();

                // The start button shows at once. The connect buttons wait for the connection, and
                // their continuation runs on the UI synchronization context and is dropped if the
                // token is cancelled.
                if(!blockPlaying)
                {
                    connectionTask.ContinueWith(x =>
                    {
                        NoInternetHandler.IsExitAvailable = true;
                        ShowConnectButton();
                        ShowConnectRedButton();
                    }, cancellationTokenSource.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).FireAndForgetTask();

                    ShowStartButton();
                }

                // With no internet, a stored optional-update flag together with a matching save
                // version triggers the update popup, shown at most once per process.
                if (!await EasyOnlineComponent.IsInternetAvailable())
                {
                    if (save.SaveData.IsOptionalUpdate && playerSave.IsVersionMatch)
                    {
                        if (!optionalUpdateShown)
                        {
                            optionalUpdateShown = true;
                            PopupBuilder.ShowUpdatePopup("UI.OptionalUpdate");
                        }
                    }
                }


            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Removes every handler this screen may have added. Removing a delegate that was never
        /// added does nothing, so the call order does not matter. The token is cancelled before the
        /// sources, so any await that resumes sees the token already cancelled.
        /// </summary>
        public async Task Cancel()
        {
            //Removing tooltips listeners
            btnStart.TouchTap -= BtnStart_TouchTap;
            btnConnect.TouchTap -= BtnConnect_TouchTap;
            btnConnectRed.TouchTap -= BtnConnectRed_TouchTap;
            btnConnectApple.TouchTap -= BtnConnectRed_TouchTap;
            EventManager eventManager = GetGlobalComponent<EventManager>();
            eventManager.OnAccountLinkerFinished -= SnsLoginHandler;
            GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>().OnOfflineStoreLoaded -= OnOfflineStoreLoaded;
            GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged -= OnConnectionStatusChanged;
            GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged -= ShowStartButtonCallback;
            GetGlobalComponent<AccountLinker>().OnNewAccountLinked -= OnNewAccountLinked;
            eventManager.OnReshowStartButton -= ReShowStartButtonCallBack;
            eventManager.OnCaptainPlanetStatusArrived -= HandleInitMessage;
            eventManager.OnHideStartButton -= HideStartButton;
            GetGlobalComponent<EventManager>().MainMenuMapCreated -= OnMapLoaded;
            playerSaveStorage.OnSaveLoaded -= OnSaveLoaded;

            cancellationTokenSource.Cancel();
            connectedSource.TrySetCanceled();
            offlineStoreLoadedSource.TrySetCanceled();
            mapLoadedSource.TrySetCanceled();
            dlcDownloadedSource.TrySetCanceled();
            saveLoadedSource.TrySetCanceled();

            // While the intro screen is on the stack, the intro source is not cancelled. Instead
            // Cancel waits for the intro's Pop to complete it, so the intro's own removal is not
            // cut short. A source already cancelled (the splash removed from the stage) ends the
            // wait.
            if (introPlaying)
            {
                try
                {
                    await introPlayedSource.Task;
                }
                catch (OperationCanceledException) { }
            }
            else
            {
                introPlayedSource.TrySetCanceled();
            }
        }

        /// <summary>
        /// true hides the start area and shows the spinner. false re-arms ShowStartButtonCallback,
        /// so the buttons come back on the next suitable connection status.
        /// </summary>
        public void HideStartButton(bool hide)
        {
            if (hide)
            {
                ShowLoadingActivity();
                btnStart.Visible = false;
                textSaveProgress.Visible = false;
                btnConnect.Visible = false;
                btnConnectRed.Visible = false;
                btnConnectApple.Visible = false;
                connectedLine.Visible = false;
            }
            else
            {
                didWeWentOffline = false;
                GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged += ShowStartButtonCallback;
            }
        }


        /// <summary>
        /// ONLINE restores all buttons and unsubscribes. The first OFFLINE only sets
        /// didWeWentOffline and stays subscribed. A second OFFLINE runs CheckIfForcedOnline and
        /// then unsubscribes. Any other status unsubscribes without showing anything. So the
        /// sequence OFFLINE, OFFLINE triggers the forced-online check once.
        /// </summary>
        private void ShowStartButtonCallback(EasyOnlineComponent.EConnectionStatus state)
        {
            if (state == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                ShowStartButton();
                ShowConnectButton();
                ShowConnectRedButton();
            }
            else if (state == EasyOnlineComponent.EConnectionStatus.OFFLINE)
            {
                if (didWeWentOffline)
                {
                    CheckIfForcedOnline();
                }
                else
                {
                    didWeWentOffline = true;
                    return;
                }
            }

            GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged -= ShowStartButtonCallback;
        }

        /// <summary>
        /// A one-shot handler, subscribed by OnLoginSuccess, that restores the buttons and removes
        /// itself.
        /// </summary>
        private void ReShowStartButtonCallBack()
        {
            ShowStartButton();
            ShowConnectButton();
            ShowConnectRedButton();
            EventManager eventManager = GetGlobalComponent<EventManager>();
            eventManager.OnReshowStartButton -= ReShowStartButtonCallBack;
        }

        /// <summary>
        /// Fits the logo clip to the width and, if it then falls short vertically, to the height,
        /// so it covers the screen. A 1000x1000 clip on 1920x1080 becomes 1920x1920 and stays at
        /// that size. The delay is cancellable, so removal ends the display early.
        /// </summary>
        async Task ShowLogo()
        {
            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            float screenWidth = Instance.LocalViewport.Width;
            float screenHeight = Instance.LocalViewport.Height;
            cyteraSplash.Width = screenWidth;
            cyteraSplash.ScaleY = cyteraSplash.ScaleX;

            if (cyteraSplash.Height < screenHeight)
            {
                cyteraSplash.Height = screenHeight;
                cyteraSplash.ScaleX = cyteraSplash.ScaleY;
            }

            cyteraSplash.X = screenWidth / 2;
            cyteraSplash.Y = screenHeight / 2;
            cyteraSplash.Visible = true;
            await Cancellable(Task.Delay(kCyteraSplashShowTime));
            cyteraSplash.Visible = false;
        }

        /// <summary>
        /// Pushes the Intro and waits for its Pop, which marks the intro as shown and completes
        /// introPlayedSource. introPlaying stays true during the wait so Cancel lets the intro's
        /// own removal finish. The finally block clears the flag on every exit.
        /// </summary>
        async Task ShowIntro()
        {
            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            try
            {
                introPlaying = true;

                Intro introScreen = new Intro();
                Instance.MenuStack.Push(introScreen);
                introScreen.Pop += (sender,e) =>
                {
                    WasIntroShown = true;
                    introPlayedSource.TrySetResult(true);
                };

                await introPlayedSource.Task;
            }
            finally
            {
                introPlaying = false;
            }
        }

        /// <summary>
        /// Does nothing while internet is available. Offline with a mandatory update, it shows that
        /// popup and returns. Otherwise it shows a retry popup and returns when the popup
        /// completes. It does not loop itself; DownloadDLCs and PreloadIrisAsset retry around it.
        /// </summary>
        async Task HandleInternetRequired()
        {
            if (!await EasyOnlineComponent.IsInternetAvailable())
            {
                if (playerSave.SaveData.IsMandatoryUpdate)
                {
                    await PopupBuilder.ShowMandatoryUpdatePopup(localization.FormatString("UI.MandatoryUpdate"));
                    return;
                }

                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                PopupBuilder.ShowNoInternetRetryPopup(completion, localization.FormatString("UI.NoInternetPlayerSaveError"));

                await completion.Task;
            }
        }

        /// <summary>
        /// Pushes the language selector and resumes only once that screen has left the stage.
        /// </summary>
        async Task ShowLanguageSelector()
        {
            LanguageSelector languageSelector = new LanguageSelector();

            Instance.MenuStack.Push(languageSelector);

            await languageSelector.WhenRemovedFromStage();
        }

        /// <summary>
        /// Loops until compliancy succeeds. InitCompliancy reports whether the gate is needed, and
        /// the user's choice is then registered, tracked and saved. A
        /// CompliancyRegistrationException shows a popup and repeats the whole attempt, while other
        /// exceptions end the sequence. The age gate is left on the stack for HandleCMP to reuse or
        /// remove.
        /// </summary>
        async Task HandleAgeGate()
        {
            CaptainPlanet.CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>();
            EncryptableLocalStorageComponent lst = GetGlobalComponent<EncryptableLocalStorageComponent>();
            OnlineOnlySaveData save = GetGlobalComponent<OnlineOnlyComponent>().SaveData;

            int age = save.Age;
            CaptainPlanet.CaptainPlanet.Gender gender = default;
            // TryParse sets gender to its default when the stored string does not parse.
            Enum.TryParse(save.Gender, out gender);
            bool isCompliancyOk = false;

            while (!isCompliancyOk)
            {
                try
                {
                    bool isAgeGateNeeded = await captainPlanet.InitCompliancy(cancellationTokenSource.Token);

                    if (isAgeGateNeeded || lst.ForceResetAgeGate || IsAgeGateForced)
                    {
                        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                        ageGate = new AgeGate(false);

                        ageGate.OnAccepted += (int selectedAge, CaptainPlanet.CaptainPlanet.Gender selectedGender) =>
                        {
                            age = selectedAge;
                            gender = selectedGender;

                            // The loading overlay shown on acceptance stays up through
                            // registration until HandleCMP hides it.
                            IngameLoading.ShowLoading();
                            tcs.TrySetResult(true);
                        };

                        Instance.MenuStack.Push(ageGate);

                        await Cancellable(tcs.Task);

                        await captainPlanet.RegisterCompliancy(age, gender, cancellationTokenSource.Token);

                        GetGlobalComponent<GameTrackingComponent>().UserDemographicsInfo(captainPlanet.GetCompliancyAge(), gender);

                        lst.Set("age_processed", false);

                        // save age & gender
                        save.Age = captainPlanet.GetCompliancyAge();
                        save.Gender = gender.ToString();
                        wasCookiePolicyButtonShown = true;
                    }

                    isCompliancyOk = true;
                }
                catch (CaptainPlanet.CaptainPlanet.CompliancyRegistrationException ex)
                {
                    string message = Root.Instance.Localization.FormatString("UI.NoInternetError");

                    // Shows the age-gate error with its code when internet is available, and the
                    // no-internet text otherwise.
                    if (await EasyOnlineComponent.IsInternetAvailable())
                    {
                        message = Root.Instance.Localization.FormatString("UI.AgeGateError", $"{ex.errorCode}");
                    }

                    var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(tcs, message, true, null);
                    await tcs.Task;
                }
            }

            // Runs only after compliancy succeeds, so a forced reset survives failed attempts.
            lst.Remove("ForceResetAgeGate");
        }

        /// <summary>
        /// Each attempt races InitCMP against 5 seconds. On timeout, a retry popup is shown and the
        /// loop starts a fresh InitCMP. Once it completes, consent is collected if required:
        /// underage users are set to disagree with everything without any UI, and others see the
        /// consent panel on the reused or a new age gate.
        /// </summary>
        async Task HandleCMP()
        {
            CaptainPlanet.CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>();

            bool isDidomiOK = false;
            while (!isDidomiOK)
            {
                var task = captainPlanet.InitCMP(cancellationTokenSource.Token);
                var timeOut = Task.Delay(TimeSpan.FromSeconds(5));
                await Task.WhenAny(task, timeOut);
                if (timeOut.IsCompleted)
                {
                    var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(tcs, Root.Instance.Localization.FormatString("UI.CantInitializeDidomi"), false, "UI.Retry");
                    await tcs.Task;
                }
                else if (task.IsCompleted)
                {
                    isDidomiOK = true;
                }
            }

            IngameLoading.HideLoading();

            if (captainPlanet.CMP_ShouldConsentBeCollected())
            {
                if (Features.IsUserUnderageForDidomi())
                {
                    captainPlanet.CMP_SetUserDisagreeToAll();
                }
                else
                {
                    if (ageGate == null)
                    {
                        ageGate = new AgeGate(true);
                        Instance.MenuStack.Push(ageGate);
                    }
                    else
                        ageGate.ShowPanel(AgeGate.AgeGatePanels.consent, false);
                    var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                    // The accept handler removes the gate itself, so the cleanup check below finds
                    // nothing left to remove.
                    ageGate.OnCMPAccepted += () =>
                    {
                        Instance.MenuStack.Remove(ageGate);

                        tcs.TrySetResult(true);
                    };

                    await Cancellable(tcs.Task);
                }
            }

            // Also removes an age gate left by HandleAgeGate when no consent panel was needed.
            if (ageGate != null && Instance.MenuStack.GetMenuByType<AgeGate>() != null)
            {
                Instance.MenuStack.Remove(ageGate);
            }
        }

        /// <summary>
        /// Skipped when the feature is off or the save already records acceptance. Otherwise it
        /// reuses an age gate still on the stack, or pushes a new one, and waits for acceptance,
        /// which persists the flag. New users get the panel without a close button.
        /// </summary>
        async Task HandleGoogleDisclaimer()
        {
            if (!Features.IsGoogleDisclaimerEnabled())
            {
                return;
            }

            if (playerSave.SaveData.GoogleDisclaimerAccepted)
            {
                return;
            }

            if (ageGate == null || Instance.MenuStack.GetMenuByType<AgeGate>() == null)
            {
                ageGate = new AgeGate(false);
                Instance.MenuStack.Push(ageGate);
            }

            bool isNewUser = wasCookiePolicyButtonShown || Root.GetGlobalComponent<PlayerSave>().SaveData.IsFirstLaunch;

            ageGate.ShowPanel(isNewUser ? AgeGate.AgeGatePanels.googleWithoutClose : AgeGate.AgeGatePanels.googleWithClose, false);

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            ageGate.OnCMPAccepted += () =>
            {
                Instance.MenuStack.Remove(ageGate);

                Root.GetGlobalComponent<PlayerSave>().GoogleDisclaimerAccepted = true;

                tcs.TrySetResult(true);
            };

            await Cancellable(tcs.Task);
        }

        /// <summary>
        /// Requests tracking authorization only when it is both needed and enabled. The handler
        /// ignores NotDetermined, then unsubscribes itself and completes the wait on the first
        /// definite status.
        /// </summary>
        async Task HandleTrackingAuthorization()
        {
            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>();
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            if (captainPlanet.TrackingAuthorizationNeeded() && Features.IsTrackingAuthorizationEnabled())
            {
                void handler(CaptainPlanet.CaptainPlanet.InformationTrackingStatus status)
                {
                    if (status != CaptainPlanet.CaptainPlanet.InformationTrackingStatus.NotDetermined)
                    {
                        captainPlanet.OnATTrackingStatusChanged -= handler;
                        tcs.SetResult(true);
                    }
                }

                captainPlanet.OnATTrackingStatusChanged += handler;
                captainPlanet.RequestTrackingAuthorization();
            }
            else
            {
                return;
            }

            await Cancellable(tcs.Task);
        }

        /// <summary>
        /// Shows the parental-info popup once, recorded in encrypted local storage, when the
        /// parental-info restriction is present. The text depends on the platform, and every
        /// platform other than Android and Win32 uses the iOS text. The IAP limitation sentence is
        /// passed as the format argument, or an empty string when no limits are active.
        /// </summary>
        async Task HandleParentInfoOnStart()
        {
            EncryptableLocalStorageComponent lst = GetGlobalComponent<EncryptableLocalStorageComponent>();
            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet.CaptainPlanet>();
            // Compliance restriction 44 - Parenetal settings activated through OFT
            if (!lst.IsParentalInfoShown && captainPlanet.IsRestrictionPresent(CaptainPlanet.CaptainPlanet.CompliancyRestriction.SPECIFIC_PARENTAL_INFO))
            {
                string IAPLimitationText = GameApplication.Instance.GetSystem<CaptainPlanet.IAPManager>().CheckIfLimitationsActive()
                    ? Root.Instance.Localization.FormatString("ParentInfo.IAPLimitation")
                    : string.Empty;

                LocId parentInfoLocId;

                if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
                {
                    parentInfoLocId = "ParentInfo.OFT_Android_Launch";
                }
                else if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32)
                {
                    parentInfoLocId = "ParentInfo.OFT_Windows_Launch";
                }
                else
                {
                    parentInfoLocId = "ParentInfo.OFT_iOS_Launch";
                }

                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(tcs, Root.Instance.Localization.FormatString(parentInfoLocId, IAPLimitationText), true, null);
                await tcs.Task;

                lst.IsParentalInfoShown = true;
            }
        }

        public void ShowLoadingText()
        {
            textLoading.Visible = true;
            textLoading.LabelID = "UI.Loading";
        }

        public void ShowLoadingActivity()
        {
            iconLoading.Visible = true;
        }

        /// <summary>
        /// Clears both the loading text and the spinner. ShowLoadingText and ShowLoadingActivity
        /// turn them back on separately.
        /// </summary>
        public void HideLoadingActivity()
        {
            textLoading.Visible = iconLoading.Visible = false;
        }

        /// <summary>
        /// Loops while any required DLC is unmounted. Each pass ensures internet, waits for the
        /// table of contents and downloads the mandatory DLC, and pushes a DownloadContent screen
        /// if anything is still missing. An empty required list skips the loop. Afterwards it
        /// releases dlcDownloadedSource and turns on automatic download retries.
        /// </summary>
        async Task DownloadDLCs()
        {
            var requiredDlcs = DLCEnumerator.EnumerateRequiredDlcs().ToList();

            while (requiredDlcs.Any(dlcName => !DlcManager.Instance.IsDlcMounted(dlcName)))
            {
                try
                {
                    await HandleInternetRequired();
                    await DlcManager.Instance.TocAvailable;
                    await DlcManager.Instance.DownloadMandatoryDlc(true);

                    if (requiredDlcs.Any(dlcName => !DlcManager.Instance.IsDlcMounted(dlcName)))
                    {
                        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                        // Select is lazy, so installations are created when DownloadContent
                        // enumerates them, including installations for DLC that is already
                        // mounted.
                        var installations = requiredDlcs.Select(assetName => DlcManager.Instance.GetOrAddInstallation(assetName));

                        Instance.MenuStack.Push(new DownloadContent(installations, completion, true, "UI.DLCAskTitle"));

                        await completion.Task;
                    }
                }
                catch (DlcManager.DlcException)
                {
                    // The loading overlay is hidden so the error popup stays visible, and restored
                    // afterwards. RetryToc then refreshes the table of contents before the next
                    // pass.
                    bool wasLoading = IngameLoading.IsLoading;

                    if (wasLoading)
                        IngameLoading.HideLoading();

                    var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(completion, Root.Instance.Localization.FormatString("UI.DLCError"), true, "UI.Retry");
                    await completion.Task;

                    if (wasLoading)
                        IngameLoading.ShowLoading();

                    DlcManager.Instance.RetryToc();
                }

                // re-evaluate
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
            }

            dlcDownloadedSource.TrySetResult(true);

            // activate auto retries
            DlcManager.Instance.IsAutomaticDownloadEnabled = true;
        }

        /// <summary>
        /// Each pass starts a new download for every event missing content and waits up to 3
        /// seconds. If the downloads are unfinished, it runs HandleInternetRequired and starts them
        /// again. An empty MissingContentEvents list completes on the first pass.
        /// </summary>
        async Task PreloadIrisAsset()
        {
            var SEM = GetGlobalComponent<SEMComponent>();

            Task downloadIrisAssetTask;

            do
            {
                downloadIrisAssetTask = Task.WhenAll(SEM.MissingContentEvents.Select(se => se.DownloadIrisAssets()));

                await Task.WhenAny(Task.Delay(3000), downloadIrisAssetTask);
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (!downloadIrisAssetTask.IsCompleted)
                {
                    await HandleInternetRequired();
                }
            }
            while (!downloadIrisAssetTask.IsCompleted);
        }

        #region Connection

        /// <summary>
        /// Handles one account-link result, subscribed by OnLoginSuccess. Success optionally
        /// reports the inventory event and starts the game. Failure shows an SNS-specific message
        /// and restores the buttons. Either way it restores audio, hides the loading overlay and
        /// unsubscribes itself and OnNewAccountLinked.
        /// </summary>
        void SnsLoginHandler(CaptainPlanet.SocialManager.SNSType type)
        {
            (bool success, string cred) = socialManager.GetFederationCredential(type);

            if (success)
            {
                if (IsNewAccountLinked)
                {
                    GetGlobalComponent<GameTrackingComponent>().OnInventoryStatusChanged(GameTrackingComponent.InventoryTrigger.CONNECT_TO_SNS);
                }

                StartGame();
            }
            else
            {
                string errorMessage;

                switch (type)
                {
                    case CaptainPlanet.SocialManager.SNSType.MicrosoftGraph:
                        errorMessage = Root.Instance.Localization.FormatString("UI.SNSConnectionFailedWindows");
                        break;
                    case CaptainPlanet.SocialManager.SNSType.Google:
                        errorMessage = Root.Instance.Localization.FormatString("UI.SNSConnectionFailedGoogle");
                        break;
                    case CaptainPlanet.SocialManager.SNSType.AppleSignIn:
                        errorMessage = Root.Instance.Localization.FormatString("UI.SNSConnectionFailedApple");
                        break;
                    default:
                        errorMessage = Root.Instance.Localization.FormatString("UI.SNSConnectionFailed");
                        break;
                }

                GetGlobalComponent<EventManager>().UI_ShowGenericError?.Invoke(null, errorMessage);
                ShowConnectRedButton();
                ShowConnectButton();
                ShowStartButton();
            }

            InfoAudio audio = new InfoAudio(false);
            audio.TurnOn();
            IngameLoading.HideLoading();

            GetGlobalComponent<AccountLinker>().OnNewAccountLinked -= OnNewAccountLinked;
            EventManager eventManager = GetGlobalComponent<EventManager>();
            eventManager.OnAccountLinkerFinished -= SnsLoginHandler;
        }

        void OnMapLoaded(Map map)
        {
            mapLoadedSource.TrySetResult(true);

            // The sequence reruns on every map creation while the editor world is running, not
            // just the first.
            if (MainLoop.IsEditor && Stage.World.IsRunning) // only after first loop
            {
                StartSequence();
            }
        }

        void OnSaveLoaded()
        {
            saveLoadedSource.TrySetResult(true);
        }

        void OnOfflineStoreLoaded(OfflineStoreData storeData)
        {
            offlineStoreLoadedSource.TrySetResult(true);
        }

        /// <summary>
        /// On every status change it runs a fresh data-conflict check and stops if a restart is
        /// required. ONLINE unsubscribes this handler, checks forced-online for banned saves or
        /// mandatory updates, and completes connectedSource. OFFLINE keeps it subscribed, and for
        /// players who must not play it also runs the forced-online check and the internet-required
        /// popup.
        /// </summary>
        async void OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus state)
        {
            var dataConflictParameters = new HandleDataConflictCommand.DataConflictParameters();

            CommandExtension.TryExecute(new HandleDataConflictCommand(), dataConflictParameters);

            if (dataConflictParameters.RequiresRestart == true)
            {
                return;
            }

            if (state == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged -= OnConnectionStatusChanged;

                if (playerSave.SaveData.IsBanned || playerSave.SaveData.IsMandatoryUpdate)
                {
                    CheckIfForcedOnline();
                }

                connectedSource.TrySetResult(true);
            }
            else if (state == EasyOnlineComponent.EConnectionStatus.OFFLINE)
            {
                if (playerSave.ShouldStopUserFromPlaying())
                {
                    CheckIfForcedOnline();
                    await HandleInternetRequired();
                }
            }
        }

        /// <summary>
        /// Always hides the spinner and re-runs the layout. Only the first reveal while staged
        /// animates the button and sends the tracking event. The tween is posted to the world's
        /// context and grows the button from 0.6 scale and zero alpha over 250 ms.
        /// </summary>
        void ShowStartButton()
        {
            HideLoadingActivity();

            if (!btnStart.Visible)
            {
                if (Stage != null)
                {
                    btnStart.Visible = true;

                    TweenProperties tp = new TweenProperties(new { scaleX = 0.6f, scaleY = 0.6f, alpha = 0 }, 0f, Easing.Bounce.EaseOut);
                    Stage.World.Context.Post(_ => Tween.From(btnStart, 250, tp), this);

                    GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.START_BUTTON_DISPLAYED);
                }
            }

            UpdateButtonPosition();
        }

        /// <summary>
        /// Shows btnConnect only when SNS is allowed and no SNSType.Facebook federation credential
        /// exists. With a credential, it shows the connected line and fetches the avatar instead.
        /// textSaveProgress follows whether any connect button is visible.
        /// </summary>
        void ShowConnectButton()
        {
            if (!btnConnect.Visible)
            {
                if (Stage != null)
                {
                    (bool success, string cred) = socialManager.GetFederationCredential(CaptainPlanet.SocialManager.SNSType.Facebook);

                    var vis = Features.IsSNSAllowed() && (!success);
                    btnConnect.Visible = vis;

                    textSaveProgress.Visible = btnConnect.Visible || btnConnectApple.Visible || btnConnectRed.Visible;

                    if (success && !vis)
                    {
                        connectedLine.Visible = true;
                        DownloadAndApplyFacebookAvatar();
                    }

                    TweenProperties tp = new TweenProperties(new { scaleX = 0.6f, scaleY = 0.6f, alpha = 0 }, 150f, Easing.Bounce.EaseOut);
                    Tween.From(btnConnect, 250, tp);
                }
            }

            UpdateButtonPosition();
        }

        /// <summary>
        /// A one-shot handler that unsubscribes first. If the screen has already left the stage it
        /// does nothing. Otherwise it loads the cached avatar into the connected line's icon.
        /// </summary>
        async void OnAvatarDownloaded(CaptainPlanet.SocialManager.SNSType obj)
        {
            socialManager.OnFacebookAvatarDownloaded -= OnAvatarDownloaded;

            if (Stage == null) return;

            connectedLine.Visible = true;
            await FlashTools.LoadPhotoAsync(socialManager.FacebookAvatarCachePath, connectedLine.icon.render);
        }

        void ShowConnectRedButton()
        {
            if (!Features.IsSNSAllowed() || Stage == null)
                return;

            // iOS with AppleSignIn support uses btnConnectApple. Android and Win32 use
            // btnConnectRed. Every other platform gets no button, and the method returns.
            UIButton btn = PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS && GameApplication.Instance.GetSystem<CaptainPlanet.SocialManager>().IsSNSSupported(CaptainPlanet.SocialManager.SNSType.AppleSignIn) ? btnConnectApple : (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android || PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32 ? (UIButton)btnConnectRed : null);

            if (btn == null)
                return;

            if (!btn.Visible)
            {
                CaptainPlanet.SocialManager.SNSType type = EasyOnlineComponent.GetSNSType();

                var exists = GameApplication.Instance.GetSystem<CaptainPlanet.SocialManager>().IsLoginSNS(type);

                // Hidden when the user is already logged in with the SNS type from GetSNSType.
                btn.Visible = !exists;
                textSaveProgress.Visible = btnConnect.Visible || btn.Visible;

                TweenProperties tp = new TweenProperties(new { scaleX = 0.6f, scaleY = 0.6f, alpha = 0 }, 150f, Easing.Bounce.EaseOut);
                Tween.From(btn, 250, tp);
            }

            UpdateButtonPosition();
        }

        /// <summary>
        /// Hides the whole start area, records the press, registers notifications, then starts the
        /// game.
        /// </summary>
        void BtnStart_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            btnStart.Visible = textSaveProgress.Visible = btnConnect.Visible = btnConnectApple.Visible = btnConnectRed.Visible = connectedLine.Visible = false;
            GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.START_BUTTON_PRESSED);
            GetGlobalComponent<NotificationController>().RegisterNotificationAtStart();
            StartGame();
        }

        /// <summary>
        /// When MainMenuLogic refuses to start, its reason is appended to the debug error text and
        /// nothing else happens. Otherwise it refreshes levels, tutorials and quests. A tutorial
        /// that starts with a level loads the next main level, and the main menu follows on that
        /// scene's load. Otherwise the main menu shows at once. OnGameStarted fires after the level
        /// load has been awaited.
        /// </summary>
        async void StartGame()
        {
            var mmLogic = Root.GetGlobalComponent<MainMenuLogic>();
            if (!mmLogic.CanStartGame())
            {
                this.textErrorMessage.HtmlText += mmLogic.FailureReason;
                return;
            }
            Root.GetGlobalComponent<LevelDataTable>().RefreshLevelData();
            UserInterface.Utils.UITutorialUtils.InitAndTryStartTutorials();
            Root.GetGlobalComponent<QuestManager>().TryToStartQuests();
            NoInternetHandler.IsExitAvailable = true;

            LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();

            if (Root.Instance.TutorialManager.CurrentTutorial?.StartWithLevel ?? false)
            {
                levelManager.SceneLoaded += onSceneLoaded;
                await levelManager.LoadNextLevel(LevelType.Main);
            }
            else
            {
                ShowMainMenu();
            }

            GetGlobalComponent<EventManager>().OnGameStarted?.Invoke();
        }

        void OverrideLocalizations()
        {
            GetGlobalComponent<LocalizationOverrideDataTable>().Reload();
        }

        /// <summary>
        /// A one-shot handler that removes itself so later scene loads don't switch menus again.
        /// </summary>
        void onSceneLoaded(object sender, SceneLoadEventArgs args)
        {
            LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
            levelManager.SceneLoaded -= onSceneLoaded;
            var currentMenu = Root.Instance.MenuStack.Top;
            ShowMainMenu();
        }

        /// <summary>
        /// The main menu is switched in with Visible set to false.
        /// </summary>
        static void ShowMainMenu()
        {
            var main = new MainMenu()
            {
                Visible = false
            };
            Root.Instance.MenuStack.Switch(main);
        }

        /// <summary>
        /// Both login buttons only start a SplashLogin. The early-started callback arms
        /// SnsLoginHandler, which does the rest when account linking finishes.
        /// </summary>
        void BtnConnect_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            SplashLogin login = new SplashLogin();
            login.SnsType = CaptainPlanet.SocialManager.SNSType.Facebook;
            login.OnLoginEarlyStarted = OnLoginSuccess;
            login.OnLoginEarlyFailed = OnLoginEarlyFailed;
            login.StartLogin();
        }

        void DownloadAndApplyFacebookAvatar()
        {
            // Subscribes before requesting the download so the completion event cannot be missed.
            socialManager.OnFacebookAvatarDownloaded += OnAvatarDownloaded;
            socialManager.DownloadFacebookAvatar();
        }

        void BtnConnectRed_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            SplashLogin login = new SplashLogin();
            login.SnsType = EasyOnlineComponent.GetSNSType();
            login.OnLoginEarlyStarted = OnLoginSuccess;
            login.OnLoginEarlyFailed = OnLoginEarlyFailed;
            login.StartLogin();
        }

        /// <summary>
        /// Hides the start area while linking runs and arms three one-shot handlers: the link
        /// result, the re-show request and the new-account flag.
        /// </summary>
        void OnLoginSuccess()
        {
            btnStart.Visible = textSaveProgress.Visible = btnConnect.Visible = btnConnectApple.Visible = btnConnectRed.Visible = connectedLine.Visible = false;
            /*For now there is no reason to keep listening this connection after is was successful
             * We Remove it after first usage
             */
            GetGlobalComponent<EventManager>().OnAccountLinkerFinished += SnsLoginHandler;

            GetGlobalComponent<EventManager>().OnReshowStartButton += ReShowStartButtonCallBack;

            GetGlobalComponent<AccountLinker>().OnNewAccountLinked += OnNewAccountLinked;
        }

        void OnLoginEarlyFailed()
        {
            string errorMsg = Root.Instance.Localization.FormatString("UI.NoInternetError");

            Root.Instance.PushPopup(new PostProgressNoInternet(errorMsg, "UI.PostProgressNoInternetTitle", true, true));
        }

        /// <summary>
        /// Waits for the intro, swallowing any exception so cancellation does not stop it. It shows
        /// the reconnect popup only when the save storage is empty or the version does not match,
        /// and internet is available. Empty storage with internet shows the popup; empty storage
        /// without internet shows nothing.
        /// </summary>
        async void CheckIfForcedOnline()
        {
            // Don't continue, otherwise popup will opaque popups of mandatory udpate or ban, when not needed
            try
            {
                await introPlayedSource.Task;
            }
            catch (Exception) { }

            bool forcedOnline = playerSaveStorage.Empty || !playerSave.IsVersionMatch;

            if (forcedOnline)
                forcedOnline = await EasyOnlineComponent.IsInternetAvailable();

            if (forcedOnline)
            {
                PopupBuilder.ShowReconnectPopup(localization.FormatString("UI.NoServerPlayerSaveError"));
            }
        }

        /// <summary>
        /// Delays status popups until the intro and DLC are done. A cancellation from Cancel drops
        /// the popup.
        /// </summary>
        async void HandleInitMessage(CaptainPlanet.CaptainPlanet.ConnectionStatus connectionStatus, string banMessage)
        {
            try
            {
                await introPlayedSource.Task;
                await dlcDownloadedSource.Task;
                await HandleConnectionStatus(connectionStatus, banMessage);
            }
            catch (OperationCanceledException)
            {
            }
        }

        async Task HandleConnectionStatus(CaptainPlanet.CaptainPlanet.ConnectionStatus connectionStatus, string banMessage)
        {
            if (UseCheatConnectionStatus)
            {
                connectionStatus = CheatConnectionStatus;
            }

            // Every status other than Success and Optional, when internet is available, pops back
            // to the splash and sets blockPlaying. For example, Maintenance while online blocks
            // play and shows its popup, while Maintenance offline only shows the popup.
            bool isPlayable = connectionStatus != CaptainPlanet.CaptainPlanet.ConnectionStatus.Success && connectionStatus != CaptainPlanet.CaptainPlanet.ConnectionStatus.Optional;

            if (isPlayable) isPlayable = await EasyOnlineComponent.IsInternetAvailable();

            if (isPlayable)
            {
                Instance.PopToSplash(true);
                blockPlaying = true;
            }

            switch (connectionStatus)
            {
                case CaptainPlanet.CaptainPlanet.ConnectionStatus.IpBlocked:
                    PopupBuilder.ShowPriorityPopup(localization.FormatString("UI.IpBlocked"), (int)PopupBuilder.EPopupPriority.Blocked, false);
                    break;

                case CaptainPlanet.CaptainPlanet.ConnectionStatus.Maintenance:
                    PopupBuilder.ShowPriorityPopup(localization.FormatString("UI.Maintenance"), (int)PopupBuilder.EPopupPriority.Maintenace, false);
                    break;

                case CaptainPlanet.CaptainPlanet.ConnectionStatus.Ban:
                    PopupBuilder.ShowBanPopup(banMessage);
                    break;

                case CaptainPlanet.CaptainPlanet.ConnectionStatus.MandatoryUpdate:
                    PopupBuilder.ShowMandatoryUpdatePopup(localization.FormatString("UI.MandatoryUpdate")).FireAndForgetTask();
                    break;

                case CaptainPlanet.CaptainPlanet.ConnectionStatus.Optional:
                    if(!optionalUpdateShown)
                    {
                        optionalUpdateShown = true;
                        PopupBuilder.ShowUpdatePopup("UI.OptionalUpdate");
                    }
                    InitAccountConflict();
                    break;

                case CaptainPlanet.CaptainPlanet.ConnectionStatus.Success:
                    InitAccountConflict();
                    break;
                // Any status not listed above falls through to the forced-online check.
                default:
                    CheckIfForcedOnline();
                    break;
            }
        }

        /// <summary>
        /// Replaces any earlier account-conflict command with a new one, tries it now and again on
        /// every CanExecuteChanged. OnRemovedFromStage disposes only the latest one.
        /// </summary>
        private void InitAccountConflict()
        {
            handleAccountConflictCommand = new HandleAccountConflictCommand();
            CommandExtension.TryExecute(handleAccountConflictCommand);
            handleAccountConflictCommand.CanExecuteChanged += (s, a) => CommandExtension.TryExecute(handleAccountConflictCommand);
        }

        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            Topbar.Instance.Hide(false);
        }

        public void UpdateButtonPosition()
        {
            var btnConnectAppleScaleY = btnConnectApple.ScaleY;
            var btnConnectRedScaleY = btnConnectRed.ScaleY;
            var btnConnectScaleY = btnConnect.ScaleY;
            var btnStartScaleY = btnStart.ScaleY;

            btnConnectApple.ScaleY = 1f;
            btnConnectRed.ScaleY = 1f;
            btnConnect.ScaleY = 1f;
            btnStart.ScaleY = 1f;

            if (textSaveProgress.Visible)
            {
                btnStart.PositionRelativeTo(textCopyright, VerticalAnchor.Bottom, 16);
                btnConnect.PositionRelativeTo(textCopyright, VerticalAnchor.Bottom, 16);
                btnConnectApple.PositionRelativeTo(textCopyright, VerticalAnchor.Bottom, 16);
                btnConnectRed.PositionRelativeTo(textCopyright, VerticalAnchor.Bottom, 16);
                connectedLine.Y = btnConnect.Y;
                textSaveProgress.PositionRelativeTo(btnConnect, VerticalAnchor.Bottom, 16);
                btnStart.PositionRelativeTo(textSaveProgress, VerticalAnchor.Bottom, 16);

                if (btnConnect.Visible || connectedLine.Visible)
                {
                    if (btnConnectApple.Visible || btnConnectRed.Visible)
                    {
                        float offset = 268;
                        btnConnect.Anchor(HorizontalAnchor.Center, -offset);
                        connectedLine.Anchor(HorizontalAnchor.Center, -offset);
                        btnConnectApple.Anchor(HorizontalAnchor.Center, offset);
                        btnConnectRed.Anchor(HorizontalAnchor.Center, offset);
                    }
                    else
                    {
                        btnConnect.Anchor(HorizontalAnchor.Center, 0);
                        connectedLine.Anchor(HorizontalAnchor.Center, 0);
                    }
                }
                else
                {
                    btnConnectApple.Anchor(HorizontalAnchor.Center, 0);
                    btnConnectRed.Anchor(HorizontalAnchor.Center, 0);
                }
            }
            else
            {
                btnStart.PositionRelativeTo(textCopyright, VerticalAnchor.Bottom, 16);

                if (connectedLine.Visible)
                {
                    connectedLine.PositionRelativeTo(btnStart, VerticalAnchor.Bottom, 16);
                }
            }

            btnConnectApple.ScaleY = btnConnectAppleScaleY;
            btnConnectRed.ScaleY = btnConnectRedScaleY;
            btnConnect.ScaleY = btnConnectScaleY;
            btnStart.ScaleY = btnStartScaleY;
        }

        /// <summary>
        /// Raised during linking. SnsLoginHandler uses it to report the inventory event only when a
        /// new account was linked.
        /// </summary>
        private void OnNewAccountLinked(string cred)
        {
            IsNewAccountLinked = true;
        }

        #endregion Connection
    }
}
