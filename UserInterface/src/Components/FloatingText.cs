/*
 * Shows a text label at a stage point and shifts it sideways to stay inside the viewport. It then
 * fades the label in, drifts it 100 units up and fades it out, and finally removes and disposes
 * it. Init starts three tweens at once, and the end of the move tween triggers the cleanup.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Util;
using UserInterface.MovieClips;

namespace UserInterface.Components
{
    public class FloatingText : UITextField
    {
        /// <summary>
        /// Lifetime of the label; the fade-out starts after animTime - fadeTime = 2250.
        /// </summary>
        const float animTime = 2500;
        const float fadeTime = 250;

        public void Init(Vector2 stagePosition, string text)
        {
            MouseChildren = MouseEnabled = false;
            Label = text;

            X = stagePosition.X;

            // Bounds are measured after Label and X are set, so they cover the new text at its new
            // position.
            var textBounds = GetBounds(Root.Instance.Stage);
            if (textBounds.Right > Root.Instance.LocalViewport.Width)
            {
                // Example: a right edge of 1100 on a viewport 1024 wide moves X left by 76.
                X -= textBounds.Right - Root.Instance.LocalViewport.Width;
            }
            else if (textBounds.Left < 0)
            {
                X -= textBounds.Left;
            }

            Y = stagePosition.Y;

            Alpha = 0f;

            TweenProperties appear = new TweenProperties(new { Alpha = 1f }, 0, Easing.Cubic.EaseIn);
            Tween.To(this, fadeTime, appear);

            TweenProperties fade = new TweenProperties(new { Alpha = 0f }, (uint)(animTime - fadeTime), Easing.Cubic.EaseIn);
            fade.FromValues = new { Alpha = 1f };
            Tween.To(this, fadeTime, fade);

            TweenProperties move = new TweenProperties(new { Y = stagePosition.Y - 100 })
            {
                Ease = Easing.Linear.EaseNone
            };
            move.OnComplete += DestroyFloatingText;
            // Passing the instance lets the static handler find which label to remove.
            move.OnCompleteParam = this;
            Tween.To(this, animTime, move);
        }

        static void DestroyFloatingText(object obj)
        {
            FloatingText me = obj as FloatingText;
            me.Parent.RemoveChild(me);
            me.Dispose();
        }
    }
}
