/*
 * Maps named events to animation clips and plays them on the first EmbeddedAnimatorComponent found
 * on MeshObject, which defaults to this component's own object at start. TriggerEvent looks the
 * event up in ActivationTable, subscribes to the animator's events and sets the clip without
 * looping. When the animator reports "clipEnd", the idle clip is played if enabled, the
 * subscription is dropped and OnClipEnd is raised. OnPlayIdleClip and OnTriggerEvent let other
 * components react to those two steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Scripts
{
    [ComponentAttribute("Scripts/AnimationActivator", false)]
    [FastAccessMapAttribute]
    public class AnimationActivator
        : Component,
          ITileCollectingAnimationActivator,
          IFastAccess
    {
        public string IdleClipName { get; set; } = "idle";
        public bool IdleLoop { get; set; } = true;
        /// <summary>
        /// Keys are event names passed to TriggerEvent and values are clip names; an event missing
        /// from the table is ignored, and one mapped to a null or empty clip counts as a clip that
        /// ended at once.
        /// </summary>
        public Dictionary<string, string> ActivationTable { get; set; } = new Dictionary<string, string>();

        public bool PlayIdleClipOnStart { get; set; } = true;
        public bool PlayIdleClipOnClipEnd { get; set; } = true;

        public GameObject MeshObject { get; set; } = null;

        public event Action OnClipEnd;
        public Action OnPlayIdleClip { get; set; }
        public Action OnTriggerEvent { get; set; }

        public bool SearchForAnimatorInAllComponents { get; set; } = true;

        /// <summary>
        /// Searched anew on every access, so it follows changes to MeshObject; yields null when
        /// MeshObject is null or holds no animator.
        /// </summary>
        public EmbeddedAnimatorComponent Animator {
			get {
	            var components = SearchForAnimatorInAllComponents ? MeshObject?.AllComponents : MeshObject?.AllActiveComponents;
	            return components?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault();
	        }
        }

        public override void OnStart() {
            if (MeshObject == null) {
                MeshObject = GameObject;
            }
            if (PlayIdleClipOnStart && !string.IsNullOrEmpty(IdleClipName) && Animator != null) {
                PlayIdleClip();
            }
        }

        public void TriggerEvent(string eventName, float time = 0.0f) {
            if (ActivationTable?.ContainsKey(eventName) == false) {
                return;
            }
            if (Animator == null) {
                return;
            }

            OnTriggerEvent?.Invoke();
            // Removing before adding leaves exactly one subscription, even when events are
            // triggered again while a clip is still playing.
            Animator.EventHandlers -= OnAnimatorEvent;
            Animator.EventHandlers += OnAnimatorEvent;

            var clipName = ActivationTable[eventName];
            SetClipName(clipName, false);
            SetTime(time);
        }

        public void Pause() {
            if (Animator != null) {
                Animator.TimeScale = 0.0f;
            }
        }

        public void Resume() {
            if (Animator != null) {
                // Always restores a scale of 1, not whatever scale was set before Pause.
                Animator.TimeScale = 1.0f;
            }
        }

        public void SetTime(float time) {
            // Has no null check of its own; TriggerEvent calls it only after confirming an
            // animator exists.
            Animator.Time = time;
        }

        public void PlayIdleClip() {
            OnPlayIdleClip?.Invoke();

            SetClipName(IdleClipName, IdleLoop);
        }

        private void SetClipName(string clipName, bool loop) {
            // An empty clip name ends at once: with IdleClipName "idle", TriggerEvent on an event
            // mapped to "" goes straight to the idle clip and raises OnClipEnd. With an empty
            // IdleClipName, PlayIdleClip arrives here, and the name check in
            // OnAnimatorEventClipEnd stops it from calling PlayIdleClip again.
            if (string.IsNullOrEmpty(clipName)) {
                OnAnimatorEventClipEnd();
                return;
            }

            Animator.CurrentClipName = clipName;
            Animator.Loop = loop;
        }

        private void OnAnimatorEvent(object sender, AnimatorEventArgs e) {
            if (e.Name == ANIMATOR_EVENT_CLIP_END) {
                OnAnimatorEventClipEnd();
            }
        }

        private const string ANIMATOR_EVENT_CLIP_END = "clipEnd";

        private void OnAnimatorEventClipEnd() {
            if (PlayIdleClipOnClipEnd && !string.IsNullOrEmpty(IdleClipName)) {
                PlayIdleClip();
            }
            // Unsubscribing after idle is chosen means clipEnd events from the looping idle clip
            // are no longer handled; the next TriggerEvent subscribes again.
            Animator.EventHandlers -= OnAnimatorEvent;
            OnClipEnd?.Invoke();
        }
    }
}
