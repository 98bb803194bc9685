/*
 * A skill meter that eases its timeline frame toward a 0..1 value over one second and shows a
 * particle clip while it moves. Setting Value starts the animation from the current frame. The
 * per-frame handler hides the particle and unhooks itself at the end, and raises OnFilled when the
 * value is full. This version draws no mask and applies no tint of its own on full.
 */
using System;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class SkillBarOriginal : Control, IValueProvider<float>
    {        
        public MovieClip bg = null;
        public MovieClip fill = null;
        public MovieClip particle = null;

        public event EventHandler OnFilled;

        protected float _value = 0;
        float StartValue;
        
        Color32 FillColor = new Color32();
        
        Time StartTime;
        const int AnimationTime = 1000;
        
        public SkillBarOriginal()
        {
            // The particle stays hidden until a value change starts an animation.
            particle.Visible = false;
            Stop();
        }
        
        public float Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    // Starting from the shown frame lets a new value interrupt an animation
                    // without a jump.
                    StartValue = (float)CurrentFrame;
                    _value = value;
                    
                    TriggerChange(StartValue, _value);
                    StartTime = Root.Instance.TotalTime;
                    
                    EnterFrame -= SkillBar_EnterFrame;
                    EnterFrame += SkillBar_EnterFrame;    

                    // The particle is visible only during an animation and is hidden again when
                    // progress reaches 1.
                    particle.Visible = true;
                }
            }
        }
        
        void SkillBar_EnterFrame (object sender, EventArgs e)
        {
            float progress = Math.Min(1.0f, ((Root.Instance.TotalTime - StartTime).Milliseconds / (float)AnimationTime));
            
            // A value of 0.5 targets frame 50, and Max below keeps the frame at least 1.
            int animTargetValue = (int)(_value * 100);

            int currentFrame = Math.Max(1, (int)Easing.Sine.EaseOut(progress, StartValue, animTargetValue - StartValue, 1));
            GotoAndStop(currentFrame);
            
            if (progress >= 1.0f)
            {
                EnterFrame -= SkillBar_EnterFrame;

                particle.Visible = false;

                // OnFilled fires only when the animation settles at exactly 1.0.
                if (_value == 1.0f)
                {
                    if (OnFilled != null)
                    {
                        OnFilled (this, EventArgs.Empty);
                    }

                }
            }            
        }
        
        public void SetInitValue (float value)
        {
            _value = value;
            // Sets the frame immediately with no easing, scaling the value to a frame number
            // as Value does.
            GotoAndStop (Math.Max(1, (int)(value * 100)));
        }
        public void ColorizeBar (Color32 color)
        {
            FillColor = color;
            Colorize.Tint (fill, color);
        }
    }
}
