/*
 * Chest icon clip that plays labelled timeline animations and reports when each one finishes. Each
 * play method jumps to a label ending in _start and hooks the per-frame handler. When the current
 * label ends in _end, that handler unhooks itself, stops the clip and raises OnAnimationEnded.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
    public class IconChestMilestoneEvent : MovieClip
	{
        public Action OnAnimationEnded;

        public IconChestMilestoneEvent()
        {
            Stop();
        }

        public void PlayBounce()
        {
            GotoAndPlay("bounce_start");
            // Removing before adding keeps a single subscription when a play method is called
            // again before the previous animation has ended.
            EnterFrame -= IconChestMilestoneEvent_EnterFrame;
            EnterFrame += IconChestMilestoneEvent_EnterFrame;
        }

        public void ShowCompleted()
        {
            GotoAndStop("completed_end");
        }

        public void PlayCompleted()
        {
            GotoAndPlay("completed_start");
            EnterFrame -= IconChestMilestoneEvent_EnterFrame;
            EnterFrame += IconChestMilestoneEvent_EnterFrame;
        }

        public void PlaySwitch()
        {
            GotoAndPlay("switch_start");
            EnterFrame -= IconChestMilestoneEvent_EnterFrame;
            EnterFrame += IconChestMilestoneEvent_EnterFrame;
        }

        private void IconChestMilestoneEvent_EnterFrame(object sender, EventArgs e)
        {
            if (CurrentFrameLabel != null && CurrentFrameLabel.EndsWith("_end"))
            {
                EnterFrame -= IconChestMilestoneEvent_EnterFrame;
                Stop();
                OnAnimationEnded?.Invoke();
            }
        }
    }
}
