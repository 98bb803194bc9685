/*
 * A control whose handle slides along a background and reports its place as a percentage from 0 to
 * 100. bg and handle must be assigned before Init, which positions the handle and starts listening
 * for touches on it. A touch subscribes stage move and end handlers, and each move clamps the
 * handle to bg, recalculates the percentage and invokes the callback.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Components
{
	public class Slider : Control
	{
		public Sprite bg = null;
		public Sprite handle = null;
		bool vertical;
		float percent;

		public float Percentage => percent;

		public Slider()
		{
			RemovedFromStage += Slider_RemovedFromStage;
		}

		void Slider_RemovedFromStage(object sender, EventArgs e)
		{
			// Detaches the stage handlers so a drag still in progress does not outlive the slider.
			Stage.TouchMove -= Handle_TouchMove;
			Stage.TouchEnd -= Handle_TouchEnd;
		}

		public void Init(bool vertical, float startPercent = 0)
		{
			this.vertical = vertical;
			percent = startPercent;
			if (vertical)
			{
				// Vertical sliders count up from the bottom: with bottom 200, height 200 and 25%,
				// the handle sits at Y 150.
				handle.Y = (bg.LocalBounds.Bottom) - (bg.Height * (percent / 100));
			}
			else
			{
				handle.X = (bg.LocalBounds.Left) + (bg.Width * (percent / 100));
			}
			handle.TouchBegin += Handle_TouchBegin;
		}

		void Handle_TouchBegin(object sender, TouchEventArgs touchEvent)
		{
			Stage.TouchMove += Handle_TouchMove;
			Stage.TouchEnd += Handle_TouchEnd;
		}

		void Handle_TouchEnd(object sender, TouchEventArgs touchEvent)
		{
			Stage.TouchMove -= Handle_TouchMove;
			Stage.TouchEnd -= Handle_TouchEnd;
		}

		void Handle_TouchMove(object sender, TouchEventArgs touchEvent)
		{
			Vector2 localTouchPos = GlobalToLocal(touchEvent.GlobalPos);
			if (vertical)
			{
				handle.Y = GameMath.Clamp(localTouchPos.Y, bg.LocalBounds.Top, bg.LocalBounds.Bottom);
				// Inverse of the Init formula, so a handle at the bottom gives 0 and at the top
				// gives 100.
				percent = ((bg.LocalBounds.Bottom - handle.Y) / bg.Height) * 100;
			}
			else
			{
				handle.X = GameMath.Clamp(localTouchPos.X, bg.LocalBounds.Left, bg.LocalBounds.Right);
				percent = ((handle.X - bg.LocalBounds.Left) / bg.Width) * 100;
			}
			touchEvent.StopImmediatePropaggation();
			OnSliderPercentageChanged?.Invoke(percent);
		}
		/// <summary>
		/// Called with the new percentage on every move, but not by Init.
		/// </summary>
		public Action<float> OnSliderPercentageChanged;
	}
}
