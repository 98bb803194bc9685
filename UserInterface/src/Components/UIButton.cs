using Game;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.VSS;
using Manhattan;
using UserInterface.Screens;

namespace UserInterface.Components
{
    /// <summary>
    /// Button whose press, release and hover state is shared through one static pressed button, so
    /// only one button at a time runs its pressed or hover effect.
    /// </summary>
    public class UIButton : Button
    {
        /// <summary>
        /// Sound to be played when this button is tapped.
        /// </summary>
        public const string kDefaultTouchEndAudio = "sfx_ui_select";

        /// <summary>
        /// Sound to be played when the mouse(and thus hover over state) are entered this button.
        /// </summary>
        public const string kDefaultOverAudio = "sfx_ui_tab";

        /// <summary>
        /// The name of the sound to be played when hovering over this button.
        /// If empty nothing is played.
        /// </summary>
        public string OverEndAudio { get; set; } = kDefaultOverAudio;

        /// <summary>
        /// The name of the sound to be played when tapping this button.
        /// If empty nothing is played.
        /// </summary>
        public string TouchEndAudio { get; set; } = kDefaultTouchEndAudio;

        [Debug("Diagnostics")]
        public static bool ShowCurrentButton { get => showCurrentButton.Value; set => showCurrentButton.Value = value; }

        /// <summary>
        /// The button currently pressed or hovered; while set, other buttons ignore press and hover
        /// until it is cleared on release or hover end.
        /// </summary>
        static UIButton CurrentButtonPressed = null;
        bool enabled = true;

        /// <summary>
        /// Defines the Hover State state. (Only used on mac)
        /// </summary>
        bool afterHover = false;

        /// <summary>
        /// Records the initial Hover state.(Used for zooming effect)
        /// </summary>
        float InitialScaleX = 0f;

        /// <summary>
        /// Zero means no hover has been recorded yet; OnOut then keeps the current scale instead of
        /// shrinking to zero.
        /// </summary>
        float InitialScaleY = 0f;

        /// <summary>
        /// Gets or sets whether the Button is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                // Only a real change touches input flags and saturation, so setting the same value
                // twice does no extra work.
                if (enabled != value)
                {
                    enabled = value;
                    // Input is cut for the button and its children together, so a disabled button
                    // shows greyed out (saturation 0) and cannot be pressed.
                    base.MouseEnabled = base.MouseChildren = enabled;

                    if (enabled)
                    {
                        Colorize.SetSaturation(this, 1);
                    }
                    else
                    {
                        Colorize.SetSaturation(this, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Stage the release handler is attached to while the button is pressed.
        /// </summary>
        Stage MyStage;

        public UIButton()
        {
            // Stops on the first frame so no press or release animation plays until a touch starts
            // one.
            Stop();

            // Both animation segments stop at their last frame, leaving the button pressed or
            // released instead of looping.
            AddFrameScript("pressed_end", Ixtarex.Engine.UI.Flash.Display.MovieClip.StopScript);
            AddFrameScript("released_end", Ixtarex.Engine.UI.Flash.Display.MovieClip.StopScript);

            DisplayObject label = GetChildByName("tf");
            // Only text fields get centred alignment; any other child named "tf" is still used as
            // the label sprite.
            if (label as Textfield is Textfield tf)
            {
                tf.VAlign = TextFormatVAlign.Middle;
                tf.AntiSpillType = AntiSpillType.Middle;
            }

            LabelSprite = label;
        }

        protected override void OnOver(object sender, TouchEventArgs touchEvent)
        {
            //Hover 效果
            if(Ixtarex.Engine.PlatformInfo.CurrentPlatform != Ixtarex.Engine.PlatformInfo.PlatformType.macOS)
                return;

            // Another button already holds the shared pressed or hover slot, so this one does not
            // grow.
            if (CurrentButtonPressed != null)
                return;

            // Scale is recorded before enlarging so OnOut can restore it; a button at scale 1
            // grows to 1.1 on hover.
            base.OnOver(sender, touchEvent);

            //记录初始状态
            InitialScaleX =  ScaleX;
            InitialScaleY =  ScaleY;

            //增大Scale
            ScaleX += 0.1f;
            ScaleY += 0.1f;

            // Hover takes the shared slot, which blocks presses on other buttons until the pointer
            // leaves.
            CurrentButtonPressed = this;
            afterHover = true;

             //播放音效
            if (!string.IsNullOrEmpty(OverEndAudio))
            {
                Root.Instance.AudioGlobalActor?.StartAction(OverEndAudio);
                Root.GetGlobalComponent<AudioContextComponent>().Commit();
            }
        }

        protected override void OnOut(object sender, TouchEventArgs touchEvent)
        {
            //Hover 效果
            if (Ixtarex.Engine.PlatformInfo.CurrentPlatform != Ixtarex.Engine.PlatformInfo.PlatformType.macOS)
                return;

            // Nothing to undo when no button holds the slot and this one is not enlarged.
            if (CurrentButtonPressed == null && ScaleX <= InitialScaleX)
                return ;

            base.OnOut(sender, touchEvent);
            
            //恢复Scale
            ScaleX = InitialScaleX != 0? InitialScaleX : ScaleX;
            ScaleY = InitialScaleY != 0? InitialScaleY : ScaleY;
            
                // Only the button that took the slot by hovering frees it, so leaving a button
                // never clears another's press.
                if (afterHover)
                {
                    CurrentButtonPressed = null;
                    afterHover = false;
                }
        }

        protected override void OnPress(object sender, TouchEventArgs touchEvent)
        {
            // A second press is ignored while another button is pressed or hovered, which allows one
            // active touch at a time.
            if (CurrentButtonPressed != null && CurrentButtonPressed != this)
                return;

            base.OnPress(sender, touchEvent);

            // The slot is empty or already held by this button here, because of the early return above.
            CurrentButtonPressed?.GotoAndPlay("released");
            CurrentButtonPressed = this;
            afterHover = false;
            
            // The stage is kept so the release handler can be removed from the same stage even if
            // the button has left it by then.
            MyStage = Stage;

            if (MyStage != null)
            {
                // Release is caught on the whole stage so the button returns to released even when
                // the touch ends outside it.
                MyStage.CaptureTouchEnd += OnRelease;
            }

            GotoAndPlay("pressed");
        }

        protected override void OnRelease(object sender, TouchEventArgs touchEvent)
        {
            base.OnRelease(sender, touchEvent);

            if (MyStage != null)
            {
                // Detached first so a later touch end cannot call release again on this button.
                MyStage.CaptureTouchEnd -= OnRelease;
            }

            //Hover 效果
            if (Ixtarex.Engine.PlatformInfo.CurrentPlatform == Ixtarex.Engine.PlatformInfo.PlatformType.macOS)
                OnOut(sender, touchEvent);

            // Plays the release animation on whichever button holds the slot, then frees it for
            // the next press.
            CurrentButtonPressed?.GotoAndPlay("released");
            CurrentButtonPressed = null;
        }

        protected override void OnTap(object sender, TouchEventArgs touchEvent)
        {
            // The tap is logged to Crashlytics before the handler runs, so crash reports show the
            // last button tapped.
            FirebaseCrashlytics.Instance.Log("Button OnTap: " + Name);
            base.OnTap(sender, touchEvent);
            if (!string.IsNullOrEmpty(TouchEndAudio))
            {
                Root.Instance.AudioGlobalActor?.StartAction(TouchEndAudio);
                Root.GetGlobalComponent<AudioContextComponent>().Commit();
            }
        }

        static DebugStatusText showCurrentButton = new DebugStatusText("ShowCurrentButton", (tf) =>
                {
                    tf.Text = (CurrentButtonPressed?.Name ?? "-") + " (" + (CurrentButtonPressed?.Parent?.Name ?? "-") + ")";
                });

        /// <summary>
        /// Sets the text within this button.
        /// </summary>
        public override string Label
        {
            get
            {
                return base.Label;
            }
            set
            {
                base.Label = value;

                if (LabelSprite as UITextField is UITextField lbl)
                {
                    lbl.Label = value;
                }
            }
        }
        /// <summary>
        /// Forces the held button to release, freeing the shared slot; does nothing if no button is
        /// held.
        /// </summary>
        public static void ResetCurrentButton()
        {
            CurrentButtonPressed?.OnRelease(null, null);
        }
    }
}
