/*
 * A scroll-wheel integer picker built from three stacked clips that show the value below, at and
 * above the current one. Init sets the range and starting value and arms a tap that opens the
 * picker. Once open, a touch drag moves the clips through MoveLines, which changes currentValue
 * each time the centre clip leaves its resting bounds. Lifting the finger starts a per-tick coast
 * with decaying inertia that ends by snapping back to rest. A second tap closes the picker and
 * clamps the value. All handlers share currentValue, inertia, previousY and defaultLineBounds.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Logs;
namespace UserInterface.Components
{
    public class NumberPicker : Control
    {
        public MovieClip lineTop;
        public MovieClip lineCenter;
        public MovieClip lineBottom;

        /// <summary>
        /// int.MinValue marks "no value", which shows as empty text and is what GetValue returns
        /// until a value is picked.
        /// </summary>
        int currentValue = -1;
        int min;
        int max;

        float previousY;
        /// <summary>
        /// Resting bounds of the centre clip in this control's space; MoveLines needs it set, so
        /// the control must be on stage before use.
        /// </summary>
        Rectangle defaultLineBounds;

        /// <summary>
        /// Latest vertical drag delta in pixels, positive downward, reused by Instance_Tick as a
        /// per-tick velocity.
        /// </summary>
        float inertia;

        public NumberPicker() : base()
        {
            AddedToStage += NumberPicker_AddedToStage;
            RemovedFromStage += NumberPicker_RemovedFromStage;
        }

        void NumberPicker_AddedToStage(object sender, EventArgs e)
        {
            lineTop.Visible = lineBottom.Visible = false;
            defaultLineBounds = lineCenter.GetBounds(this);
        }

        void NumberPicker_RemovedFromStage(object sender, EventArgs e)
        {
            // These handlers sit on Stage, not on the control, so they must be removed here or
            // they stay attached.
            Stage.TouchMove -= NumberPicker_TouchMove;
            Stage.TouchEnd -= NumberPicker_TouchEnd;
        }

        public void Init(int min, int max, int def = int.MinValue)
        {
            this.min = min;
            this.max = max;

            // An out-of-range default falls back to "no value"; for example, Init(1, 10, 0) shows
            // a blank field.
            if (def < min || def > max)
                def = int.MinValue;
            currentValue = def;
            ((Textfield)lineCenter.GetChildByName("tf")).Text = def == int.MinValue ? "" : def.ToString();

            TouchTap += NumberPicker_OnOpen;
        }

        void NumberPicker_OnOpen(object sender, TouchEventArgs touchEvent)
        {
            TouchTap -= NumberPicker_OnOpen;
            TouchTap += NumberPicker_OnClose;
            TouchBegin += NumberPicker_TouchBegin;
            // The first open with no value starts at min.
            if (currentValue == int.MinValue)
            {
                currentValue = min;
            }
            lineTop.Visible = lineBottom.Visible = true;

            RefreshValues();
        }

        void RefreshValues()
        {
            // A neighbour clip is hidden past the range ends, though its text is still set.
            lineTop.Visible = currentValue - 1 >= min;
            ((Textfield)lineTop.GetChildByName("tf")).Text = (currentValue - 1).ToString();
            ((Textfield)lineCenter.GetChildByName("tf")).Text = currentValue.ToString();
            lineBottom.Visible = currentValue + 1 <= max;
            ((Textfield)lineBottom.GetChildByName("tf")).Text = (currentValue + 1).ToString();
        }

        void NumberPicker_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            // Removed so only one drag runs at a time and re-added in TouchEnd; stopping the tick
            // lets a new drag cut a coast short.
            TouchBegin -= NumberPicker_TouchBegin;
            // Move and end are taken from Stage so the drag continues when the finger leaves the
            // control.
            Stage.TouchMove += NumberPicker_TouchMove;
            Stage.TouchEnd += NumberPicker_TouchEnd;
            Ticker.Instance.Tick -= Instance_Tick;
            previousY = touchEvent.StagePos.Y;
        }
        void NumberPicker_TouchMove(object sender, TouchEventArgs touchEvent)
        {
            inertia = touchEvent.StagePos.Y - previousY;
            MoveLines(inertia);
            previousY = touchEvent.StagePos.Y;
        }

        /// <summary>
        /// Shifts all clips, then steps the value when the centre clip fully leaves its rest bounds
        /// and recurses to pull it back one line. For example, with rest top 100, height 40 and
        /// delta -50, the bottom is at 90, below 100, so the value rises and the clips move +40 to
        /// 90–130. Large deltas step several values through repeated recursion.
        /// </summary>
        void MoveLines(float delta)
        {
            lineTop.Y += delta;
            lineCenter.Y += delta;
            lineBottom.Y += delta;
            Rectangle centerBounds = lineCenter.GetBounds(this);
            if (centerBounds.Bottom < defaultLineBounds.Top)
            {
                if (currentValue == max)
                {
                    // At max, the clips are pulled back so the bottom meets the rest top, which
                    // ends the recursion.
                    MoveLines(defaultLineBounds.Top - centerBounds.Bottom);
                }
                else
                {
                    ++currentValue;
                    RefreshValues();
                    MoveLines(defaultLineBounds.Height);
                }
            }
            else if (centerBounds.Top > defaultLineBounds.Bottom)
            {
                if (currentValue == min)
                {
                    MoveLines(defaultLineBounds.Bottom - centerBounds.Top);
                }
                else
                {
                    --currentValue;
                    RefreshValues();
                    MoveLines(-defaultLineBounds.Height);
                }
            }
        }

        void NumberPicker_TouchEnd(object sender, TouchEventArgs touchEvent)
        {
            Stage.TouchMove -= NumberPicker_TouchMove;
            Stage.TouchEnd -= NumberPicker_TouchEnd;
            TouchBegin += NumberPicker_TouchBegin;
            Ticker.Instance.Tick += Instance_Tick;
        }

        void Instance_Tick(object sender, EventArgs e)
        {
            // Above 4 px per tick the coast continues and decays by 10% each tick; a starting
            // inertia of 20 moves on 16 ticks.
            if (Math.Abs(inertia) > 4)
            {
                MoveLines(inertia);
                inertia *= 0.9f;
            }
            else
            {
                Rectangle centerBounds = lineCenter.GetBounds(this);
                // At a range end, a clip displaced past rest and still moving outward is reversed
                // at 3 px per tick so it drifts back.
                if (currentValue == min && centerBounds.Top > defaultLineBounds.Top && inertia > 0)
                {
                    inertia = -3;
                }
                else if (currentValue == max && centerBounds.Top < defaultLineBounds.Top && inertia < 0)
                {
                    inertia = 3;
                }
                // Within 4 px of rest, the clips snap exactly into place and the tick stops;
                // otherwise they keep drifting at the current small inertia.
                if (Math.Abs(defaultLineBounds.Top - centerBounds.Top) < 4)
                {
                    MoveLines(defaultLineBounds.Top - centerBounds.Top);
                    Ticker.Instance.Tick -= Instance_Tick;
                }
                else
                {
                    MoveLines(inertia);
                }
            }
        }

        void NumberPicker_OnClose(object sender, TouchEventArgs touchEvent)
        {
            TouchTap -= NumberPicker_OnClose;
            TouchTap += NumberPicker_OnOpen;
            TouchBegin -= NumberPicker_TouchBegin;
            Stage.TouchMove -= NumberPicker_TouchMove;
            Stage.TouchEnd -= NumberPicker_TouchEnd;
            Rectangle centerBounds = lineCenter.GetBounds(this);
            if (centerBounds.Top > 0 && currentValue < max)
            {
                --currentValue;
            }
            else if (centerBounds.Bottom < 0 && currentValue > min)
            {
                ++currentValue;
            }
            // Clamping keeps the adjustments above inside [min, max].
            if (currentValue < min)
                currentValue = min;
            if (currentValue > max)
                currentValue = max;
            RefreshValues();
            // centerBounds was measured before RefreshValues, so this returns the centre clip to
            // its resting top.
            MoveLines(defaultLineBounds.Top - centerBounds.Top);
            lineTop.Visible = lineBottom.Visible = false;
        }

        public int GetValue()
        {
            return currentValue;
        }
    }
}
