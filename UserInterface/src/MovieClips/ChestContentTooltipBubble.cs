/*
 * Shows a popup bubble with up to six chest rewards, each an icon with an amount. When built with
 * a reward list, it fills itself the first time it is added to the stage, then scales and fades
 * in, waits, scales and fades out, and removes and disposes itself. The show tween, the delayed
 * call and the hide tween all share one cancellation token, and leaving the stage invokes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Layout;

using Game.Utils;
using UserInterface.Components;
using Game.DataTables;
using Game.Rewards;

namespace UserInterface.MovieClips
{
    /// <summary>
    /// One reward slot inside the bubble. The bubble finds slots by the names "item_0" and up.
    /// </summary>
    public class ChestContentTooltipBubbleItem : Ixtarex.Engine.UI.Controls.Control
    {
        public Ixtarex.Engine.UI.Flash.Display.MovieClip icon;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textAmount;
    }

    public class ChestContentTooltipBubble : Ixtarex.Engine.UI.Controls.Control
    {
        /// <summary>
        /// Both durations use the same units as the Tween.To duration and are used for the show
        /// tween, the wait and the hide tween.
        /// </summary>
        const float AnimTime = 200f;
        const float DelayTime = 3000f;

        /// <summary>
        /// Shared by whichever show tween, delayed call or hide tween is pending.
        /// </summary>
        private Ixtarex.Engine.UI.Animation.TweenCancellationToken cancellationToken = null;
        /// <summary>
        /// Rewards handed to the constructor, held until the first AddedToStage.
        /// </summary>
        private List<QuantifiedReward> quantifiedRewards = null;

        /// <summary>
        /// This constructor subscribes to no stage events, so the owner must call Init and
        /// StartShowAnimation itself.
        /// </summary>
        public ChestContentTooltipBubble()
        {
        }

        public ChestContentTooltipBubble(List<QuantifiedReward> quantifiedRewards, float X = 0.0f, float Y = 0.0f)
        {
            AddedToStage += ChestContentTooltipBubble_AddedToStage;
            this.quantifiedRewards = quantifiedRewards;
            this.X = X;
            this.Y = Y;
        }

        public void Init(List<QuantifiedReward> quantifiedRewards)
        {
            // The frame index is the shown count minus one: 8 rewards are capped to 6 and give
            // frame 5, and 3 rewards give frame 2.
            int rewardsCount = Math.Min(6, quantifiedRewards.Count);
            GotoAndStop(rewardsCount - 1);

            for (int i = 0; i < rewardsCount; i++)
            {
                var rewardInfo = quantifiedRewards[i];

                ChestContentTooltipBubbleItem item = GetChildByName($"item_{i}") as ChestContentTooltipBubbleItem;
                item.textAmount.AntiSpillType = AntiSpillType.CutText;
                // Amounts are cut rather than left to spill outside the slot.
                item.textAmount.SetQuantifiedRewardAmount(rewardInfo);
                FlashTools.ShowReward(rewardInfo.Reward, item.icon);
            }
        }

        void ChestContentTooltipBubble_AddedToStage(object sender, System.EventArgs e)
        {        
            if (quantifiedRewards != null)
            {
                Init(quantifiedRewards);
                // Cleared so that adding the bubble to the stage again doesn't refill it.
                quantifiedRewards = null;
            }

            // Passes true, so a bubble that shows itself this way also removes and disposes itself
            // after hiding.
            StartShowAnimation(true);
            // Subscribed here and unsubscribed in the handler, so each stage addition pairs with
            // one removal.
            RemovedFromStage += ChestContentTooltipBubble_RemovedFromStage;
        }

        private void ChestContentTooltipBubble_RemovedFromStage(object sender, EventArgs e)
        {
            // Invoking the shared token, as StartHideAnimation also does, cuts off the pending
            // show, wait or hide when the bubble leaves the stage.
            cancellationToken?.Invoke(false);
            RemovedFromStage -= ChestContentTooltipBubble_RemovedFromStage;
        }

        public void StartShowAnimation(bool DestroyAfterHideBool)
        {
            // A fresh token for every show. An older token is replaced here without being invoked.
            cancellationToken = new Ixtarex.Engine.UI.Animation.TweenCancellationToken();
            Ixtarex.Engine.UI.Animation.Tween.To(this, AnimTime, new Ixtarex.Engine.UI.Animation.TweenProperties
            {
                FromValues = new {scaleX = 0.5f, scaleY = 0.5f, alpha = 0f },
                ToValues = new {scaleX = 1.0f, scaleY = 1.0f, alpha = 1f },
                OnComplete = (_) =>
                {
                    // The same token is passed on, so invoking it also stops the wait before the
                    // hide.
                    Ixtarex.Engine.UI.Animation.Tween.DelayedCall(DelayTime, StartHideAnimation, DestroyAfterHideBool, cancellationToken);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Takes object because DelayedCall passes its argument as object. The value must be a
        /// bool, or the cast in OnComplete throws.
        /// </summary>
        public void StartHideAnimation(object DestroyAfterHideBool)
        {
            cancellationToken?.Invoke(false);
            // Invokes the old token, then makes a new one, so a direct call replaces any pending
            // show or wait.
            cancellationToken = new Ixtarex.Engine.UI.Animation.TweenCancellationToken();
            Ixtarex.Engine.UI.Animation.Tween.To(this, AnimTime, new Ixtarex.Engine.UI.Animation.TweenProperties
            {
                FromValues = new {scaleX = 1.0f, scaleY = 1.0f, alpha = 1f },
                ToValues =new {scaleX = 0.5f, scaleY = 0.5f, alpha = 0f },
                OnComplete = (_) =>
                {
                    if ((bool) DestroyAfterHideBool)
                    {
                        // Without the flag, the bubble stays in place at half scale and fully
                        // transparent.
                        Parent?.RemoveChild(this);
                        Dispose();
                    }
                }
            }, cancellationToken);
        }
    }
}
