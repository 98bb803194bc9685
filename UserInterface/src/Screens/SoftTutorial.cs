/*
 * Shows a full-screen explanation for one SoftTutorialType. The enum name picks two images, the
 * localized title and description keys, and a hand position over the left image. When the menu is
 * added to stage it disables UI input, lays itself out and fades its content in, and input comes
 * back only when the fade-in finishes. Layout, including the hand, is recomputed on each resize.
 * Tapping Continue, which also receives back-key handling, fades everything out and pops this menu
 * from the menu stack when that fade ends.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Tutorials;


namespace UserInterface.Screens
{
    public class SoftTutorial : UIMenu
    {
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textName;
        public Textfield textDesc;
        public MovieClip renderLeft;
        public MovieClip renderRight;
        public MovieClip arrow;
        public TutorialHand tutorialHand;
        public UIButton btnContinue;

        private SoftTutorialType softTutorialType;
        /// <summary>
        /// Duration given to every tween in both the show and the hide sequences.
        /// </summary>
        private const float animTime = 250f;

        public override InteractiveObject BackKeyHandler => btnContinue;

        /// <summary>
        /// Maps each SoftTutorialType name to its boxed value, for example "BoxTuto" to
        /// SoftTutorialType.BoxTuto. The DebugMethodParam on ShowSoftTutorial refers to this
        /// property by name, and the dictionary is rebuilt on every access.
        /// </summary>
        public static Dictionary<string, object> SoftTutorialTypes => Enum.GetValues(typeof(SoftTutorialType))
            .Cast<SoftTutorialType>().ToDictionary(k => k.ToString(), v => (object)v);

        [Debug("UI")]
        public static void ShowSoftTutorial(
            [DebugMethodParam("SoftTutorialTypes")]SoftTutorialType softTutorialType)
        {
            // Pushes a fresh instance for the chosen type, so all setup runs again through
            // OnAddedToStage.
            Root.Instance.MenuStack.Push(new SoftTutorial(softTutorialType));
        }

        public SoftTutorial(SoftTutorialType softTutorialType)
        {
            // Only stores the type; the child controls are not touched until OnAddedToStage.
            this.softTutorialType = softTutorialType;
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            this.Anchor(HorizontalAnchor.CENTER);
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Topbar.Instance.Hide(true);
            textTitle.AntiSpillType = textName.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.ALL;
            btnContinue.Anchor(VerticalAnchor.BOTTOM, 228f);
            // The enum name drives all content. For BoxTuto this loads
            // Menus/images/SoftTutorial/BoxTuto_01.png and _02.png and the keys
            // Tutorial.BoxTuto_title and Tutorial.BoxTuto_desc, so every enum member needs
            // matching assets and strings.
            string fileName = softTutorialType.ToString();
            // The image loads are not awaited, so setup and the fade-in continue while the photos
            // arrive.
            MoreAsync.FireAndForgetTask(FlashTools.LoadPhotoAsync($"Menus/images/SoftTutorial/{fileName}_01.png", renderLeft));
            MoreAsync.FireAndForgetTask(FlashTools.LoadPhotoAsync($"Menus/images/SoftTutorial/{fileName}_02.png", renderRight));
            // Runs the layout once by hand so positions are set before the fade-in starts.
            OnResize(sender, e);
            textTitle.AntiSpillType = textName.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.ALL;
            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"Tutorial.HowToPlay");
            textName.HtmlText = Root.Instance.Localization.FormatString((LocId)$"Tutorial.{fileName}_title");
            textDesc.HtmlText = Root.Instance.Localization.FormatString((LocId)$"Tutorial.{fileName}_desc");
            btnContinue.LabelID = "UI.Continue";
            // Input stays disabled until the OnComplete of StartShowAnim turns it back on, so taps
            // during the fade-in are ignored.
            FlashTools.DisableUiInput(true);
            btnContinue.TouchTap += BtnContinue_TouchTap;
            StartShowAnim();
        }

        protected override void OnResize(object sender, System.EventArgs e)
        {
            base.OnResize(sender, e);
            // Both renders share one Y, placed above the viewport centre by the render height plus
            // the button height. For example, with a viewport height of 1920, a render height of
            // 400 and a button height of 120, Y = 960 - 400 - 120 = 440, which puts the arrow at
            // 670 and the description at 940.
            renderRight.Y = renderLeft.Y = Root.Instance.LocalViewport.Height / 2 - renderLeft.Height - btnContinue.Height;
            arrow.Y = renderLeft.Y + 230;
            textDesc.Y = renderLeft.Y + renderLeft.Height + 100;
            // Stretches the description down to 16 units above the button's top edge, with that
            // edge measured in this menu's coordinates.
            textDesc.Height = btnContinue.GetBounds(this).Top - textDesc.Y - 16;
            SetTutorialHand();
        }

        /// <summary>
        /// Places the hand relative to the top-left of renderLeft using a fixed offset for each
        /// type. Some types also mirror it horizontally, and types without a case hide it.
        /// </summary>
        private void SetTutorialHand()
        {
            // The position is reset from renderLeft on every call, so the offsets below never
            // build up across resizes.
            tutorialHand.X = renderLeft.X;
            tutorialHand.Y = renderLeft.Y;
            // Restores the unmirrored scale first. Without this, a mirrored type would flip back
            // and forth on each call, because the method runs on every resize.
            tutorialHand.ScaleX = Math.Abs(tutorialHand.ScaleX);
            switch (softTutorialType)
            {
                case SoftTutorialType.AmberTuto:
                case SoftTutorialType.PuffyFishTuto:
                    // For example, AmberTuto with renderLeft at (x, 440) puts a mirrored hand at
                    // (x + 110, 650).
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 110;
                    tutorialHand.Y += 210;
                    break;
                case SoftTutorialType.BeachBallTuto:
                    tutorialHand.X += 280;
                    tutorialHand.Y += 240;
                    break;
                case SoftTutorialType.BoxTuto:
                case SoftTutorialType.CameraTuto:
                    tutorialHand.X += 290;
                    tutorialHand.Y += 340;
                    break;
                case SoftTutorialType.BrokenHeartsTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 110;
                    tutorialHand.Y += 290;
                    break;
                case SoftTutorialType.BunnyTuto:
                    tutorialHand.X += 270;
                    tutorialHand.Y += 340;
                    break;
                case SoftTutorialType.ButterflyTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 90;
                    tutorialHand.Y += 80;
                    break;
                case SoftTutorialType.ColoredBoxesTuto:
                case SoftTutorialType.CompassTuto:
                case SoftTutorialType.RaspberryTuto:
                    tutorialHand.X += 210;
                    tutorialHand.Y += 290;
                    break;
                case SoftTutorialType.ColorContainerTuto:
                case SoftTutorialType.ExtraMovesTuto:
                case SoftTutorialType.JellyTuto:
                    tutorialHand.X += 290;
                    tutorialHand.Y += 290;
                    break;
                case SoftTutorialType.ColorMixerTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 110;
                    tutorialHand.Y += 70;
                    break;
                case SoftTutorialType.DoubleDiscoBallTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 190;
                    tutorialHand.Y += 300;
                    break;
                case SoftTutorialType.EmptyBubbleTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 240;
                    tutorialHand.Y += 180;
                    break;
                case SoftTutorialType.GiftBoxTuto:
                case SoftTutorialType.IceCreamMachineTuto:
                case SoftTutorialType.SunflowerTuto:
                case SoftTutorialType.SurpriseContainerTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 120;
                    tutorialHand.Y += 290;
                    break;
                case SoftTutorialType.IceTuto:
                    tutorialHand.X += 280;
                    tutorialHand.Y += 300;
                    break;
                case SoftTutorialType.LockTuto:
                    tutorialHand.X += 100;
                    tutorialHand.Y += 320;
                    break;
                case SoftTutorialType.MagneticFieldTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 270;
                    tutorialHand.Y += 320;
                    break;
                case SoftTutorialType.PaintBucketTuto:
                    tutorialHand.X += 170;
                    tutorialHand.Y += 290;
                    break;
                case SoftTutorialType.RopeTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 120;
                    tutorialHand.Y += 170;
                    break;
                case SoftTutorialType.RubbleTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 60;
                    tutorialHand.Y += 210;
                    break;
                case SoftTutorialType.RussianDollTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 60;
                    tutorialHand.Y += 200;
                    break;
                case SoftTutorialType.StoneWallTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 70;
                    tutorialHand.Y += 210;
                    break;
                case SoftTutorialType.WaterTuto:
                    tutorialHand.ScaleX *= -1;
                    tutorialHand.X += 200;
                    tutorialHand.Y += 190;
                    break;
                default:
                    // Any type not listed above gets no hand.
                    tutorialHand.Visible = false;
                    break;
            }
        }

        private void BtnContinue_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unsubscribes before fading, so repeated taps during the fade-out cannot start a
            // second hide and pop the stack twice.
            btnContinue.TouchTap -= BtnContinue_TouchTap;
            StartHideAnim();
        }

        private void StartHideAnim()
        {
            // A single property set is shared by every child tween, fading each child's Alpha from
            // 1 to 0.
            var tweenProperties = new TweenProperties { FromValues = new { Alpha = 1f }, ToValues = new { Alpha = 0f } };
            // Popping the menu waits for the sequence to complete, so the screen stays until the
            // fade-out has played.
            var tween = new TweenSequence { OnComplete = _ => Root.Instance.MenuStack.Pop() };
            foreach (var child in Children)
            {
                // The background is left out of the alpha fade because it fades through its
                // MaterialFade component instead.
                if (child != bg)
                {
                    tween.Add(new Tween(child, animTime, tweenProperties));
                }
            }
            var bgComp = bg.gameObject.GetComponent<Game.Components.MaterialFade>();
            var bgProp = new TweenProperties(new { Fade = 0f });
            // Fades the background material to 0 as part of the same sequence, so the pop also
            // waits for the background.
            tween.Add(new Tween(bgComp, animTime, bgProp));
            tween.Play();
        }

        private void StartShowAnim()
        {
            // Reverses the hide animation: every child except the background fades its Alpha from
            // 0 to 1.
            var tweenProperties = new TweenProperties { FromValues = new { Alpha = 0f }, ToValues = new { Alpha = 1f } };
            // This completion is the only place where the input disabled in OnAddedToStage is
            // turned back on.
            var tween = new TweenSequence { OnComplete = _ => FlashTools.DisableUiInput(false) };
            foreach (var child in Children)
            {
                if (child != bg)
                {
                    tween.Add(new Tween(child, animTime, tweenProperties));
                }
            }
            var bgComp = bg.gameObject.GetComponent<Game.Components.MaterialFade>();
            // Starts the background from a Fade of 0 so it darkens in from clear, matching the
            // value the hide animation leaves behind.
            bgComp.Fade = 0;
            var bgProp = new TweenProperties(new { Fade = 1f }, 0);
            tween.Add(new Tween(bgComp, animTime, bgProp));
            tween.Play();
        }
    }
}
