/*
 * A text-field tooltip with an optional action button. ShowTooltip sets the text and runs a
 * fade-in, hold and fade-out sequence kept in fadeTween. Either the end of that sequence or a tap
 * on the tooltip calls HideTooltip, which kills the sequence, hides the tooltip and button, and
 * drops the callback. SetupButton labels and shows the button and wires its tap to the stored
 * callback. The string constructor sets the label and schedules the object's removal rather than
 * using the fade.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface.Components;
using static Ixtarex.Engine.UI.Animation.TweenPresets;

namespace UserInterface.MovieClips {
    public class HelperTooltip : UITextField {
        [Fast] public MovieClip bg;
        [Fast] public UIButton btnAction;

        /// <summary>
        /// Kept so a new ShowTooltip or HideTooltip can kill a sequence that is still running.
        /// </summary>
        [Fast] private TweenSequence fadeTween;
        [Fast] private Action buttonCallback;

        public HelperTooltip() {
            MouseEnabled = MouseChildren = true;
            btnAction.Visible = false;
        }

        public HelperTooltip(string s, string buttonText = null, Action callback = null) {
            Label = s;

            Tween.DelayedCall(3000, FlashTools.KillDisplayObject, this);

            SetupButton(buttonText, callback);
        }

        private void BtnAction_TouchTap(object sender, TouchEventArgs touchEvent) {
            if (buttonCallback != null) {
                buttonCallback();
            }

            // Detaching after the first tap means later taps do nothing until SetupButton runs
            // again.
            btnAction.TouchTap -= BtnAction_TouchTap;
        }

        public void SetupButton(string buttonText = null, Action callback = null) {
            // Removing first keeps the handler from being attached twice when SetupButton is
            // called repeatedly.
            btnAction.TouchTap -= BtnAction_TouchTap;

            // A null buttonText hides the button but leaves any earlier buttonCallback in place.
            if (buttonText != null) {
                btnAction.Label = buttonText;
                btnAction.Visible = true;

                btnAction.TouchTap += BtnAction_TouchTap;

                buttonCallback = callback;
            }
            else {
                btnAction.Visible = false;
            }
        }

        public void ShowTooltip(string s, float hideTime = 0) {
            // Without this kill, an earlier sequence could finish and hide the newly shown text.
            if (fadeTween != null)
                fadeTween.Kill();

            Visible = true;
            Label = s;
            Alpha = 0;

            fadeTween = new TweenSequence(
                    FadeTo(50, 1, null), // Fade in
                    FadeTo(50, 0, 3000) // Display for 3s then fade out
                );

            fadeTween.OnComplete = HideOnFadeEnd;
            fadeTween.Play();

            TouchTap += HideOnTap;
        }

        private void HideOnFadeEnd(object obj) {
            // Both hide paths detach HideOnTap, so tapping an already hidden tooltip does nothing.
            TouchTap -= HideOnTap;

            HideTooltip();
        }

        private void HideOnTap(object sender, TouchEventArgs touchEvent) {
            TouchTap -= HideOnTap;

            HideTooltip();
        }

        public void HideTooltip() {
            if (fadeTween != null)
                fadeTween.Kill();

            Visible = false;
            btnAction.Visible = false;

            buttonCallback = null;
        }
    }
}
