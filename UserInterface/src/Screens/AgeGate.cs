/*
 * Runs a full-screen gate that walks the player through panels: age entry, then a gender choice
 * that raises OnAccepted with both values, or, when built with showOnlyCMP, only the consent
 * panel, whose buttons raise OnCMPAccepted. ShowPanel is the single switch point: it hides the
 * current panel, sets the header, records a tracking event and shows the next one. Button handlers
 * are wired in AddFocusedListeners and unwired in RemoveFocusedListeners, so taps only reach this
 * screen while it has focus. Policy links mute the InfoAudio instance, which the stage handlers
 * turn back on when the app resumes or regains focus.
 */
using Game;
using Game.Characters.Animators;
using Game.DataTables;
using Game.Tracking;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using System;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class AgeGate : UIMenu, IFastAccess
    {
        /// <summary>
        /// Selects the panel to show and, for the two google values, which buttons ShowPanel makes
        /// visible on the shared googlePanel.
        /// </summary>
        public enum AgeGatePanels
        {
            numbers,
            gender,
            consent,
            googleWithoutClose,
            googleWithClose
        }

        public UITextField header;
        public TemplateBg bg;
        public MovieClip panel;
        public MovieClip textBox;
        public MovieClip render;
        public MovieClip renderLeft;
        public MovieClip renderRight;

        public AgeGateNumbersPanel numbersPanel;
        public AgeGateGenderPanel genderPanel;
        public AgeGateConsentPanel consentPanel;
        public AgeGateGooglePanel googlePanel;

        /// <summary>
        /// Panel now on screen; it is null until the first ShowPanel call, which is why ShowPanel
        /// checks it before hiding.
        /// </summary>
        AgeGatePanel currentPanel;

        /// <summary>
        /// Set on the numbers panel and kept until the gender tap passes it to OnAccepted; stays 0
        /// in the consent-only flow.
        /// </summary>
        int age;
        /// <summary>
        /// Fixed by the constructor and read once in OnAddedToStage to choose the starting panel.
        /// </summary>
        bool showOnlyCMP;

        public event Action<int, CaptainPlanet.Gender> OnAccepted;
        public event Action OnCMPAccepted;

        /// <summary>
        /// Starts on; the policy link handlers turn it off, and the AppResumed and AppFocusGained
        /// subscriptions are what turn it back on.
        /// </summary>
        readonly InfoAudio audio = new InfoAudio(isOn: true);

        public AgeGate(bool showOnlyCMP)
        {
            this.showOnlyCMP = showOnlyCMP;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Paired with the removals in OnRemovedFromStage, so the world events stop calling
            // into this screen's audio once it leaves the stage.
            GameApplication.Instance.World.AppResumed += audio.TurnOn;
            GameApplication.Instance.World.AppFocusGained += audio.TurnOn;

            IsKeepingBelowVisible = true;
            // Centers the screen vertically using the offset between half the viewport height and
            // bg.Y.
            FlashTools.VerticalCenterScreen(this, Root.Instance.LocalViewport.Height / 2.0f - bg.Y);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.CENTER);
            FlashTools.LoadTemplate(render, "Templates/AgeGateDecoration.tx", 29f, false, 150f, 0f, FlashTools.DisplayAlign.FIT, true, false, false);

            CharacterDataTable charTable = Root.GetGlobalComponent<CharacterDataTable>();
            // Two characters are loaded, the first into renderLeft and the second into
            // renderRight, each forced into the same pose animation.
            string[] charNames = new string[] { "C_Mickey", "C_Minnie" };
            for (int i = 0; i < charNames.Length; i++)
            {
                CharacterData charData = charTable.Characters[charNames[i]];
                GameObject charGo = FlashTools.LoadCharacter(i == 0 ? renderLeft : renderRight, charData, false, null);
                CharacterAnimationController charCtrl = charGo.GetComponent<CharacterAnimationController>();
                charCtrl.ForceAnimation("pose_agegate", 0, true, 0, true, false);
            }

            // Every panel except the starting one is hidden first; in consent-only mode the
            // numbers panel is hidden too, so only the consent panel can appear.
            genderPanel.Visible = false;
            consentPanel.Visible = showOnlyCMP;
            googlePanel.Visible = false;
            if (showOnlyCMP)
            {
                numbersPanel.Visible = false;
                ShowPanel(AgeGatePanels.consent);
            }
            else
            {
                ShowPanel(AgeGatePanels.numbers);
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            GameApplication.Instance.World.AppResumed -= audio.TurnOn;
            GameApplication.Instance.World.AppFocusGained -= audio.TurnOn;
        }

        /// <summary>
        /// base runs first here and last in RemoveFocusedListeners, keeping the two mirror images;
        /// each += below needs its matching -= there, otherwise a handler would be attached twice
        /// after the next focus and fire twice per tap.
        /// </summary>
        protected override void AddFocusedListeners()
        {
            base.AddFocusedListeners();

            genderPanel.privacyPolicy.TouchTap += TextPrivacyPolicy_TouchTap;
            genderPanel.termsOfUse.TouchTap += TextTermsOfUse_TouchTap;
            genderPanel.EULA.TouchTap += TextEndUser_TouchTap;
            genderPanel.cookiesPolicy.TouchTap += CookiesPolicy_TouchTap;
            numbersPanel.btnAccept.TouchTap += BtnAcceptAge_TouchTap;
            genderPanel.btnAccept.TouchTap += BtnAcceptGender_TouchTap;
            consentPanel.btnAccept.TouchTap += ConsentAccept_TouchTap;
            consentPanel.btnLearnMore.TouchTap += ConsentLearnMore_TouchTap;
            consentPanel.btnDecline.TouchTap += ConsentDecline_TouchTap;
            // The google privacy button shares the privacy handler with genderPanel, so both open
            // the same page.
            googlePanel.btnPrivacyPolicy.TouchTap += TextPrivacyPolicy_TouchTap;
            googlePanel.btnAcceptAndPlay.TouchTap += GoogleAcceptAndPlay_TouchTap;
            googlePanel.btnClose.TouchTap += GoogleClose_TouchTap;
        }

        protected override void RemoveFocusedListeners()
        {
            genderPanel.privacyPolicy.TouchTap -= TextPrivacyPolicy_TouchTap;
            genderPanel.termsOfUse.TouchTap -= TextTermsOfUse_TouchTap;
            genderPanel.EULA.TouchTap -= TextEndUser_TouchTap;
            genderPanel.cookiesPolicy.TouchTap -= CookiesPolicy_TouchTap;
            numbersPanel.btnAccept.TouchTap -= BtnAcceptAge_TouchTap;
            genderPanel.btnAccept.TouchTap -= BtnAcceptGender_TouchTap;
            consentPanel.btnAccept.TouchTap -= ConsentAccept_TouchTap;
            consentPanel.btnLearnMore.TouchTap -= ConsentLearnMore_TouchTap;
            consentPanel.btnDecline.TouchTap -= ConsentDecline_TouchTap;
            googlePanel.btnPrivacyPolicy.TouchTap -= TextPrivacyPolicy_TouchTap;
            googlePanel.btnAcceptAndPlay.TouchTap -= GoogleAcceptAndPlay_TouchTap;
            googlePanel.btnClose.TouchTap -= GoogleClose_TouchTap;

            base.RemoveFocusedListeners();
        }

        void BtnAcceptAge_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            age = 0;
            // Accepts only whole numbers from 1 to 99: "abc" fails to parse, while "0" and "100"
            // parse but fail the range check; any of these shows the error text in the header and
            // tints the age background red instead of moving to the gender panel.
            bool parameterOk = Int32.TryParse(numbersPanel.textAge.Text, out age);
            if (!parameterOk || age < 1 || age > 99)
            {
                header.Label = Root.Instance.Localization.FormatString((LocId)"UI.AgeGateAgeError");
                FlashTools.AnimateTint(numbersPanel.bgAge, 500f, 0f, Color32.Red.ToARGB());
            }
            else
                ShowPanel(AgeGatePanels.gender);
        }

        void BtnAcceptGender_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Locks the gender controls before the result is raised.
            genderPanel.GenderControlsEnabling(enable: false);

            // Declined is the default when neither button is checked; if both are checked, Male
            // wins because it is tested first.
            CaptainPlanet.Gender gender = CaptainPlanet.Gender.Declined;
            if (genderPanel.maleButton.Checked)
            {
                gender = CaptainPlanet.Gender.Male;
            }
            else if (genderPanel.femaleButton.Checked)
            {
                gender = CaptainPlanet.Gender.Female;
            }

            OnAccepted.Invoke(age, gender);
        }

        void CookiesPolicy_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Mutes audio and blocks UI input for 1000 before opening the in-game browser; the
            // other three link handlers repeat these steps and differ only in the page opened.
            audio.TurnOff();
            FlashTools.DisableUiInputAndEnableAfter(1000);
            GameApplication.Instance.GetSystem<CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.CookiesPolicy);
        }

        void TextEndUser_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            audio.TurnOff();
            FlashTools.DisableUiInputAndEnableAfter(1000);
            GameApplication.Instance.GetSystem<CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.EULA);
        }

        void TextTermsOfUse_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            audio.TurnOff();
            FlashTools.DisableUiInputAndEnableAfter(1000);
            GameApplication.Instance.GetSystem<CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.TermsOfUse);
        }

        void TextPrivacyPolicy_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            audio.TurnOff();
            FlashTools.DisableUiInputAndEnableAfter(1000);
            GameApplication.Instance.GetSystem<CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.PrivacyPolicy);
        }

        void ConsentLearnMore_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.CMP_LEARN_MORE_BUTTON_TAPPED);
            GameApplication.Instance.GetSystem<CaptainPlanet>().CMP_ShowPreferences();
        }

        /// <summary>
        /// Records the tap, then stores agree-to-all only when CaptainPlanet reports consent should
        /// be collected; OnCMPAccepted fires either way, so the listener continues even when
        /// nothing was stored.
        /// </summary>
        void ConsentAccept_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.CMP_ACCEPT_BUTTON_TAPPED);
            if (GameApplication.Instance.GetSystem<CaptainPlanet>().CMP_ShouldConsentBeCollected())
            {
                GameApplication.Instance.GetSystem<CaptainPlanet>().CMP_SetUserAgreeToAll();
            }
            OnCMPAccepted.Invoke();
        }

        /// <summary>
        /// Same flow as accept but stores disagree-to-all; the listener is notified through
        /// OnCMPAccepted exactly as on accept.
        /// </summary>
        void ConsentDecline_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.CMP_ACCEPT_BUTTON_TAPPED);
            if (GameApplication.Instance.GetSystem<CaptainPlanet>().CMP_ShouldConsentBeCollected())
            {
                GameApplication.Instance.GetSystem<CaptainPlanet>().CMP_SetUserDisagreeToAll();
            }
            OnCMPAccepted.Invoke();
        }

        /// <summary>
        /// Uses ?. so nothing happens when no listener is attached.
        /// </summary>
        void GoogleClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            OnCMPAccepted?.Invoke();
        }

        void GoogleAcceptAndPlay_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.ConsentGooglePrivacyOptionsAcceptAndPlay);
            OnCMPAccepted?.Invoke();
        }

        /// <summary>
        /// Recomputes layout on a viewport change: bg spans the full height and sits at its
        /// midpoint, so a 1080-tall viewport gives bg.Height 1080 and bg.Y 540; the screen is then
        /// re-centered against panel.Y rather than bg.Y.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            bg.Height = Root.Instance.LocalViewport.Height;
            bg.Y = Root.Instance.LocalViewport.Height / 2.0f;
            FlashTools.VerticalCenterScreen(this, Root.Instance.LocalViewport.Height / 2.0f - panel.Y);
            Anchor(HorizontalAnchor.CENTER);
        }

        /// <summary>
        /// As async void, callers return at the first await and cannot wait for the new panel; with
        /// instant the old panel is hidden at once, otherwise its awaited Hide completes before the
        /// next panel is chosen and shown.
        /// </summary>
        public async void ShowPanel(AgeGatePanels panel, bool instant = false)
        {
            if (instant)
            {
                if (currentPanel != null)
                {
                    currentPanel.Visible = false;
                }
            }
            else
            {
                if (currentPanel != null)
                {
                    await currentPanel.Hide();
                }
            }

            // Each case sets the header, points currentPanel at the new panel and logs a display
            // event; the Show call after the switch relies on every enum value being handled here.
            switch (panel)
            {
                case AgeGatePanels.numbers:
                    header.LabelID = "UI.AgeGateAgeError";
                    currentPanel = numbersPanel;
                    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.AGE_GATE_DISPLAYED);
                    break;
                case AgeGatePanels.gender:
                    header.LabelID = "UI.AgeGateEnterGender";
                    currentPanel = genderPanel;
                    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.GENDER_SELECTOR_DISPLAYED);
                    break;
                case AgeGatePanels.consent:
                    header.Label = string.Empty;
                    currentPanel = consentPanel;
                    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.CMP_SCREEN_DISPLAYED);
                    break;
                case AgeGatePanels.googleWithClose:
                    header.Label = string.Empty;
                    currentPanel = googlePanel;
                    // googleWithClose shows the privacy and close buttons and hides
                    // accept-and-play; googleWithoutClose below sets the exact inverse.
                    googlePanel.btnPrivacyPolicy.Visible = googlePanel.btnClose.Visible = true;
                    googlePanel.btnAcceptAndPlay.Visible = false;
                    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.ConsentGooglePrivacyOptionsShown);
                    break;
                case AgeGatePanels.googleWithoutClose:
                    header.Label = string.Empty;
                    currentPanel = googlePanel;
                    googlePanel.btnPrivacyPolicy.Visible = googlePanel.btnClose.Visible = false;
                    googlePanel.btnAcceptAndPlay.Visible = true;
                    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.ConsentGooglePrivacyOptionsShown);
                    break;
            }
            currentPanel.Show();
        }
    }
}
