/*
 * Shows a language picker that builds a two-column grid of language buttons, marks the current
 * language with an indicator and runs a show animation; the OK handler is attached only once that
 * animation finishes. Tapping a language asks the font-DLC download handler whether the language
 * is usable, then moves and bounces the indicator and applies the language while OK is disabled.
 * Pressing OK commits a required first-time language if one is pending, notifies the server when
 * languageCode differs from the culture's language, then hides and pops the menu. btnClose.Enabled
 * works as the shared busy flag between both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.Localization;
using Game.Online;
using Game.Tracking;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Utils;
using static UserInterface.FlashTools;
using Vector2 = Ixtarex.Engine.Vector2;

namespace UserInterface.Screens
{
    public class LanguageSelector : UIMenu, IFastAccess
    {
        [Fast] public TemplateBg bg;
        [Fast] public Textfield textTitle;
        [Fast] public MovieClip panel;
        [Fast] public MovieClip indicator;
        [Fast] public UIButton btnClose; // the OK button

        [Fast]
        private string languageCode;

        [Fast]
        private TweenCancellationToken languageSelectionTweenCancellationToken;

        /// <summary>
        /// Array order sets each button's grid cell. Codes that are also in DLCFontLanguageCodes
        /// get an icon instead of a text label, plus a DLC icon.
        /// </summary>
        private string[] languageCodes = new string[] { "en", "de", "fr", "es", "pt", "it", "ru", "ja", "zt", "zh", "ko", "tr" };
        private string[] DLCFontLanguageCodes = new string[] { "ru", "ja", "zt", "zh", "ko" };
        private const string buttonPrefix = "btnLanguage_";

        [Fast] private GameLocalizationComponent Localization => Root.GetGlobalComponent<GameLocalizationComponent>();

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            var tracking = Root.GetGlobalComponent<GameTrackingComponent>();
            tracking.UiEvent(GameTrackingComponent.UiAction.LANGUAGE_SELECTOR_SCREEN_DISPLAYED);
            var localization = Root.GetGlobalComponent<GameLocalizationComponent>();
            this.Anchor(HorizontalAnchor.Middle, 0.0f);
            Topbar.Instance.Hide(true);
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            textTitle.HtmlText = localization.FormatString("UI.LanguageSelector");
            btnClose.LabelID = "UI.OK";

            // The cover is inserted at index 0 so it sits behind every other child. Setting X to
            // -X cancels the screen's own anchor offset.
            if (localization.GameLanguagePromptNeeded)
            {
                Sprite blackRect = CreateCover(Root.Instance.LocalViewport, 255);
                blackRect.X = -X;
                AddChildAt(blackRect, 0);
            }

            VerticalCenterDisplayObject(panel, textTitle, btnClose);

            InitButtons();


            // Portuguese variants are folded to "pt" because only a "pt" button exists, so the
            // lookup below finds a button.
            this.languageCode = localization.Language.LanguageCode;
            if (languageCode == "br" || languageCode == "pt-br")
            {
                languageCode = "pt";
            }
            var btn = panel.GetChildByName(buttonPrefix + languageCode) as ButtonLanguage;
            Vector2 indicatorPos = LocalToOtherLocal(btn, this, Vector2.Zero);
            indicator.X = indicatorPos.X;
            indicator.Y = indicatorPos.Y;

            // The animation is not awaited.
            Ixtarex.Util.MoreAsync.FireAndForgetTask(StartShowAnimation());
        }

        public override void OnFocusIn(Ixtarex.Engine.UI.Controls.ViewsStackActionArgs<Ixtarex.Engine.UI.Controls.Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            // Refreshing on every focus-in updates the DLC icons when the screen is shown again.
            RefreshDLCStatus();
        }

        private void InitButtons()
        {
            for (var i = 0; i < languageCodes.Length; i++)
            {
                var btn = new ButtonLanguage();
                var langID = languageCodes[i];
                btn.Name = buttonPrefix + langID;

                if (DLCFontLanguageCodes.Contains(langID))
                {
                    btn.LabelID = string.Empty;
                    btn.iconLanguage.GotoAndStop(langID);
                }
                else
                {
                    btn.LabelID = "UI.Language_" + langID;
                    btn.iconDLC.Visible = btn.iconLanguage.Visible = false;
                }


                // i % 2 picks the column and i / 2 (integer division) the row. For example, i = 0
                // gives X = -0.5*(w+16), and i = 5 gives X = +0.5*(w+16) and Y = 2*(h+16).
                btn.X = (i % 2 - 0.5f) * (btn.Width + 16);
                btn.Y = i / 2 * (btn.Height + 16);
                btn.TouchTap += Flag_TouchTap;
                panel.AddChild(btn);
            }
        }

        private void RefreshDLCStatus()
        {
            for (var i = 0; i < languageCodes.Length; i++)
            {
                var langID = languageCodes[i];

                var btn = panel.GetChildByName(buttonPrefix + langID) as ButtonLanguage;

                // The DLC icon stays visible only while GetMissingFontDlc returns a non-empty
                // string for the language.
                if (DLCFontLanguageCodes.Contains(langID))
                {
                    var fixedLangIfWasCombined = LanguageCode.Fix(langID);
                    var language = LanguageInfo.FindLanguage(fixedLangIfWasCombined);
                    btn.iconDLC.Visible = Localization.GetMissingFontDlc(language) != string.Empty;
                }
            }
        }

        private async Task StartShowAnimation()
        {
            DisableUiInput(true, Name);

            var top = new List<DisplayObject> { textTitle };
            var bottom = new List<DisplayObject> { panel, btnClose, indicator };
            await FlashTools.StartShowAnimationTask(top, bottom);
            // Subscribing only after the show animation keeps OK from firing while the screen is
            // still appearing.
            btnClose.TouchTap += BtnClose_TouchTap;
        }

        private async Task StartHideAnimation()
        {
            DisableUiInput(true, Name);

            var top = new List<DisplayObject> { textTitle };
            var bottom = new List<DisplayObject> { panel, btnClose, indicator };
            await StartHideAnimationTask(top, bottom);
            // The menu is popped only after the hide animation completes.
            Root.Instance.MenuStack.Pop();
        }

        private async void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Disabling first blocks repeated OK taps, and it also makes Flag_TouchTap ignore
            // language taps from here on.
            btnClose.Enabled = false;

            var localization = Root.GetGlobalComponent<GameLocalizationComponent>();

            // A required first-time choice is applied with the second argument true, and the
            // requirement is then cleared.
            if (localization.GameLanguagePromptNeeded)
            {
                IngameLoading.ShowLoading();
                await Localization.SetLanguageAsync(LanguageInfo.FindLanguage(languageCode), true, Localization.CancellationToken, true);
                Localization.ClearRequiredLanguage();
                IngameLoading.HideLoading();
            }

            // The RPC sends the culture's current language code, not languageCode.
            if (languageCode != Localization.Culture.Language.LanguageCode)
            {
                IngameLoading.ShowLoading();
                await TypedNetworkMessage<string>.SendRPC(ENetworkMessageType.CHANGE_LANGUAGE, Localization.Culture.Language.LanguageCode);
                IngameLoading.HideLoading();
            }

            await StartHideAnimation();
        }

        private async void Flag_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Taps are ignored while OK is disabled, which includes while another selection is
            // still loading.
            if (btnClose.Enabled)
            {
                Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");
                var mc = (MovieClip)sender;
                // The code comes from the button name, so "btnLanguage_fr" yields "fr" before it
                // goes through LanguageCode.Fix.
                string langID = LanguageCode.Fix(mc.Name.Substring(buttonPrefix.Length));
                var language = LanguageInfo.FindLanguage(langID);

                bool available = await Login.DownloadMissingFontDlc.Handle(language, Localization.CancellationToken);

                // If the handler reports the language unavailable, nothing on the screen changes.
                if (available)
                {
                    btnClose.Enabled = false;
                    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.LANGUAGE_SELECTOR_SELECTED);

                    var indicatorPos = LocalToOtherLocal(mc, this, Vector2.Zero);
                    indicator.X = indicatorPos.X;
                    indicator.Y = indicatorPos.Y;

                    // Any running indicator tween is cancelled before a new token is created, so
                    // quick successive taps do not stack tweens.
                    this.languageSelectionTweenCancellationToken?.Invoke(false);
                    this.languageSelectionTweenCancellationToken = new TweenCancellationToken();

                    // The indicator bounces from 0.75 to full scale over 350 with a bounce
                    // ease-out. The tween runs while the language loads below.
                    var scaleTween = Tween.FromTo(indicator, 350f,
                        new TweenProperties(
                            tweenType: new Tween.EaseDelegate(Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut),
                            reverseDelay: 0),
                        new
                        {
                            scaleX = 0.75f,
                            scaleY = 0.75f
                        },
                        new
                        {
                            scaleX = 1f,
                            scaleY = 1f
                        }, this.languageSelectionTweenCancellationToken);

                    // Input stays blocked for the whole language switch. The title is re-read
                    // afterwards so it appears in the new language, and OK is re-enabled only
                    // after the tween has also finished.
                    using (BlockInput(this))
                    {
                        await IngameLoading.ShowLoadingAsync();
                        await Localization.SetLanguageAsync(language, false, Localization.CancellationToken, true);
                        Localization.ClearRequiredLanguage();
                        // Clearing the prompt flag stops the OK handler from taking the
                        // required-language path again.
                        Localization.GameLanguagePromptNeeded = false;
                        await IngameLoading.HideLoadingAsync();
                        textTitle.HtmlText = Localization.FormatString("UI.LanguageSelector");

                        await scaleTween.WhenComplete();
                    }

                    btnClose.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The back key acts like pressing OK.
        /// </summary>
        [Fast] public override InteractiveObject BackKeyHandler => btnClose;
    }
}
