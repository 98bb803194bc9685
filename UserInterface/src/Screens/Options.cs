/*
 * Builds and runs an options screen whose button menus are swapped in and out of one vertically
 * laid-out container, with a header showing the title, player ID and version. OnAddedToStage lays
 * out the screen and shows the main menu. Each menu change first animates out and disposes the
 * current buttons, then creates new ones from a list of label ID and tap handler pairs. Connect
 * buttons log a social account in or out through SocialManager, and one-shot event handlers later
 * refresh the button labels and clear the loading overlay. OnRemovedFromStage detaches every
 * handler the screen may have added.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using Game.Scripts.Events;
using Game.Tracking;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Buttons;
using System.Threading.Tasks;
using System.Threading;
using Ixtarex.Util;
using UserInterface.Utils;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    /// <summary>
    /// Screen pushed on Root.Instance.MenuStack; the close button steps back from a submenu to the
    /// main menu, and from the main menu plays the exit animation that removes the screen from the
    /// stack.
    /// </summary>
    public class Options : UIMenu
    {
        /// <summary>
        /// Set when a Facebook login is started and cleared by SnsLoginHandler, or by the close
        /// button on Win32; WaitDuringFacebookPopUp polls it to know when to drop the loading
        /// overlay.
        /// </summary>
        private bool isFacebookPopUpShown = false;
        /// <summary>
        /// Set by OnNewAccountLinked and read by SnsLoginHandler to decide whether a successful
        /// login also hides the loading overlay and reports the inventory tracking event.
        /// </summary>
        private bool IsNewAccountLinked = false;

        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textPlayerID;
        public Textfield textVersionNumber;
        public ButtonSound btnSound;
        public ButtonMusic btnMusic;
        public UIButton btnClose;
        ContainerControl containerControl;

        /// <summary>
        /// Created on stage entry and tried once at once, then again whenever it raises
        /// CanExecuteChanged; disposed and cleared on removal.
        /// </summary>
        private HandleAccountConflictCommand handleAccountConflictCommand;

        /// <summary>
        /// Indicates whether the main menu is being shown or a submenu.
        /// </summary>
        public bool IsMainMenuActive { get; private set; }

        /// <summary>
        /// Routes the hardware back key through the close button, so back follows the same submenu,
        /// main menu and exit logic as a tap.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;

        /// <summary>
        /// Muted before an in-game browser page or a social login opens, and turned back on by
        /// TurnAudioOn, OnFocusIn or a failed login.
        /// </summary>
        private readonly InfoAudio audio = new InfoAudio(true);

        /// <summary>
        /// Created when the screen enters the stage and cancelled when it leaves; BtnConnect passes
        /// its token to NoInternetHandler.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Duration handed to each Tween that brings a menu item in.
        /// </summary>
        private const float AnimInTime = 350;
        /// <summary>
        /// Added to the shared TweenProperties.Delay once per menu item; HideCurrentMenu passes the
        /// summed value to Task.Delay, so it is in milliseconds.
        /// </summary>
        private const float DelayInTime = 50;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Input stays blocked until the first menu's intro tweens finish and their OnComplete
            // re-enables it.
            FlashTools.DisableUiInput(true);
            textTitle.CenterPivot();
            textVersionNumber.CenterPivot();
            textPlayerID.CenterPivot();

            // Only the background template is set here; StartHideAnimation later finds this
            // background by the child name "bg" and fades it out last.
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            Anchor(HorizontalAnchor.CENTER);
            textPlayerID.Y = 16 + Root.topNotchSize;
            // Places the version line just under the player ID, overlapping it by 10 units.
            textVersionNumber.Y = textPlayerID.Y + textPlayerID.Height - 10f;
            textTitle.Y = textTitle.Height + Root.topNotchSize;

            containerControl = new ContainerControl();
            containerControl.Width = Root.Instance.LocalViewport.Width;
            // The container fills the space between the title and the close button with a 16-unit
            // margin at each end: if the title bottom is 200 and the close button top is 1000, Y
            // is 216 and Height is 1000 - 16 - 216 = 768.
            containerControl.Y = textTitle.GetBounds(this).Bottom + 16f;
            containerControl.Height = btnClose.GetBounds(this).Top - 16f - containerControl.Y;
            containerControl.Layout = new VerticalLayout 
            {
                VSpacing = 16,
                VAnchor = VerticalAnchor.CENTER,
                HAnchor = HorizontalAnchor.CENTER
            };
            AddChild(containerControl);
            // Called directly so the side alignment of the player ID and version text is applied
            // before the first frame.
            OnResize(null, null);

            Topbar.Instance.Hide(true);
            btnClose.TouchTap += BtnClose_TouchTap;

            // Audio is turned back on when the app regains focus, for example after an external
            // login or browser page; removed again in OnRemovedFromStage.
            GameApplication.Instance.World.AppFocusGained += TurnAudioOn;
            ShowMainMenu();

            FlashTools.StartShowAnimation(new DisplayObject[] { textTitle, textVersionNumber, textPlayerID }, new DisplayObject[] { btnClose });

            handleAccountConflictCommand = new HandleAccountConflictCommand();
            handleAccountConflictCommand.TryExecute();
            handleAccountConflictCommand.CanExecuteChanged += (s, a) => handleAccountConflictCommand.TryExecute();

            // Must exist before BtnConnect can run, since that handler reads its Token.
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Turns audio on only while no in-game browser page is showing; otherwise it stays muted
        /// as the browser buttons left it.
        /// </summary>
        private void TurnAudioOn()
        {
            bool isInGameBrowserDisplayed = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().InGameBrowser_IsDisplayed();
            if (!isInGameBrowserDisplayed)
            {
                audio.TurnOn();
            }
        }

        /// <summary>
        /// Assembles the main menu list in display order; the notification options button is left
        /// out when an Analytics restriction is present, and Manage My Choices is added only when
        /// IsCMPEnabled returns true.
        /// </summary>
        private async void ShowMainMenu()
        {
            var buttons = new List<Tuple<string, TouchEventHandler>>();

            buttons.Add(new Tuple<string, TouchEventHandler>("UI.CustomerCare", BtnCustomerCare_TouchTap));
            buttons.Add(new Tuple<string, TouchEventHandler>("UI.MoreGames", BtnMoreGames_TouchTap));
            buttons.Add(new Tuple<string, TouchEventHandler>("UI.LanguageSelectorButton", BtnLanguage_TouchTap));

            bool isNotifRestricted = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().IsRestrictionPresent(Ixtarex.CaptainPlanet.CaptainPlanet.CompliancyRestriction.Analytics);

            if (!isNotifRestricted)
            {
                buttons.Add(new Tuple<string, TouchEventHandler>("UI.NotificationOptions", BtnNotificationOptions_TouchTap));
            }
            buttons.Add(new Tuple<string, TouchEventHandler>("UI.Info", BtnInfo_TouchTap));

            if (GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().IsCMPEnabled())
            {
                buttons.Add(new Tuple<string, TouchEventHandler>("UI.ManageMyChoices", BtnManageMyChoices_TouchTap));
            }

            buttons.Add(new Tuple<string, TouchEventHandler>("UI.Profile", BtnProfile_TouchTap));

            // Only the main menu passes true, so the sound and music toggles appear only here.
            await ShowSubMenu(buttons, true);

            // Set after the await because HideCurrentMenu, which runs inside ShowSubMenu, clears
            // the flag; BtnClose_TouchTap reads it to choose between closing and going back.
            IsMainMenuActive = true;
        }

        /// <summary>
        /// Blocks input, shrinks and fades the current items, then removes and disposes them; an
        /// empty container skips the animation and only clears state.
        /// </summary>
        private async Task HideCurrentMenu()
        {
            FlashTools.DisableUiInput(true);

            if (containerControl.NumChildren > 0)
            {
                // One TweenProperties object is passed to every outgoing tween, and its Delay is
                // raised after each one is added.
                var tp = new TweenProperties(new { ScaleX = 0.4f,
                    ScaleY = 0.4f,
                    Alpha = 0f},
                 0,
                 Easing.Cubic.EaseOut);
                var tweens = new TweenSequence(null, null);

                for (int i = 0; i < containerControl.NumChildren; i++)
                {
                    var tween = new Tween(containerControl.GetChildAt(i), 150, tp, null);
                    tweens.Add(tween);
                    tp.Delay += DelayInTime;
                }

                tweens.Play(0);
                // Waits for the summed Delay: with three children Delay ends at 3 × 50 = 150, so
                // the method waits 150 ms before removing anything.
                await Task.Delay((int)tp.Delay);
            }

            // Children are copied into an array first so they can still be disposed after
            // RemoveAllChildren has emptied the container.
            DisplayObject[] containerChildren = containerControl.Children.ToArray();
            containerControl.RemoveAllChildren();
            containerChildren.ForEach(o => o.Dispose());

            IsMainMenuActive = false;
        }

        /// <summary>
        /// Awaits HideCurrentMenu, then builds one button per list entry, optionally adds the sound
        /// row, relayouts and starts the intro tweens; input comes back only when those tweens
        /// complete.
        /// </summary>
        private async Task ShowSubMenu(List<Tuple<string, TouchEventHandler>> buttons, bool showSoundButtons = false)
        {
            await HideCurrentMenu();

            // The parameters for the 'in' animation
            var inTp = new TweenProperties(new { ScaleX = 1f, 
                ScaleY = 1f, Alpha = 1f }, 
                0, 
                Easing.Bounce.EaseOut) 
            {
                // Each item starts at 40% scale and fully transparent and bounces up to full size
                // and opacity.
                FromValues = new { ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0f } 
            };
            var tweensIn = new TweenSequence(null, null);

            foreach (var button in buttons)
            {
                UIButton btnTry = null;
                // The label ID picks the button class: "FB" gives a ButtonFacebook, "connect" a
                // ButtonConnectRed, anything else a ButtonGreen558x152.
                if (button.Item1 == "FB")
                {
                    btnTry = new ButtonFacebook();
                }
                else if (button.Item1 == "connect")
                {
                    btnTry = new ButtonConnectRed();
                }
                else
                {
                    btnTry = new ButtonGreen558x152();
                }

                // The name is set to the label ID so that the UpdateConnectButton methods can find
                // the "FB" and "connect" buttons with GetChildByName.
                btnTry.Name = button.Item1;
                // Starts invisible so nothing shows before its tween fades it in.
                btnTry.Alpha = 0;
                btnTry.LabelID = button.Item1;
                btnTry.TouchTap += button.Item2;

                containerControl.AddChild(btnTry);

                var tween = new Tween(btnTry, AnimInTime, inTp, null);
                tweensIn.Add(tween);
                inTp.Delay += DelayInTime;
            }

            if (showSoundButtons)
            {
                var mc = new MovieClip();
                mc.Name = "soundButtonContainer";
                mc.Alpha = 0;
                // These are new instances local to this menu, separate from the btnSound and
                // btnMusic fields.
                var btnSound = new ButtonSound();
                var btnMusic = new ButtonMusic();
                // Places the two toggles symmetrically around the row's origin: with a width of
                // 100 they sit at X = -75 and X = 75.
                btnSound.X = -btnSound.Width * 0.75f;
                btnMusic.X = btnMusic.Width * 0.75f;
                btnSound.isInPauseMenu = false;

                mc.AddChild(btnSound);
                mc.AddChild(btnMusic);
                containerControl.AddChild(mc);

                var tween = new Tween(mc, AnimInTime, inTp, null);
                tweensIn.Add(tween);
                inTp.Delay += DelayInTime;
            }

            // The layout runs after every item is added, so the vertical centering sees the whole
            // stack.
            containerControl.UpdateLayout();

            tweensIn.OnComplete = _ =>
            {
                FlashTools.DisableUiInput(false);
            };
            tweensIn.Play(0);
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            Anchor(HorizontalAnchor.CENTER);
            // GlobalToLocal(Vector2.Zero) gives the screen's left edge in this menu's coordinates,
            // so both texts stay 16 units in from that edge after anchoring or a resize.
            textPlayerID.X = textVersionNumber.X = GlobalToLocal(Vector2.Zero).X + 16;
        }

        private void BtnParentInfo_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.Instance.MenuStack.Push(new ParentInfo());
        }

        private void BtnManageMyChoices_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Opens the consent preferences through the system's CMP_ShowPreferences; this button
            // is only listed when IsCMPEnabled is true.
            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().CMP_ShowPreferences();
        }

        /// <summary>
        /// Shows the profile submenu; the "FB" entry is added only when SNS is allowed, while the
        /// "connect" entry is always added.
        /// </summary>
        private async void BtnProfile_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var buttons = new List<Tuple<string, TouchEventHandler>>();

            buttons.Add(new Tuple<string, TouchEventHandler>("UI.ChangeProfile", BtnChangeProfile_TouchTap));

            if (Game.Tutorials.Features.IsSNSAllowed())
            {
                buttons.Add(new Tuple<string, TouchEventHandler>("FB", BtnConnect_TouchTap));
            }

            buttons.Add(new Tuple<string, TouchEventHandler>("connect", BtnConnectRed_TouchTap));

            await ShowSubMenu(buttons);

            // The buttons are created with their label ID as label, so state and labels are
            // refreshed once they exist in the container.
            UpdateConnectButtonState();
            UpdateConnectButtonLabel();

            UpdateConnectButtonRedState();
            UpdateConnectButtonRedLabel();
        }

        private void BtnChangeProfile_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            // The avatar setup screen is pushed with a blur once NoInternetHandler lets the action
            // continue; both tasks are fire-and-forget, so the tap returns at once.
            NoInternetHandler.HandleNoInternet(() =>
            {
                FlashTools.PushScreenWithBlurAsync(new AvatarSetup(true)).FireAndForgetTask();
            }
               , null, null, cancellationTokenSource.Token).FireAndForgetTask();            
        }

        private void BtnContacts_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The ?. means nothing happens when no handler is attached to UI_ShowOKPopup.
            Root.GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(null, Root.Instance.Localization.FormatString((LocId)"UI.ContactInfo"), true, null);
        }

        private void BtnTermsOfUse_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Audio is muted before the browser page opens; TurnAudioOn will not restore it while
            // the in-game browser reports itself displayed.
            audio.TurnOff();
            // Input is locked for 1000 ms while the page opens.
            FlashTools.DisableUiInputAndEnableAfter(1000);

            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().InGameBrowser_OpenPage(Ixtarex.CaptainPlanet.CaptainPlanet.IGB_Page.TermsOfUse);
        }

        private void BtnPrivacyPolicy_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            audio.TurnOff();
            FlashTools.DisableUiInputAndEnableAfter(1000);

            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().InGameBrowser_OpenPage(Ixtarex.CaptainPlanet.CaptainPlanet.IGB_Page.PrivacyPolicy);
        }

        private void BtnCustomerCare_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unlike the policy pages, this page opens with audio left as it is.
            FlashTools.DisableUiInputAndEnableAfter(1000);

            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().InGameBrowser_OpenPage(Ixtarex.CaptainPlanet.CaptainPlanet.IGB_Page.CustomerCare);
        }

        private void BtnMoreGames_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.DisableUiInputAndEnableAfter(1000);

            // Launches through IGPLaunch instead of the in-game browser, after the same 1000 ms
            // input lock.
            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().IGPLaunch();
        }

        private void BtnCookiesPolicy_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            audio.TurnOff();
            FlashTools.DisableUiInputAndEnableAfter(1000);

            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().InGameBrowser_OpenPage(Ixtarex.CaptainPlanet.CaptainPlanet.IGB_Page.CookiesPolicy);
        }

        private void BtnLanguage_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.Instance.MenuStack.Push(new LanguageSelector());
        }

        private void BtnDLC_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The DLC menu opening is reported to tracking before the list screen is pushed.
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.OPTIONS_DLC_MENU_OPENED);

            Root.Instance.MenuStack.Push(new DownloadContentList());
        }

        private void BtnNotificationOptions_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.Instance.MenuStack.Push(new NotificationOptions());
        }

        private async void BtnInfo_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Info submenu entries in display order; every entry uses the default green button
            // because no label is "FB" or "connect".
            var buttons = new List<Tuple<string, TouchEventHandler>>()
            {
                new Tuple<string, TouchEventHandler>("UI.PrivacyPolicy", BtnPrivacyPolicy_TouchTap), 
                new Tuple<string, TouchEventHandler>("UI.TermsOfUse", BtnTermsOfUse_TouchTap), 
                new Tuple<string, TouchEventHandler>("UI.ParentInfo", BtnParentInfo_TouchTap),
                new Tuple<string, TouchEventHandler>("UI.GoogleCookiesPolicy", BtnCookiesPolicy_TouchTap), 
                new Tuple<string, TouchEventHandler>("UI.Credits", BtnCredits_TouchTap), 
                new Tuple<string, TouchEventHandler>("UI.ContactButton", BtnContacts_TouchTap),
                new Tuple<string, TouchEventHandler>("UI.DLCList", BtnDLC_TouchTap),
            };

            await ShowSubMenu(buttons);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Tears down everything the screen may have attached; removing a handler that is not
            // attached leaves a C# event unchanged, so all of them can be removed blindly.
            base.OnRemovedFromStage(sender, e);

            handleAccountConflictCommand?.Dispose();
            handleAccountConflictCommand = null;

            GameApplication.Instance.World.AppFocusGained -= TurnAudioOn;

            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().OnSNSConnectionChecked -= SnsLoginHandler;
            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().OnSNSConnectionChecked -= SnsLogoutHandler;

            Root.GetGlobalComponent<Game.Online.AccountLinker>().OnNewAccountLinked -= OnNewAccountLinked;
            Root.GetGlobalComponent<EventManager>().OnAccountLinkerFinished -= OnAccountLinkerFinished;
            Root.GetGlobalComponent<EventManager>().OnReshowStartButton -= RefreshButtonLabel;
            // Cancels the token that BtnConnect passed to NoInternetHandler.
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Refreshes only the button matching the finished account type: Facebook updates the "FB"
        /// button, any other type updates the "connect" button.
        /// </summary>
        private void OnAccountLinkerFinished(Ixtarex.CaptainPlanet.SocialManager.SNSType obj)
        {
            if(obj == Ixtarex.CaptainPlanet.SocialManager.SNSType.Facebook)
            {
                UpdateConnectButtonState();
                UpdateConnectButtonLabel();
            }
            else
            {
                UpdateConnectButtonRedState();
                UpdateConnectButtonRedLabel();
            }
        }

        /// <summary>
        /// One-shot handler for a login check: it refreshes both labels, then reads the credential
        /// to judge success, and at the end detaches itself and OnNewAccountLinked.
        /// </summary>
        private async void SnsLoginHandler(Ixtarex.CaptainPlanet.SocialManager.SNSType type)
        {
            UpdateConnectButtonLabel();
            UpdateConnectButtonRedLabel();

            var (success, credential) = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().GetFederationCredential(type);

            if (success)
            {
                if (IsNewAccountLinked)
                {
                    // On success the overlay is hidden here only when a new account was linked.
                    IngameLoading.HideLoading();

                    Root.GetGlobalComponent<GameTrackingComponent>().OnInventoryStatusChanged(GameTrackingComponent.InventoryTrigger.CONNECT_TO_SNS);
                }
            }
            else
            {
                // RunContinuationsAsynchronously keeps code awaiting this task from running inline
                // on the thread that completes it; the source is handed to the error popup.
                var completion = new System.Threading.Tasks.TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                string errMsg;
                // Chooses a failure message per account type; Facebook and any other type fall to
                // the generic message.
                switch (type)
                {
                    case Ixtarex.CaptainPlanet.SocialManager.SNSType.MicrosoftGraph:
                        errMsg = Root.Instance.Localization.FormatString((LocId)"UI.SNSConnectionFailedWindows");
                        break;
                    case Ixtarex.CaptainPlanet.SocialManager.SNSType.Google:
                        errMsg = Root.Instance.Localization.FormatString((LocId)"UI.SNSConnectionFailedGoogle");
                        break;
                    case Ixtarex.CaptainPlanet.SocialManager.SNSType.AppleSignIn:
                        errMsg = Root.Instance.Localization.FormatString((LocId)"UI.SNSConnectionFailedApple");
                        break;
                    default:
                        errMsg = Root.Instance.Localization.FormatString((LocId)"UI.SNSConnectionFailed"); 
                        break;
                }

                // Audio is restored because the login path muted it before calling Login.
                audio.TurnOn();
                IngameLoading.HideLoading();
                Root.GetGlobalComponent<EventManager>().UI_ShowGenericError?.Invoke(completion, errMsg);

                await MoreAsync.FireAndHandleTask(completion.Task);
            }
            // Clearing the flag after the credential check and any error popup lets
            // WaitDuringFacebookPopUp end, which in turn hides the overlay in BtnConnect.
            isFacebookPopUpShown = false;

            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().OnSNSConnectionChecked -= SnsLoginHandler;
            Root.GetGlobalComponent<Game.Online.AccountLinker>().OnNewAccountLinked -= OnNewAccountLinked;
        }

        /// <summary>
        /// One-shot handler for the logout check: hides the overlay, refreshes both labels and
        /// detaches itself.
        /// </summary>
        private void SnsLogoutHandler(Ixtarex.CaptainPlanet.SocialManager.SNSType type)
        {
            IngameLoading.HideLoading();

            UpdateConnectButtonLabel();
            UpdateConnectButtonRedLabel();

            GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().OnSNSConnectionChecked -= SnsLogoutHandler;
        }

        /// <summary>
        /// Shows the loading overlay, then lets NoInternetHandler choose between continuing with
        /// the Facebook toggle or just hiding the overlay on cancel or close.
        /// </summary>
        private async void BtnConnect_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            await IngameLoading.ShowLoadingAsync();

            // The continue path re-shows the overlay, toggles the Facebook connection, polls until
            // the login flag clears and then hides the overlay; after a logout the flag was never
            // set, so the wait ends at once.
            Action onContinue = async () =>
            {
                IngameLoading.HideLoading();
                await IngameLoading.ShowLoadingAsync();
                ConnectWithFacebook();
                await WaitDuringFacebookPopUp();

                IngameLoading.HideLoading();
            };

            Action onCancel = IngameLoading.HideLoading;
            Action onClose = IngameLoading.HideLoading;

            await NoInternetHandler.HandleNoInternet(onContinue, onCancel, onClose, cancellationTokenSource.Token);

        }

        /// <summary>
        /// Toggles Facebook: with an existing credential it subscribes the logout handler and logs
        /// out; otherwise it mutes audio, subscribes the login handlers, calls Login and sets the
        /// flag.
        /// </summary>
        private void ConnectWithFacebook()
        {
            var socialManager = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>();

            var (success, credential) = socialManager.GetFederationCredential(Ixtarex.CaptainPlanet.SocialManager.SNSType.Facebook);

            if (success)
            {
                // The handler is attached before Logout so that a check raised while Logout runs
                // is not missed.
                GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().OnSNSConnectionChecked += SnsLogoutHandler;
                socialManager.Logout(Ixtarex.CaptainPlanet.SocialManager.SNSType.Facebook);
            }
            else
            {
                audio.TurnOff();
                GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().OnSNSConnectionChecked += SnsLoginHandler;
                Root.GetGlobalComponent<Game.Online.AccountLinker>().OnNewAccountLinked += OnNewAccountLinked;
                socialManager.Login(Ixtarex.CaptainPlanet.SocialManager.SNSType.Facebook);
                // The flag is set after Login returns, so SnsLoginHandler's reset comes after it
                // only if the check arrives later.
                isFacebookPopUpShown = true;
            }
        }

        /// <summary>
        /// Polls every 200 ms; it returns once isFacebookPopUpShown is false, which SnsLoginHandler
        /// or the Win32 close button sets.
        /// </summary>
        private async Task WaitDuringFacebookPopUp()
        {
            while (isFacebookPopUpShown)
            {
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Shows the loading overlay and checks the connection; online, it toggles the platform
        /// account, offline it shows a no-internet screen.
        /// </summary>
        private async void BtnConnectRed_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            await IngameLoading.ShowLoadingAsync();

            var isInternetAvailable = await Game.Online.EasyOnlineComponent.IsInternetAvailable();
            if (isInternetAvailable)
            {
                var cred = Ixtarex.CaptainPlanet.SocialManager.SNSType.Facebook;

                // Maps the platform to its account type: Android uses Google, Win32 uses
                // MicrosoftGraph, iOS uses AppleSignIn; any other platform returns here.
                switch (PlatformInfo.CurrentPlatform)
                {
                    case PlatformInfo.PlatformType.Android:
                        cred = Ixtarex.CaptainPlanet.SocialManager.SNSType.Google;
                        break;
                    case PlatformInfo.PlatformType.Win32:
                        cred = Ixtarex.CaptainPlanet.SocialManager.SNSType.MicrosoftGraph;
                        break;
                    case PlatformInfo.PlatformType.iOS:
                        cred = Ixtarex.CaptainPlanet.SocialManager.SNSType.AppleSignIn;
                        break;
                    default:
                        return;
                }
                var socialManager = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>();

                var (success, credential) = socialManager.GetFederationCredential(cred);

                if (success)
                {
                    GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().OnSNSConnectionChecked += SnsLogoutHandler;
                    socialManager.Logout(cred);
                }
                else
                {
                    audio.TurnOff();
                    // A login subscribes three one-shot handlers: the SNS check, the new account
                    // link and the start button reshow, which each detach themselves.
                    GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().OnSNSConnectionChecked += SnsLoginHandler;
                    Root.GetGlobalComponent<Game.Online.AccountLinker>().OnNewAccountLinked += OnNewAccountLinked;
                    Root.GetGlobalComponent<EventManager>().OnReshowStartButton += RefreshButtonLabel;
                    socialManager.Login(cred);
                }
            }
            else
            {
                IngameLoading.HideLoading();
                // Taps on this screen are turned off while the no-internet screen is up and turned
                // back on after its push task completes.
                MouseChildren = false;
                var postProgressNoInternetScreen = new PostProgressNoInternet(Root.Instance.Localization.FormatString((LocId)"UI.NoInternetError"), "UI.PostProgressNoInternetTitle", true, true);

                await FlashTools.PushScreenWithBlurAsync(postProgressNoInternetScreen);
                MouseChildren = true;
            }
            
        }

        /// <summary>
        /// The close button resolves in order: a pending Facebook login on Win32 is released, then
        /// the main menu closes the screen, and a submenu goes back to the main menu.
        /// </summary>
        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // In the case that the mainmenu is not open, it's because we're waiting for facebook response
            // If we can't close it we lock the user in the options menu
            if(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32 && isFacebookPopUpShown)
            {
                // Clearing the flag ends WaitDuringFacebookPopUp, so BtnConnect can hide its
                // loading overlay.
                isFacebookPopUpShown = false;
            }
            // We switch between main menu and more options menu on close press
            else if (IsMainMenuActive)
            {
                StartHideAnimation();
            }
            else
            {
                ShowMainMenu();
            }
        }

        /// <summary>
        /// One-shot handler for OnReshowStartButton: hides the overlay, refreshes both connect
        /// labels and detaches itself.
        /// </summary>
        private void RefreshButtonLabel()
        {
            IngameLoading.HideLoading();
            UpdateConnectButtonLabel();
            UpdateConnectButtonRedLabel();
            Root.GetGlobalComponent<EventManager>().OnReshowStartButton -= RefreshButtonLabel;
        }

        /// <summary>
        /// Detaches the close handler and blocks input so the exit cannot start twice, then fades
        /// every item out in sequence with the background last, and removes the screen from the
        /// stack when the fade completes.
        /// </summary>
        private void StartHideAnimation()
        {
            btnClose.TouchTap -= BtnClose_TouchTap;
            FlashTools.DisableUiInput(true);

            var bg = GetChildByName("bg");

            var tweens = new TweenSequence(null, null);

            const float animTime = 150;
            const float delayDisplayElements = 25;       

            var delay = 0.0f;
            // Items inside the container are faded one by one, not the container as a whole. Each
            // item gets its own TweenProperties with a delay 25 ms later than the last: with four
            // other children and five container items, the delays run from 0 to 200 and the
            // background starts at 225.
            foreach (var child in Children)
            {
                if (child == bg) continue;
                if (child == containerControl)
                {
                    for (var i = 0; i < containerControl.NumChildren; i++)
                    {
                        tweens.Add(new Tween(containerControl.GetChildAt(i), animTime,
                            new TweenProperties(new { Alpha = 0f }, delay), null));
                        delay += delayDisplayElements;
                    }   
                }
                else
                {
                    tweens.Add(new Tween(child, animTime,
                    new TweenProperties(new { Alpha = 0f }, delay), null));
                    delay += delayDisplayElements;
                }
            }
            tweens.Add(new Tween(bg, animTime, new TweenProperties(new { Alpha = 0f }, delay), null));

            // The screen is removed from the menu stack only after every fade has completed.
            tweens.OnComplete = _ => Root.Instance.MenuStack.Remove(this);
            tweens.Play(0);
        }

        private void BtnCredits_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.Instance.MenuStack.Push(new Credits());
        }

        /// <summary>
        /// Runs each time the menu regains focus on the stack, so input, audio, header text and
        /// connect buttons all reflect whatever changed on the screen that was on top.
        /// </summary>
        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);

            FlashTools.DisableUiInput(false);

            TurnAudioOn();

            SetPlayerDatas();

            UpdateConnectButtonState();
            UpdateConnectButtonLabel();

            UpdateConnectButtonRedState();
            UpdateConnectButtonRedLabel();
        }

        /// <summary>
        /// Fills the header text with argument formatting turned off, then restores the previous
        /// MustFormatArguments value.
        /// </summary>
        private void SetPlayerDatas()
        {
            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.Options").ToUppercase();
            bool textFormat = Root.Instance.Localization.MustFormatArguments;
            Root.Instance.Localization.MustFormatArguments = false;
            var ls= Root.GetGlobalComponent<LocalStorageComponent>();
            // Prefers a non-empty ShiftedAlias; otherwise it prefixes the stored "alias" value
            // with "!". For example, with no shifted alias and a stored "abc", the ID shown is the
            // DataCenter value, a space, then "!abc".
            string finalAlias = (GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().ShiftedAlias != null && GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().ShiftedAlias != "") ? GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().ShiftedAlias : "!" + ls.Get("alias", "");
            textPlayerID.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.IxtarexPlayerID", GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().DataCenter + " " + finalAlias);
            textVersionNumber.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.VersionNumber", GameApplication.Instance.Version);
            Root.Instance.Localization.MustFormatArguments = textFormat;
        }

        /// <summary>
        /// Changes nothing when the "FB" button is absent, i.e. outside the profile submenu;
        /// otherwise it shows the disconnect label when a Facebook credential exists and the
        /// connect label when it does not.
        /// </summary>
        private void UpdateConnectButtonLabel()
        {
            var btnTryConnect = containerControl.GetChildByName("FB") as UIButton;
            if (btnTryConnect != null)
            {
                var (success, credential) = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().GetFederationCredential(Ixtarex.CaptainPlanet.SocialManager.SNSType.Facebook);
                if (success)
                {
                    btnTryConnect.LabelID = "UI.SettingsDisconnectButton";
                }
                else
                {
                    btnTryConnect.LabelID = "UI.FacebookConnectButton";
                }
            }
        }
        
        private void UpdateConnectButtonRedLabel()
        {
            var btnTryConnect = containerControl.GetChildByName("connect") as ButtonConnectRed;
            if (btnTryConnect != null)
            {
                var cred = Ixtarex.CaptainPlanet.SocialManager.SNSType.Facebook;

                // Only Android and Win32 are mapped here; on any other platform the label is left
                // unchanged.
                switch (PlatformInfo.CurrentPlatform)
                {
                    case PlatformInfo.PlatformType.Android:
                        cred = Ixtarex.CaptainPlanet.SocialManager.SNSType.Google;
                        break;
                    case PlatformInfo.PlatformType.Win32:
                        cred = Ixtarex.CaptainPlanet.SocialManager.SNSType.MicrosoftGraph;
                        break;
                    default:
                        return;
                }

                bool isLogedIn = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.SocialManager>().IsLoginSNS(cred);

                if (isLogedIn)
                {
                    btnTryConnect.LabelID = "UI.SettingsDisconnectButton";
                }
                else
                {
                    // When the account is not logged in, the button picks its own label through
                    // UpdateType.
                    btnTryConnect.UpdateType();
                }
            }
        }

        /// <summary>
        /// Enables the "FB" button only when SNS is allowed and the internet check succeeds; the
        /// internet check is skipped when SNS is not allowed.
        /// </summary>
        private async void UpdateConnectButtonState()
        {
            var btnConnect = containerControl.GetChildByName("FB") as UIButton;
            if (btnConnect != null)
            {
                var SNSAllowed = Game.Tutorials.Features.IsSNSAllowed();

                if (SNSAllowed)
                    SNSAllowed = await Game.Online.EasyOnlineComponent.IsInternetAvailable();

                if (SNSAllowed)
                {
                    btnConnect.Enabled = true;

                    // Removing before adding keeps at most one OnAccountLinkerFinished
                    // subscription when this runs repeatedly.
                    Root.GetGlobalComponent<EventManager>().OnAccountLinkerFinished -= OnAccountLinkerFinished;
                    Root.GetGlobalComponent<EventManager>().OnAccountLinkerFinished += OnAccountLinkerFinished;
                }
                else
                {
                    btnConnect.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Shows the "connect" button only when SNS is allowed, and enables it only when the
        /// internet check also succeeds; when SNS is not allowed it is hidden.
        /// </summary>
        private async void UpdateConnectButtonRedState()
        {
            var btnConnect = containerControl.GetChildByName("connect") as UIButton;
            if (btnConnect != null)
            {
                if (Game.Tutorials.Features.IsSNSAllowed())
                {
                    btnConnect.Visible = true;

                    Root.GetGlobalComponent<EventManager>().OnAccountLinkerFinished -= OnAccountLinkerFinished;
                    var isInternetAvailable = await Game.Online.EasyOnlineComponent.IsInternetAvailable();
                    if (isInternetAvailable)
                    {
                        Root.GetGlobalComponent<EventManager>().OnAccountLinkerFinished -= OnAccountLinkerFinished;
                        Root.GetGlobalComponent<EventManager>().OnAccountLinkerFinished += OnAccountLinkerFinished;
                        btnConnect.Enabled = true;
                    }
                    else
                    {
                        btnConnect.Enabled = false;
                    }
                }
                else
                    btnConnect.Visible = false;
            }
        }

        /// <summary>
        /// Only records that linking happened; SnsLoginHandler reads the flag when the login check
        /// arrives.
        /// </summary>
        private void OnNewAccountLinked(string cred)
        {
            IsNewAccountLinked = true;
        }
    }
}
