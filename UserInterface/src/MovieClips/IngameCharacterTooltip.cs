/*
 * Tooltip control that grows in from (0.4, 0.4, 0) with a cubic ease-out when it is added to the
 * stage. On Hide it tweens back to those values and then detaches itself from its parent.
 */
using Game.Characters;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using System;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class IngameCharacterTooltip : Control
	{
        public MovieClip bubble;
		public UITextField textDesc;

		public IngameCharacterTooltip()
		{
            AddedToStage += IngameCharacterTooltip_AddedToStage;
        }

        private void IngameCharacterTooltip_AddedToStage(object sender, EventArgs e)
        {
            // This handler is never removed, so the intro tween runs every time the tooltip is
            // added to the stage.
            TweenProperties tp = new TweenProperties((0.4f, 0.4f, 0f));
            tp.Ease = Cubic.EaseOut;
            Tween.From(this, 250f, tp);
        }

        public override void Hide()
        {
            base.Hide();
            Tween.To(this, 250f, new TweenProperties((0.4f, 0.4f, 0f))
            {
                Ease = Cubic.EaseOut,
                OnCompleteParam = this,
                OnComplete = (x) =>
                {
                    Parent?.RemoveChild(this);
                }
            });
        }
    }
}
