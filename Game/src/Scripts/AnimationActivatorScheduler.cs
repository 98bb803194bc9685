/*
 * Runs a start, idle, end animation cycle through an AnimationActivator, reusing the one on the
 * same object or adding and configuring a new one. The start clip is triggered after start-up.
 * Whenever the activator switches to idle, an end clip is scheduled IdleDuration later through a
 * DelayedAction. Since the end clip returns to idle again, the end clip repeats after every
 * further idle period.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Scripts
{
    [ComponentAttribute("Scripts/AnimationActivatorScheduler", false)]
    [FastAccessMapAttribute]
    public class AnimationActivatorScheduler
        : Component,
          IFastAccess
    {
        public string StartClipName { get; set; } = null;
        public string IdleClipName { get; set; } = null;
        public bool IdleLoop { get; set; } = true;
        public string EndClipName { get; set; } = null;

        public string StartClipKey { get; set; } = "start";
        public string EndClipKey { get; set; } = "end";

        public Time IdleDuration { get; set; }

        AnimationActivator animationActivator = null;

        protected override void OnCreate() {
            InitAnimationActivator();
        }

        public override void OnPostStart() {
            PlayStartClip();
        }

        public override void OnDeactivate() {
            // Removes every DelayedAction on the object, including ones added by other components,
            // so a pending end clip cannot fire while deactivated.
            GameObject.RemoveComponents<DelayedAction>();
        }

        protected override void OnDestroy() {
            if (animationActivator != null) {
                animationActivator.OnPlayIdleClip -= SchedulePlayEndClip;
            }
        }

        public void PlayStartClip() {
            animationActivator.TriggerEvent(StartClipKey);
        }

        public void PlayEndClip() {
            animationActivator.TriggerEvent(EndClipKey);
        }

        private void InitAnimationActivator() {
            // An existing activator keeps its own table and settings; the clip names here are used
            // only when a new one is built.
            animationActivator = GameObject.GetComponent<AnimationActivator>() ??
                                 BuildAnimationActivator();
            animationActivator.OnPlayIdleClip += SchedulePlayEndClip;
        }

        private AnimationActivator BuildAnimationActivator() {
            var animationActivatorComponent = GameObject.AddComponent<AnimationActivator>();

            animationActivatorComponent.IdleClipName = IdleClipName;
            animationActivatorComponent.IdleLoop = IdleLoop;
            // Kept off so idle does not play before the start clip; the start clip is triggered in
            // OnPostStart instead.
            animationActivatorComponent.PlayIdleClipOnStart = false;
            // The initializer calls Add, so equal StartClipKey and EndClipKey throw; a null
            // StartClipName makes the start event end at once and go straight to idle.
            animationActivatorComponent.ActivationTable = new Dictionary<string, string> {
                { StartClipKey, StartClipName },
                { EndClipKey, EndClipName }
            };

            return animationActivatorComponent;
        }

        private void SchedulePlayEndClip() {
            // Called every time idle begins, so each idle period schedules its own end clip.
            DelayedAction.AddComponent(
                GameObject,
                IdleDuration,
                PlayEndClip);
        }
    }
}
