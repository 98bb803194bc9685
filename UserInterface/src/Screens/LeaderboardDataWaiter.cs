/*
 * Shows a leaderboard-empty screen with an animated crab while it fetches the event's leaderboard
 * data, and moves on to the full Leaderboard screen if data arrives. The show animation runs
 * first, and its completion callback OnEnd starts a single request. If the result is not empty,
 * the menu stack switches to a Leaderboard built from it; otherwise this screen stays up until
 * closed. The crab template loads on its own async path and then loops its clips on each clipEnd
 * event. Removal from stage cancels the shared token, so a response that arrives after closing is
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Leaderboard;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Components;

namespace UserInterface.Screens {
    public class LeaderboardDataWaiter : UIMenu {
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public MovieClip render;
        public UIButton btnRetry;
        public UIButton btnClose;

        private List<DisplayObject> topObjects;
        private List<DisplayObject> bottomObjects;
        private List<GameObject> fadeObjects;

        private int currentCrabAnimationClipIndex;
        /// <summary>
        /// The crab plays these clips in a loop, starting at index 0: idle, idle, idle_random_2,
        /// then back to idle.
        /// </summary>
        private string[] crabAnimationClips = new string[3] {"idle", "idle", "idle_random_2"};
        private EmbeddedAnimatorComponent crabAnimator;
        private TriggerPowerUpLeaderboardEvent leaderboardEvent;
        /// <summary>
        /// Created in the constructor and cancelled on removal; TryRefreshLeaderboard checks it
        /// before and after its await.
        /// </summary>
        private CancellationTokenSource cancellationSource;

        public LeaderboardDataWaiter(TriggerPowerUpLeaderboardEvent leaderboardEvent) {
            this.leaderboardEvent = leaderboardEvent;
            cancellationSource = new CancellationTokenSource();
        }

        protected override void OnAddedToStage(object sender, EventArgs e) {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Center, 0f);
            btnRetry.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.CenterRange, 228f);
            // Runs the layout once now so textDesc is centred before any real resize event.
            OnResize(sender, e);

            MovieClips.Topbar.Instance.Hide(true);

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.LeaderboardEmptyTitle");
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.LeaderboardEmptyDesc");

            btnClose.Visible = true;
            // Nothing here subscribes to btnRetry, so Close is the only action on this screen.
            btnRetry.Visible = false;

            btnClose.TouchTap += BtnClose_TouchTap;

            topObjects = new List<DisplayObject> { textTitle, render };
            bottomObjects = new List<DisplayObject> { textDesc, btnRetry, btnClose };
            fadeObjects = new List<GameObject> { bg.gameObject };

            // OnEnd runs once the show animation finishes, so the fetch starts only after the
            // screen is fully shown.
            FlashTools.StartShowAnimation(topObjects, bottomObjects, OnEnd, fadeObjects);

            // Runs alongside the show animation; crabAnimator stays null until the template loads,
            // hence the null check on removal.
            LoadCrabToRender(render).FireAndForgetTask();
        }

        private void OnEnd() {
            // Exceptions are caught inside TryRefreshLeaderboard.
            TryRefreshLeaderboard().FireAndForgetTask();
        }

        private async Task LoadCrabToRender(MovieClip render) {
            GameObject go = await FlashTools.LoadTemplateAsync(render, "Templates/UIParticles/CrabNoWifi.tx", 30f);

            crabAnimator = go.GetComponent<EmbeddedAnimatorComponent>();
            crabAnimator.EventHandlers += CrabAnimator_EventHandlers;
        }

        private async Task TryRefreshLeaderboard() {
            try {
                LeaderboardComponent leaderboard = Root.GetGlobalComponent<LeaderboardComponent>();
                // If GetRewarding returns another type, rewarding is null, the access below
                // throws, and the catch handles it.
                LeaderboardRewarding rewarding = leaderboardEvent.GetRewarding() as LeaderboardRewarding;
                
                // Close is disabled while the request is in flight and enabled again only after it
                // returns; if it throws, the catch below enables Close.
                btnClose.MouseEnabled = false;
                cancellationSource.Token.ThrowIfCancellationRequested();

                LeaderboardData leaderboardData = await leaderboard.GetLeaderboardData(rewarding.LeaderboardName, rewarding.LeaderboardOrder);

                btnClose.MouseEnabled = true;
                // If the screen was removed during the await, this throws
                // OperationCanceledException, so no screen switch happens after closing.
                cancellationSource.Token.ThrowIfCancellationRequested();

                // Empty data leaves this screen in place with its empty-leaderboard texts.
                if (!leaderboardData.IsEmpty()) {
                    Leaderboard screen = new Leaderboard(leaderboardData, leaderboardEvent);
                    Root.Instance.MenuStack.Switch(screen);
                }
            } catch (Exception) {
                // Cancellation and request failures both end here and only re-enable Close.
                btnClose.MouseEnabled = true;
            }
        }

        private void CrabAnimator_EventHandlers(object sender, AnimatorEventArgs e) {
            if (e.Name == "clipEnd") {
                // For example, index 2 becomes (2 + 1) % 3 = 0, so after idle_random_2 the crab
                // returns to idle.
                currentCrabAnimationClipIndex = (currentCrabAnimationClipIndex + 1) % crabAnimationClips.Length;
                crabAnimator.CurrentClipName = crabAnimationClips[currentCrabAnimationClipIndex];
            }
        }

        protected override void OnResize(object sender, EventArgs e) {
            base.OnResize(sender, e);

            FlashTools.VerticalCenterDisplayObject(textDesc, render, btnRetry);
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent) {
            Close();
        }

        private void Close() {
            // The menu is removed only after the hide animation completes, and that removal
            // triggers OnRemovedFromStage.
            FlashTools.StartHideAnimation(topObjects, bottomObjects, () => Root.Instance.MenuStack.Remove(this), fadeObjects);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e) {
            base.OnRemovedFromStage(sender, e);

            if (crabAnimator != null)
            {
                crabAnimator.EventHandlers -= CrabAnimator_EventHandlers;
            }

            // Cancelling here makes a pending TryRefreshLeaderboard stop at its next token check.
            cancellationSource?.Cancel();
        }

        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
