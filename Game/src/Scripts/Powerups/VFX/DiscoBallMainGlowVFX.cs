using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.ComponentModel;
using Time = Ixtarex.Engine.Time;

namespace Game.Scripts.Powerups.VFX
{
    /// <summary>
    /// Plays a disco ball's main glow through three clips: a one-shot "start", a looping "idle" and
    /// a one-shot "end". Init records the start time and plays "start", and that clip's clipEnd
    /// switches to "idle". OnUpdate switches to "end" once the time left until fxActivatedAt +
    /// totalCollectionDelay is at most ToGlowEndStateBeforeCollectionOver. The "end" clip's clipEnd
    /// unsubscribes and destroys the object. MainGlowAnimator must be assigned before Init is
    /// called.
    /// </summary>
    public class DiscoBallMainGlowVFX : Component
    {
        [Description("Start the main glow's end animation before the target's collection with this amount.")]
        public Time ToGlowEndStateBeforeCollectionOver { get; set; } = Time.FromSeconds(0f);
        public EmbeddedAnimatorComponent MainGlowAnimator { get; set; }

        private bool fxTimerActive = false;
        private Time fxActivatedAt;
        private Time totalCollectionDelay;

        public void Init(Time totalCollectionDelay)
        {
            fxTimerActive = true;
            fxActivatedAt = World.TotalTime;
            MainGlowAnimator.GameObject.Enabled = true;
            MainGlowAnimator.EventHandlers += MainGlowAnimator_EventHandlers;
            MainGlowAnimator.CurrentClipName = "start";
            MainGlowAnimator.Time = 0f;
            MainGlowAnimator.Loop = false;
            this.totalCollectionDelay = totalCollectionDelay;
        }

        public override void OnUpdate()
        {
            if (fxTimerActive)
            {
                // With a 2 s delay and a 0.3 s lead, "end" starts 1.7 s after Init; with the
                // default lead of 0, it starts right at the delay.
                if (fxActivatedAt + totalCollectionDelay - World.TotalTime <= ToGlowEndStateBeforeCollectionOver)
                {
                    MainGlowAnimator.CurrentClipName = "end";
                    MainGlowAnimator.Time = 0f;
                    MainGlowAnimator.Loop = false;
                    // Clearing the flag makes the switch to "end" happen only once.
                    fxTimerActive = false;
                }
            }
        }

        private void MainGlowAnimator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                if (MainGlowAnimator.CurrentClipName == "start")
                {
                    MainGlowAnimator.CurrentClipName = "idle";
                    MainGlowAnimator.Time = 0f;
                    MainGlowAnimator.Loop = true;
                }
                else if (MainGlowAnimator.CurrentClipName == "end")
                {
                    // Unsubscribing before Destroy keeps this handler from running on the
                    // destroyed object.
                    MainGlowAnimator.EventHandlers -= MainGlowAnimator_EventHandlers;
                    GameObject.Destroy();
                }
            }
        }
    }
}
