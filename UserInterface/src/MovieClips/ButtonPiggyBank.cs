/*
 * Drives a piggy bank button made of a 3D model loaded from a template, a countdown label and a
 * "full" tooltip. A frame handler copies the remaining time from PiggyBankManager into the timer;
 * once the event is no longer enabled, it raises ExpiredEvent and detaches itself. The animator
 * switches between idle, earn and shake-icon clips. PlayEarnAnimation waits two seconds before
 * playing the earn clip and goes back to idle on clipEnd, while ShowFull polls until that finishes
 * before showing the tooltip. A cancellation source is cancelled on removal from stage and
 * replaced on re-entry, which aborts a pending earn delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Game.Components;
using Game.Components.PiggyBank;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    [Aspect]
    public class ButtonPiggyBank : UIButton
    {
        public MovieClip bg;
        public MovieClip render;
        public UITimer timer;
        public ButtonPiggyBankTooltip full;

        private GameObject piggyObject;

        private EmbeddedAnimatorComponent animator;
        /// <summary>
        /// Set while the earn clip is pending or playing; ShowFull waits on it and
        /// PlayEarnAnimation ignores calls while it is set.
        /// </summary>
        private bool isEarnAnimationPlaying;
        public event Action ExpiredEvent;

        public const string PiggyIdleAnimName = "piggy_idle";
        public const string PiggyEarnAnimName = "piggy_event_icon";
        public const string PiggyShakeAnimName = "piggy_shake";
        public const string PiggyShakeIconAnimName = "piggy_shake_icon";
        
        /// <summary>
        /// Cancelled when the button leaves the stage, aborting the two-second earn delay.
        /// </summary>
        private CancellationTokenSource cts;

        public ButtonPiggyBank()
        {
            cts = new CancellationTokenSource();
            full.LabelID = "UI.PiggyBankFull";
            full.Visible = false;
            bg.GotoAndStop("normal");
            // The frame handler detaches itself off stage or once the event ends, so AddedToStage
            // subscribes it again.
            EnterFrame += ButtonPiggyBank_EnterFrame;
            AddedToStage += ButtonPiggyBank_AddedToStage;
            RemovedFromStage += ButtonPiggyBank_RemovedFromStage;
        }

        private void ButtonPiggyBank_AddedToStage(object sender, EventArgs e)
        {
            // A cancelled source can't be reused, so each new stage session gets a fresh one.
            if (cts.IsCancellationRequested)
                cts = new CancellationTokenSource();
            // Removing before adding keeps a single subscription.
            EnterFrame -= ButtonPiggyBank_EnterFrame;
            EnterFrame += ButtonPiggyBank_EnterFrame;
            UpdateRender();
        }
        
        private void ButtonPiggyBank_RemovedFromStage(object sender, EventArgs e)
        {
            cts?.Cancel();
        }

        private void ButtonPiggyBank_EnterFrame(object sender, EventArgs e)
        {
            // The handler detaches itself while off stage and relies on AddedToStage to
            // resubscribe it.
            if (Stage == null)
            {
                EnterFrame -= ButtonPiggyBank_EnterFrame;
                return;
            }

            var piggyBankManager = Root.GetGlobalComponent<PiggyBankManager>();

            if (piggyBankManager.IsEventEnabled)
            {
                timer.Label = Root.Instance.Localization.FormatDuration(piggyBankManager.TimeLeft);
            }
            else
            {
                // Raised once per subscription, because the handler detaches right after.
                ExpiredEvent?.Invoke();
                EnterFrame -= ButtonPiggyBank_EnterFrame;
            }
        }

        /// <summary>
        /// The template is loaded only when render has no second child or that child's root object
        /// is null or destroyed; otherwise the existing animator is reused. Either way the idle
        /// clip is then set.
        /// </summary>
        public void UpdateRender()
        {
            bool renderNotInitialized = true;
            if (render.NumChildren > 1)
            {
                var renderObject = render.GetChildAt(1) as BdaeDisplay;
                if (renderObject.RootObject != null)
                {
                    renderNotInitialized = renderObject.RootObject.Destroyed;
                }
            }

            if (renderNotInitialized)
            {
                piggyObject = FlashTools.LoadTemplate(render, "Templates/PiggyBank.tx");
                animator = piggyObject.GetChildByName("event_piggy_bank").GetComponent<EmbeddedAnimatorComponent>();
            }

            animator.CurrentClipName = PiggyIdleAnimName;
        }

        /// <summary>
        /// Polls once a second until any earn animation ends, then returns if the piggy object is
        /// gone.
        /// </summary>
        public async void ShowFull()
        {
            while (isEarnAnimationPlaying)
            {
                await Task.Delay(1000);
            }

            if (piggyObject.IsNullOrDisposed()) return;

            // The tooltip intro plays only once: alpha rises from 0 and scale from 0.4 to 1 with a
            // bounce ease. Later calls only restart the shake clip.
            if (!full.Visible)
            {
                bg.GotoAndStop("full");
                full.Visible = true;
                full.Alpha = 0;
                full.ScaleX = 0.4f;
                full.ScaleY = 0.4f;
                Tween.To(full, 850, new TweenProperties(new { Alpha = 1f }, 350));
                Tween.To(full, 850, new TweenProperties(new { ScaleX = 1f, ScaleY = 1f }, 350, Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut));
            }

            animator.CurrentClipName = PiggyShakeIconAnimName;
        }

        public async void PlayEarnAnimation()
        {
            if (!isEarnAnimationPlaying)
            {
                isEarnAnimationPlaying = true;

                try
                {
                    // Removal from stage makes this throw, and the catch clears the flag so a
                    // later call can play again.
                    await Task.Delay(2000, cts.Token);

                    // Catches a cancellation that arrives just as the delay completes.
                    cts?.Token.ThrowIfCancellationRequested();

                    animator.CurrentClipName = PiggyEarnAnimName;
                    // The clipEnd handler clears the flag and returns the model to idle.
                    animator.EventHandlers += EarnAnimator_EventHandlers;
                }
                catch (OperationCanceledException)
                {
                    isEarnAnimationPlaying = false;
                }
            }
        }

        /// <summary>
        /// Only clipEnd matters: it unsubscribes, restores idle and releases the wait in ShowFull.
        /// </summary>
        private void EarnAnimator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                animator.EventHandlers -= EarnAnimator_EventHandlers;
                animator.CurrentClipName = PiggyIdleAnimName;
                isEarnAnimationPlaying = false;
            }
        }
    }
}
