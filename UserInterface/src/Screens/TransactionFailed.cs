/*
 * Error dialog shown after a failed transaction: an upper-cased title from the message, a
 * description holding the localized error code, an animated crab template and an OK button. When
 * staged, it lays itself out and starts loading the crab asynchronously under a cancellation
 * token. It then plays a show animation that wires up the OK tap only once it finishes. OK plays
 * the hide animation with UI input disabled, then removes the screen. Removal from the stage
 * cancels any pending load and unhooks the crab's animator events.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Utils;
using UserInterface.Screens;
using Ixtarex.Util;
using System.Collections.Generic;
using Ixtarex.Aspects;
using JetBrains.Annotations;

namespace UserInterface.Screens
{
    [PublicAPI]
    public class TransactionFailed : UIMenu
    {
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public MovieClip render;
        public UIButton btnOk;

        /// <summary>
        /// The same lists are passed to both the show and the hide animation, so they cover the
        /// same objects.
        /// </summary>
        private List<DisplayObject> topObjects;
        private List<DisplayObject> bottomObjects;
        private List<DisplayObject> buttonObjects;
        private List<GameObject>    fadeObjects;

        private EmbeddedAnimatorComponent crabAnimator;
        /// <summary>
        /// Looping playlist of clip names; the index moves to the next entry each time a clip ends.
        /// </summary>
        private string[] crabAnimationClips;
        private int currentCrabAnimationClipIndex;

        private CancellationTokenSource cts;

        public TransactionFailed(string message, string code)
        {
            // The error code is formatted into the localized "UI.ErrorCode" string rather than
            // shown raw.
            string errorCode = Root.Instance.Localization.FormatString((LocId)"UI.ErrorCode", code);
            textTitle.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.BALANCED;
            textTitle.HtmlText = FlashTools.ToUppercase(message);
            textDesc.HtmlText = errorCode;
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.MIDDLE, 0);
            btnOk.Anchor(VerticalAnchor.BOTTOM, 228f);
            // Called directly so the description and the render are positioned at once, not only
            // on a later resize.
            OnResize(sender, e);
            
            Topbar.Instance.Hide(true);

            // Created before loading starts, so OnRemovedFromStage can cancel a load still in
            // flight.
            cts = new CancellationTokenSource();
            // Not awaited: the show animation below starts while the crab template is still
            // loading.
            LoadCharacter().FireAndForgetTask();

            btnOk.LabelID = "UI.OK";

            topObjects      = new List<DisplayObject> { textTitle, textDesc, render };
            bottomObjects   = new List<DisplayObject>();
            buttonObjects   = new List<DisplayObject> { btnOk };
            fadeObjects     = new List<GameObject> { bg.gameObject };

            // The OK handler is attached only in the completion callback, so taps during the show
            // animation have no effect.
            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                btnOk.TouchTap += BtnOk_TouchTap;
            });
        }

        private async Task LoadCharacter()
        {
            GameObject go = await FlashTools.LoadTemplateAsync(render, "Templates/UIParticles/CrabNoReward.tx", 30, false, 0, 0, cts.Token);
            // A null result leaves crabAnimator null and nothing hooked, which is why
            // OnRemovedFromStage checks it.
            if (go != null)
            {
                crabAnimator = go.GetComponent<EmbeddedAnimatorComponent>();
                crabAnimationClips = new[] { "idle", "idle", "idle_random_2" };
                crabAnimator.EventHandlers += CrabAnimator_EventHandlers;
            }
        }

        private void BtnOk_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input is disabled under this screen's Name for the whole hide animation and
            // re-enabled in the callback just before removal.
            FlashTools.DisableUiInput(true, Name);
            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                FlashTools.DisableUiInput(false, Name);
                Root.Instance.MenuStack.Remove(this);
            });
        }

        private void CrabAnimator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                // Starting from index 0, the first clipEnd selects "idle" (index 1), the next
                // "idle_random_2" (index 2), then it wraps to index 0, so the random idle plays
                // once every three clips.
                currentCrabAnimationClipIndex = (currentCrabAnimationClipIndex + 1) % crabAnimationClips.Length;
                crabAnimator.CurrentClipName = crabAnimationClips[currentCrabAnimationClipIndex];
            }
        }

        protected override void OnResize(object sender, System.EventArgs e)
        {
            base.OnResize(sender, e);
            // Puts the description directly under the title's actual text height, so a multi-line
            // title pushes it down before the render is centred between description and button.
            textDesc.Y = textTitle.Y + textTitle.TextHeight;
            FlashTools.VerticalCenterDisplayObject(render, textDesc, btnOk);
        }

        protected override void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            cts.Cancel();
            if(crabAnimator != null)
            {
                crabAnimator.EventHandlers -= CrabAnimator_EventHandlers;
            }
        }

        /// <summary>
        /// The back key maps to the OK button, so it dismisses the dialog the same way a tap does.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnOk;
    }
}
