/*
 * A clip-driven skill meter that eases its timeline frame toward a 0..1 value over one second and
 * raises OnFilled when it settles at full. Setting Value records the current frame as the start
 * point and hooks a per-frame handler, which unhooks itself when done. Each Advance redraws a
 * radial mask whose sweep follows the current frame. SetInitValue jumps to a frame without
 * animating, and ColorizeBar tints the fill clip.
 */
using System;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;

namespace UserInterface.MovieClips
{
    public class SkillBar : Control, IValueProvider<float>
    {        
        public MovieClip bg = null;
        public MovieClip fill = null;
        public MovieClip msk = null;
        public MovieClip iconSkill = null;
        
        public event EventHandler OnFilled;

        protected float _value = 0;
        float StartValue;

        Color32 FillColor = new Color32();

        Time StartTime;
        const int AnimationTime = 1000;

        public SkillBar()
        {
            Stop();
        }

        public float Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    // The animation starts from the frame being shown, so a change made
                    // mid-animation continues smoothly from where it is instead of restarting.
                    StartValue = (float)CurrentFrame;
                    _value = value;

                    TriggerChange(StartValue, _value);
                    StartTime = Root.Instance.TotalTime;

                    // Removing the handler before adding it keeps only one handler attached when
                    // Value changes repeatedly.
                    EnterFrame -= SkillBar_EnterFrame;
                    EnterFrame += SkillBar_EnterFrame;    
                   
                    // Any tint on the fill is cleared when the value changes, including the white
                    // tint applied at full.
                    Colorize.ClearColorTransform(fill);    
                }
            }
        }

        void SkillBar_EnterFrame (object sender, EventArgs e)
        {
            float progress = Math.Min(1.0f, ((Root.Instance.TotalTime - StartTime).Milliseconds / (float)AnimationTime));

            // The value is scaled to a frame number; 0.8 targets frame 80.
            int animTargetValue = (int)(_value * 100);

            // This eases from StartValue by the distance to the target; from frame 20 to 80 it
            // lands on 80 at progress 1. Max keeps the frame at least 1.
            int currentFrame = Math.Max(1, (int)Easing.Sine.EaseOut(progress, StartValue, animTargetValue - StartValue, 1));
            GotoAndStop(currentFrame);

            if (progress >= 1.0f)
            {
                EnterFrame -= SkillBar_EnterFrame;

                // Only an exact 1.0 counts as full, which whitens the fill and fires OnFilled.
                if (_value == 1.0f)
                {
                    Colorize.Tint (fill, Color32.White);

                    if (OnFilled != null)
                    {
                        OnFilled (this, EventArgs.Empty);
                    }
                }
            }            
        }

        public override void Advance (ref TimeSpan dt)
        {
            base.Advance (ref dt);

            float originalApi = 120;
            float startAngle = 180;
    
            // Frames 0..100 map to a sweep of 0..338 degrees, so frame 50 gives 169 degrees.
            float curAngle = (float)CurrentFrame * 338 / 100;
                
            msk.Graphics.Clear ();
            msk.Graphics.LineStyle (Color32.Gray, 0);
            msk.Graphics.BeginFill (Color32.Black);
                
            Angle ang = new Angle ();
            ang.Degrees = startAngle;
            // One vertex per degree is drawn at radius 120, going down from 180 degrees. At frame
            // 50 this traces 180 down to 12.
            while (ang.Degrees > (startAngle - curAngle))
            {
                msk.Graphics.LineTo (GameMath.Sin (ang) * originalApi, -GameMath.Cos (ang) * originalApi);
                ang.Degrees--;
            }

            msk.Graphics.LineTo (0, 0);
            Graphics.EndFill ();
            msk.Graphics.BeginFill (Color32.Blue);
            // A circle of radius 28 at (0, 106) is added to the mask after the swept wedge.
            msk.Graphics.DrawCircle (0, 106, 28); 
        }
        
        public void SetInitValue (float value)
        {
            _value = value;
            // Jumps straight to a frame without animating; the 0..1 value is scaled by 100 to a
            // frame number, as Value does.
            GotoAndStop ((int)(value * 100));
        }

        internal void SetSkillIcon (string skillName)
        {
            iconSkill.GotoAndStop (skillName);
        }

        public void ColorizeBar (Color32 color)
        {
            FillColor = color;
            Colorize.Tint (fill, color);
        }
    }
}
