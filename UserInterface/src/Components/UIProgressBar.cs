/*
 * Animates a bar's fill from its current value to a newly set target by widening a mask over the
 * fill clip on each engine tick. Setting Value records the start point and time and subscribes to
 * the ticker. The tick handler interpolates CurrentValue, resizes the mask, fades an optional
 * particle along the fill edge, and unsubscribes once the target is reached. SetInitValue jumps
 * straight to a value without animating.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using System;
namespace UserInterface.Components
{
    public class UIProgressBar : Control, IValueProvider<float>
	{
        protected float StartTime;

		public MovieClip bg = null;
		public MovieClip fill = null;
		public MovieClip msk = null;
		public MovieClip particle = null;

        public float FillDuration = 500f;
        public float CurrentValue { get; protected set; } = 0f;

        protected bool Animating = false;
        protected float _value = 0f;
        protected float StartValue = 0f;
        private Color32 FillColor = new Color32(0, 0, 0, 0);
        protected string FillAudioStart = null;
        protected string FillAudioStop = null;

        public UIProgressBar() : base()
		{
			if (particle != null)
			{
				particle.Alpha = 0;
			}

			this.RemovedFromStage += UIProgressBar_RemovedFromStage;
		}

		private void UIProgressBar_RemovedFromStage(object sender, EventArgs e)
		{
			Ticker.Instance.Tick -= UIProgressBarTick;
		}

        /// <summary>
        /// Snaps all three values without animating and aligns the mask's left edge with the fill's
        /// left bounds, the only place the mask is positioned.
        /// </summary>
        public void SetInitValue(float value)
        {
            StartValue = _value = CurrentValue = value;

            msk.X = fill.GetBounds(this).Left;
            SetFillPercent(CurrentValue);
        }

        private void SetFillPercent(float percent)
        {
            // The lower clamp keeps the mask above zero width: percent 0 gives 0.0001 ×
            // fill.Width, and anything above 1 gives the full fill width.
            msk.Width = GameMath.Clamp(percent, 0.0001f, 1) * fill.Width;
        }

        public float Value
		{
			get
			{
				return _value;
			}
			set
			{
                PlayFillAudio(FillAudioStart);

                // Removing before adding keeps repeated sets from stacking duplicate tick
                // handlers.
                Ticker.Instance.Tick -= UIProgressBarTick;
				Ticker.Instance.Tick += UIProgressBarTick;

                Animating = true;
                // Starting from CurrentValue rather than the old target lets a new value interrupt
                // a running animation without a jump.
                StartValue = CurrentValue;
                _value = value;

                StartTime = Root.Instance.TotalTime.Milliseconds;

				TriggerChange(CurrentValue, _value);
			}
		}
		
        private void UIProgressBarTick(object sender, EventArgs e)
		{
            // Fraction of FillDuration elapsed, capped at 1. After 250 ms with the default 500 it
            // is 0.5, and the particle alpha sin(0.5π) peaks at 1, falling to 0 at both ends.
            float diff = (float)Math.Min(1f, (Root.Instance.TotalTime.Milliseconds - StartTime) / FillDuration);
			float alpha = (float)Math.Sin(diff * Math.PI);

			if (particle != null)
            {
				particle.Alpha = alpha;
                particle.X = msk.X + msk.Width;
			}

            CurrentValue = GameMath.Lerp(StartValue, Value, diff);

            SetFillPercent(CurrentValue);

            if (_value.Equals(CurrentValue))
            {
                PlayFillAudio(FillAudioStop);
                Ticker.Instance.Tick -= UIProgressBarTick;
                Animating = false;
            }

            // Applies only after ColorizeBar sets a non-transparent colour, lightening the fill
            // toward white by at most half.
            if (FillColor.A != 0)
            {
            	alpha = GameMath.Min(0.5f, alpha);
            
                Color32 doTint = new Color32(
                    (byte)GameMath.Lerp(FillColor.R, 255, alpha), 
                    (byte)GameMath.Lerp(FillColor.G, 255, alpha),
                    (byte)GameMath.Lerp(FillColor.B, 255, alpha),
                    (byte)255);

                Colorize.Tint(fill, doTint);
            }
		}

        public void ColorizeBar(Color32 color)
        {
            FillColor = color;
            Colorize.Tint(fill, color);
        }

        void PlayFillAudio(string sound)
        {
            if (!string.IsNullOrEmpty(sound))
            {
                Root.Instance.AudioGlobalActor?.StartAction(sound);
            }
        }
    }
}
