/*
 * Shows a full-screen out-of-action-points menu with a localized title, two description texts, a
 * picture with a star and an arrow, and Play and Close buttons. OnAddedToStage lays these out and
 * hides buttons for tutorial use or when no level is playable. It then runs StartShowAnimation,
 * which blocks UI input until the intro tweens finish and then starts a repeating pulse on Play.
 * Close removes the button listeners, runs a staggered fade-out and pops the menu stack. Play
 * redirects to the level intro, and completed OutOfLives or IAP redirections switch to those
 * screens.
 */
using Game;
using Game.Levels;
using UserInterface.Components;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Redirections;

namespace UserInterface.Screens
{
    public class OutOfActionPoints : UIMenu
    {
        /// <summary>
        /// Declares no members of its own; it only gives this screen a distinct Redirection
        /// subtype.
        /// </summary>
        public class Redirection : UserInterface.Redirections.Redirection
        {
        }

        /// <summary>
        /// These start as null, but OnAddedToStage dereferences every one of them, so they must be
        /// assigned before the screen reaches the stage.
        /// </summary>
        public TemplateBg bg = null;
        public Textfield textOutOfActionPoints = null;
        public Textfield textLeft = null;
        public Textfield textRight = null;
        public UIButton btnClose = null;
        public UIButton btnPlay = null;
        public MovieClip picture = null;
        public MovieClip arrow = null;
        public MovieClip star = null;
        public override InteractiveObject BackKeyHandler => btnClose;

        /// <summary>
        /// Chooses the title key, moves the content up under the title and hides both buttons.
        /// </summary>
        private bool isTutorial = false;

        public OutOfActionPoints(bool isTutorial = false)
        {
            this.isTutorial = isTutorial;
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            // Keeps Play a fixed 228 units above the bottom edge.
            btnPlay.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.Bottom, 228);
            btnPlay.LabelID = "UI.Play";

            // Pushes the title below the notch; the tutorial branch later overwrites this Y.
            textOutOfActionPoints.Y += Root.topNotchSize;
            textOutOfActionPoints.AntiSpillType = AntiSpillType.UseViewport;
            textOutOfActionPoints.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(isTutorial ? "Tutorial.OutOfActionPointsTitle" : "UI.OutOfActionPoints"));
            textLeft.HtmlText = Root.Instance.Localization.FormatString("UI.OutOfActionPointsDesc");
            textRight.HtmlText = Root.Instance.Localization.FormatString("UI.OutOfActionPointsDesc2");

            btnClose.TouchTap += BtnClose_TouchTap;
            btnPlay.TouchTap += BtnPlay_TouchTap;

            HAnchor = HorizontalAnchor.Center;

            FlashTools.CenterPivot(textOutOfActionPoints);
            FlashTools.CenterPivot(textLeft);
            FlashTools.CenterPivot(textRight);

            // Worked example: viewport height 1920, picture height 400 and textLeft height 100
            // give (1920 - 400) / 2 + 100 = 860 for picture and star.
            star.Y = picture.Y = (Root.Instance.LocalViewport.Height - picture.Height) / 2 + textLeft.Height;
            // Continuing the example, the arrow sits at 860 - 156 = 704.
            arrow.Y = star.Y - 156;
            // Both texts go just below the picture's vertical midpoint, at 860 + 200 + 16 = 1076
            // in the example.
            textLeft.Y = textRight.Y = picture.Y + picture.Height / 2 + 16;

            if (isTutorial)
            {
                textOutOfActionPoints.Y = 16 + Root.topNotchSize;
                var displayObjects = new DisplayObject[] { textLeft, textRight, picture, arrow, star };
                // The offset places picture.Y at the title's bottom plus 32 plus half the picture
                // height. With title Y 16, text height 60 and the numbers above: 16 + 60 + 32 -
                // 860 + 200 = -552, so the picture moves to 308.
                float offset = textOutOfActionPoints.Y + textOutOfActionPoints.TextHeight + 32 - picture.Y + picture.Height / 2;
                foreach (var displayObject in displayObjects)
                {
                    displayObject.Y += offset;
                }

                btnPlay.Visible = false;
                btnClose.Visible = false;
            }

            // A missing LevelManager counts the same as having no playable level, so Play is
            // hidden in both cases.
            if (!(Root.GetGlobalComponent<LevelManager>()?.HasPlayableLevel() ?? false))
            {
                btnPlay.Visible = false;
            }

            StartShowAnimation();

            // Registers handlers that run when an OutOfLives or IAP redirection completes.
            RedirectionHandler.SetComplete<OutOfLives.Redirection>(HandleOutOfLivesRedirection);
            RedirectionHandler.SetComplete<IAP.Redirection>(HandleIAPRedirection);
        }

        private async void HandleOutOfLivesRedirection(OutOfLives.Redirection obj)
        {
            // Opens OutOfLives as if from the main menu, passing on the life type carried by the
            // redirection.
            await FlashTools.SwitchScreenWithBlurAsync(new OutOfLives(OutOfLives.OpenLocation.MainMenu, obj.LifeType));
        }

        private async void HandleIAPRedirection(IAP.Redirection obj)
        {
            await FlashTools.SwitchScreenWithBlurAsync(new IAP());
        }

        /// <summary>
        /// The tweens below take each element's current X or Y as the end value, so this must run
        /// after the layout in OnAddedToStage. Input stays disabled until the sequence completes.
        /// </summary>
        private void StartShowAnimation()
        {
            FlashTools.DisableUiInput(true);
            foreach (DisplayObject displayObject in this.Children)
            {
                // Every child except the background starts invisible and is faded in by the
                // sequence.
                if (displayObject != bg)
                    displayObject.Alpha = 0f;
            }

            var bgFade = bg.gameObject.GetComponent<Game.Components.MaterialFade>();
            bgFade.Fade = 0f;

            TweenSequence tweenSequence = new TweenSequence();
            tweenSequence.Add(new Tween(bgFade, 250, new TweenProperties(new { Alpha = 1f })));
            tweenSequence.Add(
                new Tween(
                    textOutOfActionPoints, 
                    150, 
                    new TweenProperties(new { Alpha = 1f, Y = textOutOfActionPoints.Y }, 150, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)
                    {
                        // The title drops in from 200 units above its laid-out position.
                        FromValues = new { Alpha = 0f, Y = textOutOfActionPoints.Y-200f }
                    }));

            tweenSequence.Add(new Tween(star, 300f, new TweenProperties(new { Alpha = 1f, X = star.X }, 150f, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)
            {
                // The star slides in from 80% of the viewport width, starting partly visible at
                // alpha 0.4.
                FromValues = new { Alpha = 0.4f, X = Root.Instance.LocalViewport.Width * 0.8f }
            }));

            tweenSequence.Add(new Tween(picture, 200, new TweenProperties(new { Alpha = 1f, X = picture.X }, 150, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)
            {
                FromValues = new { Alpha = 0f, X = picture.X - 400f }
            }));

            tweenSequence.Add(new Tween(textLeft, 200, new TweenProperties(new { Alpha = 1f, X = textLeft.X }, 150, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)
            {
                FromValues = new { Alpha = 0f, X = textLeft.X - 200f }
            }));

            tweenSequence.Add(new Tween(textRight, 200, new TweenProperties(new { Alpha = 1f, X = textRight.X }, 150, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)
            {
                FromValues = new { Alpha = 0f, X = textRight.X + 200f }
            }));

            // Both buttons grow from 40% scale with a bounce ease, even when they are hidden.
            tweenSequence.Add(new Tween(btnPlay, 300, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, 350, Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut)
            {
                FromValues = new { Alpha = 0f, ScaleX = 0.4f, ScaleY = 0.4f }
            }));

            tweenSequence.Add(new Tween(btnClose, 300, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, 450, Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut)
            {
                FromValues = new { Alpha = 0f, ScaleX = 0.4f, ScaleY = 0.4f }
            }));

            tweenSequence.Add(new Tween(arrow, 150f, new TweenProperties(new { Alpha = 1f }, 400, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut)));

            // Input comes back only when the whole sequence ends, and the idle pulse starts half a
            // second later.
            tweenSequence.OnComplete = (object _) =>
            {
                Tween.DelayedCall(500f, IdleAnim);
                FlashTools.DisableUiInput(false);
            };
            tweenSequence.Play();
        }

        /// <summary>
        /// Runs as a self-rescheduling loop every 2.5 seconds. The Stage check ends it once the
        /// screen has left the stage.
        /// </summary>
        private void IdleAnim(object sender)
        {
            if (Stage != null)
            {
                // Scales Play up to 110% over 200 ms, while the second tween bounces it back to
                // full size over 600 ms.
                new Tween(btnPlay, 200f, new TweenProperties { FromValues = new { ScaleX = 1f, ScaleY = 1f }, ToValues = new { ScaleX = 1.1f, ScaleY = 1.1f }, Ease = Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut }).Play();
                new Tween(btnPlay, 600f, new TweenProperties { FromValues = new { ScaleX = 1.1f, ScaleY = 1.1f }, ToValues = new { ScaleX = 1f, ScaleY = 1f }, Ease = Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut }).Play(-200);
                Tween.DelayedCall(2500f, IdleAnim);
            }
        }

        protected override void OnResize(object sender, System.EventArgs e)
        {
            base.OnResize(sender, e);
            // Re-centres the menu horizontally after each resize.
            Anchor(HorizontalAnchor.Center, 0f);
        }
        
        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Listeners are removed first so that a second tap cannot start another close or a
            // redirect during the fade-out.
            RemoveButtonListeners();
            Close();
        }

        private void Close()
        {
            // Blocks input for the fade-out; the menu stack pop follows when the sequence
            // completes.
            FlashTools.DisableUiInput(true);

            StartHideAnimation();
        }

        private void StartHideAnimation()
        {
            var duration = 100;
            // Delay grows by this amount between element groups, giving a staggered fade-out.
            float timeOffset = 25;


            var bgFade = bg.gameObject.GetComponent<Game.Components.MaterialFade>();
            var tweenProperties = new TweenProperties()
            {
                ToValues = new { Alpha = 0f },
                Delay = 0,
                Ease = Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut
            };
            TweenSequence tweenSequence = new TweenSequence();
            tweenSequence.Add(new Tween(textOutOfActionPoints, duration, tweenProperties));
            tweenSequence.Add(new Tween(star, duration, tweenProperties));
            tweenSequence.Add(new Tween(picture, duration, tweenProperties));
            tweenSequence.Add(new Tween(arrow, duration, tweenProperties));

            // The shared TweenProperties object is mutated here, so each later Add sees the raised
            // Delay value.
            tweenProperties.Delay += timeOffset;
            tweenSequence.Add(new Tween(textLeft, duration, tweenProperties));
            tweenSequence.Add(new Tween(textRight, duration, tweenProperties));

            tweenProperties.Delay += timeOffset;
            tweenSequence.Add(new Tween(btnPlay, duration, tweenProperties));
            
            tweenProperties.Delay += timeOffset;
            tweenSequence.Add(new Tween(btnClose, duration, tweenProperties));
            
            // The background gets its own properties but takes the last Delay value, 75 after
            // three bumps of 25.
            tweenSequence.Add(new Tween(bgFade, duration, new TweenProperties() { ToValues = new { Alpha = 0f }, Delay = tweenProperties.Delay}));

            tweenSequence.OnComplete = (object _) => 
            {
                // The screen only leaves the menu stack once every fade has finished.
                Root.Instance.MenuStack.Pop();
            };
            tweenSequence.Play();
        }

        private void BtnPlay_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Listeners are removed first so that Close cannot also fire while the redirect is in
            // progress.
            RemoveButtonListeners();
            Redirect(new LevelIntro.Redirection());
        }

        /// <summary>
        /// Both buttons are unsubscribed together, so the first tap on either one ends all button
        /// handling on this screen.
        /// </summary>
        private void RemoveButtonListeners()
        {
            btnClose.TouchTap -= BtnClose_TouchTap;
            btnPlay.TouchTap -= BtnPlay_TouchTap;
        }
    }
}
