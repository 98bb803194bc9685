/*
 * Turns a button into a hold-to-confirm control: taps are swallowed until the touch has been held
 * for five seconds, while a white wedge filling a grey circle on the tick icon shows progress.
 * Setup runs once on the first AddedToStage. Each touch start hooks a per-frame update and a stage
 * touch-end handler, and a full hold unhooks them, brightens the tick and dispatches the button's
 * own tap.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using System;
using System.Linq;
using Ixtarex.Aspects;

namespace UserInterface.Components
{
    public class UIButtonConfirm : UIButton
    {
        public MovieClip iconConfirm;
        public MovieClip iconTick;
        float currentPercent;
        float radius;
        float circleMidX;
        float circleMidY;
        DateTimeOffset holdStartTime;

        public UIButtonConfirm()
            : base()
        {
            AddedToStage += UIButtonConfirm_AddedToStage;
        }

        private void UIButtonConfirm_AddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= UIButtonConfirm_AddedToStage;

            Colorize.SetSaturation(iconTick, 0.2f);
            currentPercent = 0;

            // The circle's geometry is derived from the tick icon's size and stays fixed after
            // this first stage add.
            radius = iconTick.Height * 0.75f;
            circleMidX = iconTick.Width * 0.05f;
            circleMidY = -iconTick.Height * 0.5f;
            iconTick.Graphics.EnableAntiAliasing = true;
            DrawCircle();

            CaptureTouchTap += UIButtonConfirm_CaptureTouchTap;
            TouchBegin += UIButtonConfirm_TouchBegin;
        }

        private void UIButtonConfirm_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            holdStartTime = DateTimeOffset.Now;
            EnterFrame += UIButtonConfirm_Holding;
            Stage.TouchEnd += UIButtonConfirm_HoldEnd;
        }

        void DrawCircle()
        {
            Graphics graphics = iconTick.Graphics;
            graphics.Clear();
            graphics.BeginFill(Color32.Gray);
            graphics.DrawCircle(circleMidX, circleMidY, radius);

            if (currentPercent > 0)
            {
                graphics.MoveTo(circleMidX, circleMidY);

                // Using sin for x and minus cos for y starts the wedge at the top of the circle
                // and sweeps it in one-degree steps; at 0.5 it spans 180 degrees.
                float angleMax = currentPercent * 360;

                graphics.BeginFill(Color32.White);
                graphics.LineStyle(Color32.Gray, 0);
                for(Angle angle = new Angle { Degrees = 0 }; angle.Degrees < angleMax; angle.Degrees++)
                {
                    graphics.LineTo(circleMidX + GameMath.Sin(angle) * radius, circleMidY - GameMath.Cos(angle) * radius);
                }
                graphics.LineTo(circleMidX, circleMidY);
            }

            graphics.EndFill();
        }

        private void UIButtonConfirm_CaptureTouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (currentPercent < 1)
            {
                // Taps reaching the button before a full hold stop here, so only the tap
                // dispatched on completion gets through.
                touchEvent.StopImmediatePropaggation();
            }
        }

        private void UIButtonConfirm_HoldEnd(object sender, TouchEventArgs touchEvent)
        {
            EnterFrame -= UIButtonConfirm_Holding;
            Stage.TouchEnd -= UIButtonConfirm_HoldEnd;

            // Releasing early resets progress and redraws an empty circle, while a completed hold
            // keeps its value.
            if (currentPercent < 1)
            {
                currentPercent = 0;
                DrawCircle();
            }
        }

        private void UIButtonConfirm_Holding(object sender, EventArgs e)
        {
            // After a completed hold the circle stays full and taps pass without a new hold.
            if (currentPercent >= 1)
            {
                UIButtonConfirm_HoldEnd(sender, null);
                return;
            }

            // Progress is the elapsed hold time over 5000 ms, capped at 1; after 2500 ms it is
            // 0.5.
            currentPercent = (float)Math.Min(DateTimeOffset.Now.Subtract(holdStartTime).TotalMilliseconds / 5000.0, 1.0);
            DrawCircle();

            if (currentPercent >= 1)
            {
                UIButtonConfirm_HoldEnd(sender, null);
                Colorize.SetSaturation(iconTick, 1);
                // This synthetic tap passes the capture check because progress is already 1.
                DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.Tap, true, true, 0, false, default(Vector2), default(Vector2)));
            }
        }
    }
}
