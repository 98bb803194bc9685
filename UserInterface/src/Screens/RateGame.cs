/*
 * Shows a rate-the-game popup on top of a GetCharacter screen and borrows that screen's character
 * render; a static check decides whether the popup may appear at all. When the popup is added to
 * the stage, it hides every element and lays them out around the contact button. It then pops in
 * the title, stars, text and yes/no buttons one at a time, and UI input stays disabled until that
 * finishes. Yes goes through the no-internet handler, opens the review page, records acceptance
 * and closes. No records refusal and moves to a contact-us step, whose two buttons either open
 * customer care or simply close. Close saves all player data, slides the content away and takes
 * the menu off the stack once the underlying background has faded.
 */
using Game;
using Game.Characters;
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Online;
using Game.SaveData;
using Game.Tracking;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class RateGame : UIMenu, IFastAccess
    {
        /// <summary>
        /// Type part of every FastTokenKey built in dyl, so this class's field names are keyed
        /// apart from those of the base class.
        /// </summary>
        private const string FastAccessTypeKey = "[UserInterface.dll]UserInterface.Screens.RateGame";

        // BEGIN Flash Content data
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public MovieClip render;
        public MovieClip star1;
        public MovieClip star2;
        public MovieClip star3;
        public MovieClip star4;
        public MovieClip star5;
        public UIButton btnYes;
        public UIButton btnNo;
        public UIButton btnContactUs;
        public UIButton btnClose;
        /// <summary>
        /// Character object that FlashTools.LoadCharacter creates inside the GetCharacter screen's
        /// render. Its animation controller is switched between the celebration and sad poses.
        /// </summary>
        private GameObject charAnim;
        /// <summary>
        /// The GetCharacter screen beneath this popup. ScreenAlignment hides several of its texts
        /// and buttons, and Close fades its render and background.
        /// </summary>
        private GetCharacter characterScreen;
        // END

        private static Dictionary<FastTokenKey, int> fastAccessMap;

        /// <summary>
        /// The popup is allowed in two ways. The first is when a stored last-installed client ID
        /// exists and differs from the current ClientId. The second requires all of these together:
        /// currentOrder has reached the configured threshold, the player has not accepted before,
        /// the popup was not shown on the current UTC date, the attempt count is below the
        /// configured maximum, and the connection is ONLINE. Example: with ShowRateGamePopUp = 3
        /// and RateGameMaxCount = 2, order 3 with one earlier attempt yesterday passes. The same
        /// call with two attempts fails, unless the client-ID branch is true.
        /// </summary>
        public static bool IsAllowedShowPopUpRateGame(int currentOrder)
        {
            return (!string.IsNullOrEmpty(Root.GetGlobalComponent<PlayerSave>().SaveData.RateGame.LastInstalledClientID) &&
                Root.GetGlobalComponent<PlayerSave>().SaveData.RateGame.LastInstalledClientID !=
                    Root.GetGlobalComponent<PlayerSave>().SaveData.ClientId) ||
                    (currentOrder >= Root.GetGlobalComponent<ConfigDataTable>().Config.ShowRateGamePopUp &&
                         !Root.GetGlobalComponent<PlayerSave>().RateGamePopupAccepted &&
                         !Root.GetGlobalComponent<PlayerSave>().SaveData.RateGame.LastDateWasPopped.Date.Equals(
                             DateTime.UtcNow.Date) &&
                        Root.GetGlobalComponent<PlayerSave>().SaveData.RateGame.NumberOfAttempts <
                        Root.GetGlobalComponent<ConfigDataTable>().Config.RateGameMaxCount &&
                        Root.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE);
        }

        /// <summary>
        /// Loads the character into the GetCharacter layout's render rather than into this menu's
        /// own render clip. Keeping the menu below visible leaves that character screen drawn
        /// behind the popup.
        /// </summary>
        internal RateGame(GetCharacter characterLayout, CharacterData characterData)
        {
            characterScreen = characterLayout;

            charAnim = FlashTools.LoadCharacter(
                characterScreen.render,
                characterData,
                false);

            IsKeepingBelowVisible = true;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Input is blocked under this menu's Name. It is unblocked only at the end of
            // ShowMenu, after the last element has popped in.
            FlashTools.DisableUiInput(true, Name);

            base.OnAddedToStage(sender, e);

            // The top bar is hidden here, and nothing in this class shows it again.
            Topbar.Instance.Hide();

            FlashTools.CenterPivot(textTitle);
            FlashTools.CenterPivot(textDesc);
            
            textDesc.VAlign = TextFormatVAlign.Middle;
            textDesc.AntiSpillType = AntiSpillType.ResizeWhenCollideWithOther;

            // These texts are set before ScreenAlignment runs, so the centering and the
            // description's Y placement there use the widths and heights of the localized strings.
            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.RateGameTitle");
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.RateGameDesc");

            btnYes.LabelID = Root.Instance.Localization.FormatString("UI.Yes");
            btnNo.LabelID = Root.Instance.Localization.FormatString("UI.No");
            btnContactUs.LabelID = Root.Instance.Localization.FormatString("UI.ContactUs");

            CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();

            // Set celebration pose
            charAnim.GetComponent<CharacterAnimationController>().ForceAnimation("celebration_long");

            // Setup
            DisplayObject[] objects =
            {
                bg,
                textTitle,
                render,
                star1,
                star2,
                star3,
                star4,
                star5,
                textDesc,
                btnYes,
                btnNo,
                btnContactUs,
                btnClose
            };

            // Every element starts hidden. ShowMenu later reveals only the title, stars,
            // description and yes/no buttons, so bg, render, btnContactUs and btnClose stay hidden
            // at this stage.
            foreach (DisplayObject obj in objects)
            {
                obj.Visible = false;
            }

            // Only yes and no are wired now. The contact-us and close handlers are attached at the
            // end of ShowContactUsMenu, once those buttons have animated in.
            btnYes.TouchTap += BtnYes_TouchTap;
            btnNo.TouchTap += BtnNo_TouchTap;

            ScreenAlignment();

            // ShowMenu is async void and is not awaited, so OnAddedToStage returns while the
            // staggered reveal is still running.
            ShowMenu();
        }

        /// <summary>
        /// Tracks the refusal, stores it on PlayerSave, detaches both handlers so neither button
        /// can act again, and then animates into the contact-us step.
        /// </summary>
        private void BtnNo_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.RATE_THE_GAME_POPUP_NO);

            Root.GetGlobalComponent<PlayerSave>().RateGamePopupAccepted = false;

            btnYes.TouchTap -= BtnYes_TouchTap;
            btnNo.TouchTap -= BtnNo_TouchTap;

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.RateGameNoTitle");

            charAnim.GetComponent<CharacterAnimationController>().ForceAnimation("sad");
            // Hides the GetCharacter screen's back layer behind the character while the sad pose
            // plays.
            characterScreen.renderBack.Visible = false;

            ShowContactUsMenu();
        }

        /// <summary>
        /// Both contact-step handlers are detached first, so a second tap during the closing
        /// animation does nothing. The customer-care page is posted to the world context rather
        /// than opened inline, and Close starts right away.
        /// </summary>
        private void BtnContactUs_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.RATE_GAME_CONTACT_US_YES);

            btnContactUs.TouchTap -= BtnContactUs_TouchTap;
            btnClose.TouchTap -= BtnClose_TouchTap;

            Root.Instance.Stage.World.Context.Post((x) =>
            {
                GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.CustomerCare);
            }, null);

            Close();
        }

        /// <summary>
        /// Tracks the dismissal and closes without opening any page. It detaches the same handler
        /// pair as the contact-us path.
        /// </summary>
        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.RATE_GAME_CONTACT_US_X);

            btnContactUs.TouchTap -= BtnContactUs_TouchTap;
            btnClose.TouchTap -= BtnClose_TouchTap;
            Close();
        }

        /// <summary>
        /// Thin async void wrapper that forwards optional success and failure callbacks to
        /// NoInternetHandler. Null callbacks are skipped through ?.Invoke.
        /// </summary>
        private async void HandleNoInternet(Action onSuccess = null, Action onFail = null)
        {
            await NoInternetHandler.HandleNoInternet(
                () => {
                    onSuccess?.Invoke();
                },
                () => {
                    onFail?.Invoke();
                });
        }

        /// <summary>
        /// Input is disabled globally, not under Name, while the connectivity check runs. Each
        /// outcome re-enables it as its first step.
        /// </summary>
        private void BtnYes_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.DisableUiInput(true);

            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.RATE_THE_GAME_POPUP_YES);

            HandleNoInternet(() =>
            {
                FlashTools.DisableUiInput(false);

                // Handlers are detached only on success. On failure they stay attached, but the
                // menu is removed from the stack directly.
                btnYes.TouchTap -= BtnYes_TouchTap;
                btnNo.TouchTap -= BtnNo_TouchTap;

                Root.Instance.Stage.World.Context.Post((x) =>
                {
                    GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().InGameBrowser_OpenPage(CaptainPlanet.IGB_Page.GameReview);
                }, null);

                // The acceptance flag is set before Close, and Close's SerializeAll persists it.
                // That flag is what makes IsAllowedShowPopUpRateGame's second branch fail from
                // then on.
                Root.GetGlobalComponent<PlayerSave>().RateGamePopupAccepted = true;

                Close();
            }, () =>
            {
                FlashTools.DisableUiInput(false);
                // The failure path removes the menu at once, without Close's tweens or its save.
                Root.Instance.MenuStack.Remove(this);
            });
        }

        private void ScreenAlignment()
        {
            Textfield title = characterScreen.textTitle;
            Textfield yourReward = characterScreen.textYourReward;
            Textfield characterName = characterScreen.textCharacterName;
            Textfield skillDesc = characterScreen.textSkillDesc;
            MovieClip skillIcon = characterScreen.iconSkill;
            // Hides the GetCharacter screen's own title, reward, name, skill, logo and claim
            // button, so only its character and background show behind the popup.
            title.Visible =
                yourReward.Visible =
                characterName.Visible =
                skillDesc.Visible =
                skillIcon.Visible =
                characterScreen.logo.Visible =
                characterScreen.btnClaim.Visible =
                false;

            // The contact button is centered horizontally. All three buttons are then anchored 228
            // above the bottom, so they share one row.
            btnContactUs.Anchor(HorizontalAnchor.Center);
            btnYes.Anchor(VerticalAnchor.Bottom, 228f);
            btnNo.Anchor(VerticalAnchor.Bottom, 228f);
            btnContactUs.Anchor(VerticalAnchor.Bottom, 228f);

            bg.Y = Root.Instance.LocalViewport.Height / 2;
            bg.X = Root.Instance.LocalViewport.Width / 2;

            // Yes and No sit 228 to either side of the centered contact button. For example, with
            // btnContactUs.X = 540, yes lands at 768 and no at 312.
            btnYes.X = btnContactUs.X + 228f;
            btnNo.X = btnContactUs.X - 228f;

            textDesc.X = (Root.Instance.LocalViewport.Width - textDesc.Width) / 2f;
            textTitle.X = (Root.Instance.LocalViewport.Width - textTitle.Width) / 2f;

            // The description's bottom edge is placed one button height above the contact button's
            // Y, which pushes the text above the button row.
            textDesc.Y = btnContactUs.Y - btnContactUs.Height - textDesc.Height;

            // Lowers the character render by half its own height, less 100, from the viewport's
            // vertical center.
            characterScreen.render.Y = (Root.Instance.LocalViewport.Height / 2) + characterScreen.render.Height / 2f - 100f;

            // Shifts all five stars by the gap between star3 and the contact button. This centers
            // the middle star and keeps the stars' spacing. For example, star3.X = 500 and
            // btnContactUs.X = 540 gives an offset of 40 for every star.
            float offset = (btnContactUs.X - star3.X);
            MovieClip[] stars = {star1, star2, star3, star4, star5};

            foreach (MovieClip star in stars)
            {
                star.X += offset;
            }
        }

        /// <summary>
        /// Saves first, so the acceptance or refusal flag written by the tap handlers is persisted
        /// before the exit animation.
        /// </summary>
        private void Close()
        {
            Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();

            // The child named "bg" is left in place while every other child slides down by half
            // the viewport height and fades out over 150.
            DisplayObject bgRayChild = GetChildByName("bg");

            foreach (DisplayObject child in Children)
            {
                if (child != bgRayChild)
                {
                    Tween.To(
                        child,
                        150f,
                        new TweenProperties(
                            new { Y = child.Y + Root.Instance.LocalViewport.Height / 2, A = 0f }
                        )
                    );
                }
            }

            // Hide character render
            Tween.To(
                characterScreen.render,
                150f,
                new TweenProperties(
                    new { Y = characterScreen.render.Y + Root.Instance.LocalViewport.Height / 2, A = 0f }
                )
            );

            // Remove mask
            Tween.To(
                characterScreen.bg,
                200f,
                new TweenProperties(
                    new { A = 0f },
                    100f
                )
                {
                    // The menu leaves the stack only when the GetCharacter background fade
                    // completes. That fade is the longest of the three exit tweens.
                    OnComplete = (_) =>
                    {
                        Root.Instance.MenuStack.Remove(this);
                    }
                }
            );
        }

        /// <summary>
        /// Reveals the elements one after another. Each one scales from 0.4 to its current scale
        /// and fades from 0 to 1 with a bounce. The loop waits 150 ms between elements, so nine
        /// elements take about 1350 ms before input returns.
        /// </summary>
        private async void ShowMenu()
        {
            DisplayObject[] objects =
            {
                textTitle, star1, star2, star3, star4, star5, textDesc,
                btnNo, btnYes
            };

            foreach (DisplayObject item in objects)
            {
                item.Visible = true;

                // The target values are the element's current scale, so each element ends at its
                // authored size rather than at 1.
                TweenProperties tp = new TweenProperties(
                    new
                    {
                        ScaleX = item.ScaleX,
                        ScaleY = item.ScaleY,
                        A = 1f
                    },
                    0f,
                    Bounce.EaseOut)
                {
                    FromValues = new
                    {
                        ScaleX = 0.4f,
                        ScaleY = 0.4f,
                        A = 0f
                    }
                };

                TweenSequence tweens = new TweenSequence();
                Tween tween = new Tween(item, 350f, tp);
                tweens.Add(tween);

                // Delay starts at 0 from the constructor argument. It is raised to 150 after the
                // tween is built, and that value also sets the await between reveals.
                tp.Delay += 150;
                tweens.Play();

                await Task.Delay((int)tp.Delay);
            }

            FlashTools.DisableUiInput(false, Name);
        }

        /// <summary>
        /// Runs the contact-us step under an input block for its whole duration. Stars and the
        /// yes/no buttons shrink and fade out, the render moves to the description's Y, and the
        /// contact and close buttons bounce in. The tap handlers are wired last.
        /// </summary>
        private async void ShowContactUsMenu()
        {
            using (FlashTools.BlockInput(this))
            {
                // The description's Y is captured before any animation, as the target for the
                // character render's move.
                var tweenVars = new { Y = textDesc.Y };

                // Hidden in reverse reveal order, from the buttons through star5 to star1. Each
                // element waits 50 ms and is then marked invisible, so the seven take about 350
                // ms.
                DisplayObject[] hideObjects =
                {
                    btnYes, btnNo, star5, star4, star3, star2, star1
                };

                foreach (var obj in hideObjects)
                {
                    TweenProperties tp = new TweenProperties(
                        new
                        {
                            ScaleX = 0.4f,
                            ScaleY = 0.4f,
                            A = 0f
                        },
                        0f,
                        Cubic.EaseOut);

                    TweenSequence tweens = new TweenSequence();
                    Tween tween = new Tween(obj, 150f, tp);
                    tweens.Add(tween);

                    tp.Delay += 50;
                    tweens.Play();

                    await Task.Delay((int)tp.Delay);

                    obj.Visible = false;
                }

                Tween.To(
                    characterScreen.render,
                    250f,
                    new TweenProperties(
                        tweenVars
                    )
                    {
                        OnComplete = (_) =>
                        {
                            // The description switches to the refusal text only once the render
                            // has reached its new position.
                            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.RateGameNoDesc");
                        }
                    }
                );

                // These two buttons were hidden since OnAddedToStage. Each scales from 0.4 to its
                // current scale with a 100 ms wait and is made visible after its wait.
                DisplayObject[] showObjects =
                {
                    btnContactUs, btnClose
                };

                foreach (var obj in showObjects)
                {
                    TweenProperties tp = new TweenProperties(
                        new
                        {
                            ScaleX = obj.ScaleX,
                            ScaleY = obj.ScaleY,
                            A = 1f
                        },
                        0f,
                        Bounce.EaseOut)
                    {
                        FromValues = new
                        {
                            ScaleX = 0.4f,
                            ScaleY = 0.4f,
                            A = 0f
                        }
                    };

                    TweenSequence tweens = new TweenSequence();
                    Tween tween = new Tween(obj, 150f, tp);
                    tweens.Add(tween);

                    tp.Delay += 100;
                    tweens.Play();

                    await Task.Delay((int)tp.Delay);

                    obj.Visible = true;
                }

                Menu screen = Root.Instance.MenuStack.GetMenuByType(typeof(GetCharacter));

                // Without a GetCharacter menu on the stack, the darkening overlay is skipped, but
                // the using block still ends and the buttons still get wired.
                if (screen == null)
                {
                    // Wired before the early return. Otherwise the contact step would have no
                    // working buttons when no GetCharacter menu is found.
                    btnContactUs.TouchTap += BtnContactUs_TouchTap;
                    btnClose.TouchTap += BtnClose_TouchTap;
                    return;
                }

                GetCharacter getCharacter = screen as GetCharacter;

                // A full-screen darkening background is inserted at child index 1 of the
                // GetCharacter menu, so it sits just above that menu's first child. Its material
                // fade then rises from 0 to 1 over 150.
                TemplateBg getCharacterBg = new TemplateBg();
                getCharacterBg.X = getCharacter.bg.X;
                getCharacterBg.Y = getCharacter.bg.Y;
                getCharacter.AddChildAt(getCharacterBg, 1);

                getCharacterBg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
                var fade = getCharacterBg.gameObject.GetOrAddComponent<MaterialFade>();
                fade.Fade = 0;

                Tween.To(fade, 150f, new { TargetFade = 1f });
            }

            // Wired after the using block ends, so taps are accepted only once the input block has
            // been released.
            btnContactUs.TouchTap += BtnContactUs_TouchTap;
            btnClose.TouchTap += BtnClose_TouchTap;
        }

        /// <summary>
        /// Synchronized makes the static method lock on the type, so the lazy map is built only
        /// once even if several threads call it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int dyl(FastTokenKey fastTokenKey, int level)
        {
            if (fastAccessMap == null)
            {
                // Capacity 15 matches the fifteen entries. Tokens 1 to 15 follow the same order as
                // the switch cases in SetFastValue and GetFastValue.
                fastAccessMap = new Dictionary<FastTokenKey, int>(15)
                {
                    [new FastTokenKey(FastAccessTypeKey, "bg")] = 1,
                    [new FastTokenKey(FastAccessTypeKey, "textTitle")] = 2,
                    [new FastTokenKey(FastAccessTypeKey, "textDesc")] = 3,
                    [new FastTokenKey(FastAccessTypeKey, "render")] = 4,
                    [new FastTokenKey(FastAccessTypeKey, "star1")] = 5,
                    [new FastTokenKey(FastAccessTypeKey, "star2")] = 6,
                    [new FastTokenKey(FastAccessTypeKey, "star3")] = 7,
                    [new FastTokenKey(FastAccessTypeKey, "star4")] = 8,
                    [new FastTokenKey(FastAccessTypeKey, "star5")] = 9,
                    [new FastTokenKey(FastAccessTypeKey, "btnYes")] = 10,
                    [new FastTokenKey(FastAccessTypeKey, "btnNo")] = 11,
                    [new FastTokenKey(FastAccessTypeKey, "btnContactUs")] = 12,
                    [new FastTokenKey(FastAccessTypeKey, "btnClose")] = 13,
                    [new FastTokenKey(FastAccessTypeKey, "charAnim")] = 14,
                    [new FastTokenKey(FastAccessTypeKey, "characterScreen")] = 15
                };
            }

            int token;
            if (!fastAccessMap.TryGetValue(fastTokenKey, out token))
            {
                return UIMenu.geh(fastTokenKey, level + 1);
            }

            return token | (level << 24);
        }

        /// <summary>
        /// At level 0 the token selects one of this class's fields, and the value is cast to that
        /// field's type. Any higher level is passed to the base with the level reduced by one. An
        /// unknown token at level 0 throws FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 1:
                        bg = (TemplateBg) value;
                        return;
                    case 2:
                        textTitle = (Textfield) value;
                        return;
                    case 3:
                        textDesc = (Textfield) value;
                        return;
                    case 4:
                        render = (MovieClip) value;
                        return;
                    case 5:
                        star1 = (MovieClip) value;
                        return;
                    case 6:
                        star2 = (MovieClip) value;
                        return;
                    case 7:
                        star3 = (MovieClip) value;
                        return;
                    case 8:
                        star4 = (MovieClip) value;
                        return;
                    case 9:
                        star5 = (MovieClip) value;
                        return;
                    case 10:
                        btnYes = (UIButton) value;
                        return;
                    case 11:
                        btnNo = (UIButton) value;
                        return;
                    case 12:
                        btnContactUs = (UIButton) value;
                        return;
                    case 13:
                        btnClose = (UIButton) value;
                        return;
                    case 14:
                        charAnim = (GameObject) value;
                        return;
                    case 15:
                        characterScreen = (GetCharacter) value;
                        return;
                }
                throw new FastAccessException(token);
            }
            base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
        }

        /// <summary>
        /// Mirror of SetFastValue. Level 0 returns this class's field for the token or throws on an
        /// unknown token, and higher levels go to the base with level - 1.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 1:
                        return bg;
                    case 2:
                        return textTitle;
                    case 3:
                        return textDesc;
                    case 4:
                        return render;
                    case 5:
                        return star1;
                    case 6:
                        return star2;
                    case 7:
                        return star3;
                    case 8:
                        return star4;
                    case 9:
                        return star5;
                    case 10:
                        return btnYes;
                    case 11:
                        return btnNo;
                    case 12:
                        return btnContactUs;
                    case 13:
                        return btnClose;
                    case 14:
                        return charAnim;
                    case 15:
                        return characterScreen;
                }
                throw new FastAccessException(token);
            }
            return base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
        }
    }
}
