/*
 * Shows a no-internet notice with an animated crab, a retry button and a close button, over a
 * darkened background. The constructor picks the text keys, which buttons are enabled, and an
 * optional TaskCompletionSource that receives true once the handler's success callback runs, or
 * false when the user closes. Retry disables the buttons and hands control to NoInternetHandler.
 * Its callbacks either close the screen or show the close button when exit is available.
 * EnableNoInternetPhase lets outside code swap the description and re-enable the buttons. The crab
 * cycles through a fixed clip list on each clipEnd event, and that subscription is dropped on
 * removal.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FlashText = Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace UserInterface.Screens
{
    public class PostProgressNoInternet : UIMenu, IFastAccess
    {
        /// <summary>
        /// Played in a loop in this order, so the random clip comes after two idle clips.
        /// </summary>
        string[] crabAnimationClips = new[] { "idle", "idle", "idle_random_2" };
        string descId = "UI.PostProgressNoInternetDesc";
        string titleId = "UI.PostProgressNoInternetTitle";
        bool enableRetryButton = true;
        public event Action OnBeforeStartedHandlingNoInternet;
        public TemplateBg bg;
        public FlashText.Textfield textTitle;
        public FlashText.Textfield textDesc;
        public MovieClip render;
        public UIButton btnRetry;
        public UIButton btnClose;

        List<DisplayObject> topObjects;
        List<DisplayObject> bottomObjects;
        List<GameObject> fadeObjects;

        EmbeddedAnimatorComponent crabAnimator;

        /// <summary>
        /// Left false by the parameterless constructor, which also leaves tcs null.
        /// </summary>
        bool enableCloseButton;

        int currentCrabAnimationClipIndex = 0;
        /// <summary>
        /// TrySetResult is used on both paths, so whichever of success or close happens first
        /// decides the result.
        /// </summary>
        System.Threading.Tasks.TaskCompletionSource<bool> tcs;

        public PostProgressNoInternet() { }

        public PostProgressNoInternet(string descId, string titleId = "UI.PostProgressNoInternetTitle",
            bool enableCloseButton = true, bool enableRetryButton = true, System.Threading.Tasks.TaskCompletionSource<bool> tcs = null)
        {
            this.IsKeepingBelowVisible = true;
            this.descId = descId;
            this.titleId = titleId;
            this.enableCloseButton = enableCloseButton;
            this.enableRetryButton = enableRetryButton;
            this.tcs = tcs;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Center, 0);
            btnRetry.Anchor(VerticalAnchor.Bottom, 228f);

            OnResize(sender, e);

            MovieClips.Topbar.Instance.Hide(true);

            textTitle.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.Auto;
            textDesc.VAlign = TextFormatVAlign.Middle;
            textTitle.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString(titleId));
            textDesc.HtmlText = Root.Instance.Localization.FormatString(descId);
            btnRetry.LabelID = "UI.Retry";
            btnRetry.Visible = this.enableRetryButton;
            btnRetry.TouchTap += BtnRetry_TouchTap;
            // The close button starts hidden regardless of enableCloseButton. It appears only
            // through EnableNoInternetPhase or the handler callback, and then only when
            // NoInternetHandler.IsExitAvailable is true.
            btnClose.Visible = false;
            btnClose.TouchTap += BtnClose_TouchTap;
            btnClose.Enabled = enableCloseButton;

            // Centering is repeated after the texts and button visibility have been set.
            FlashTools.VerticalCenterDisplayObject(textDesc, render, btnRetry);

            topObjects = new List<DisplayObject> { textTitle, render };
            bottomObjects = new List<DisplayObject> { textDesc, btnRetry, btnClose };
            fadeObjects = new List<GameObject> { bg.gameObject };

            FlashTools.StartShowAnimation(topObjects, bottomObjects, null, fadeObjects);

            // crabAnimator stays null until this load finishes, which is why removal checks it
            // before unsubscribing.
            MoreAsync.FireAndForgetTask(LoadCrabToRender(render));
        }

        async Task LoadCrabToRender(MovieClip render)
        {
            string crabTemplateName = "Templates/UIParticles/CrabNoWifi.tx";
            var go = await FlashTools.LoadTemplateAsync(render, crabTemplateName, 30);
            crabAnimator = go.GetComponent<EmbeddedAnimatorComponent>();
            crabAnimator.EventHandlers += CrabAnimator_EventHandlers;
        }

        public void EnableNoInternetPhase(string descID)
        {
            textDesc.HtmlText = Root.Instance.Localization.FormatString(descID);
            btnRetry.Enabled = true;
            // Retry and close are enabled, but close is shown only if the handler reports that
            // exit is possible.
            btnClose.Visible = NoInternetHandler.IsExitAvailable;
            btnClose.Enabled = true;
        }

        void CrabAnimator_EventHandlers(object sender, Ixtarex.Engine.AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                // With three clips the index goes 0 to 1, 1 to 2, and 2 back to 0, giving idle,
                // idle, idle_random_2, then idle again.
                currentCrabAnimationClipIndex = ++currentCrabAnimationClipIndex % crabAnimationClips.Length;
                crabAnimator.CurrentClipName = crabAnimationClips[currentCrabAnimationClipIndex];
            }
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            FlashTools.VerticalCenterDisplayObject(textDesc, render, btnRetry);
        }

        void BtnRetry_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            HandleWithNoInternetHandler();
        }

        void HandleWithNoInternetHandler()
        {
            btnRetry.Enabled = false;
            btnClose.Visible = false;

            // If handling is already running, no second run starts. Subscribers are told instead,
            // and both buttons stay disabled.
            if (NoInternetHandler.HandlingInProgress)
            {
                OnBeforeStartedHandlingNoInternet?.Invoke();
                return;
            }

            var tokenSource = new System.Threading.CancellationTokenSource();
            // The first callback closes the screen and completes tcs with true. The second shows
            // the close button again when exit is available.
            MoreAsync.FireAndForgetTask(NoInternetHandler.HandleNoInternet(() =>
            {
                Close();
                tcs?.TrySetResult(true);
            }, () => {
                btnClose.Visible = NoInternetHandler.IsExitAvailable;
            }, null, tokenSource.Token));
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
            // If the source was already completed, this call leaves it unchanged.
            tcs?.TrySetResult(false);
        }

        /// <summary>
        /// Removes this particular instance from the menu stack once the hide animation ends,
        /// rather than popping whatever is on top.
        /// </summary>
        void Close()
        {
            FlashTools.StartHideAnimation(
                topObjects, bottomObjects,
                () => {
                    (Root.Instance.MenuStack as ViewsStack<Menu>).Remove(this);
                },
                fadeObjects);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // Removal can happen before the crab template has loaded, when there is nothing to
            // unsubscribe.
            if (crabAnimator != null)
            {
                crabAnimator.EventHandlers -= CrabAnimator_EventHandlers;
            }
        }
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
