/*
 * Plays a one-shot white glow behind a display container's contents. The caller configures it in a
 * builder chain (On, then optionally WithDelay and WithDuration), then calls Play. Play draws a
 * filled circle, adds it to the parent, and tweens it to transparent and slightly larger. When the
 * tween finishes, Play detaches and disposes the circle, so nothing stays on the parent.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using System.Threading.Tasks;
using UserInterface.Utils;

namespace UserInterface
{
    public class GlowEffect
    {
        public Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer Parent { get; }
        /// <summary>
        /// Defaults apply when the builder methods are skipped: a 50 ms wait before the tween
        /// starts and a 500 ms tween.
        /// </summary>
        public Time Delay { get; private set; } = Time.FromMilliseconds(50f);
        public Time Duration { get; private set; } = Time.FromMilliseconds(500f);

        public GlowEffect(DisplayObjectContainer parent)
        {
            Parent = parent;
        }

        public static GlowEffect On(DisplayObjectContainer parent) => new GlowEffect(parent);

        /// <summary>
        /// Mutates and returns the same instance, so calls can be chained after On.
        /// </summary>
        public GlowEffect WithDelay(Time delay)
        {
            Delay = delay;
            return this;
        }

        public GlowEffect WithDuration(Time duration)
        {
            Duration = duration;
            return this;
        }

        public async Task Play()
        {
            // The radius is half the parent's width, so the circle spans the parent's full width.
            // For example, a 200-wide parent gives radius 100, which grows to an apparent radius
            // of 125 at scale 1.25.
            var fx = DrawEffect(Parent.Width / 2);
            Parent.AddChild(fx);

            // The delay goes into the tween properties and the duration into Tween.To. Alpha falls
            // to 0 while both scales rise to 1.25 on a cubic ease-out.
            var tp = new TweenProperties(
                toValues: new
                {
                    alpha = 0f,
                    scaleX = 1.25f,
                    scaleY = 1.25f
                },
                Delay.Milliseconds,
                Easing.Cubic.EaseOut);

            // Awaiting completion keeps the circle alive for the whole animation; removing it any
            // earlier would cut the glow short.
            await Tween.To(fx, Duration.Milliseconds, tp).WhenComplete();

            Parent.RemoveChild(fx);
            fx.Dispose();
        }

        /// <summary>
        /// Draws a circle centred on the sprite's own origin, so it appears centred on the parent's
        /// local origin.
        /// </summary>
        private static Sprite DrawEffect(float radius)
        {
            var effect = new Sprite();
            effect.Graphics.BeginFill(0xFFFFFFu);
            effect.Graphics.DrawCircle(0.0f, 0.0f, radius);

            return effect;
        }
    }
}
