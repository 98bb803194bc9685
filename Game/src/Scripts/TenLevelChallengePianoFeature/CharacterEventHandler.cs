/*
 * Filters the animator's events by a feature prefix and turns them into callbacks. Each event name
 * that starts with EventKey is stripped of that prefix. Names that then start with "sfx_" go to
 * OnPlayAudio, and names that match one of the three configured jump names fire the matching jump
 * callback.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
namespace Game.Scripts.TenLevelChallengePianoFeature
{
    [Component("Scripts/TenLevelChallenge/CharacterEventHandler")]
    public class CharacterEventHandler : Component
    {
        public EmbeddedAnimatorComponent Animator { get; set; }

        public string JumpStartedEventName { get; set; }
        public string JumpEndingEventName { get; set; }
        public string JumpEndedEventName { get; set; }

        public Action OnJumpStarted { get; set; }
        public Action OnJumpEnding { get; set; }
        public Action OnJumpEnded { get; set; }
        public Action<string> OnPlayAudio { get; set; }

        /// <summary>
        /// For example "tenlevelchallengepiano_sfx_land" becomes "sfx_land" once this prefix is
        /// removed.
        /// </summary>
        public string EventKey { get; set; } = "tenlevelchallengepiano_";

        public override void OnStart()
        {
            Animator.EventHandlers += Animator_EventHandlers;
        }

        public override void OnStop()
        {
            Animator.EventHandlers -= Animator_EventHandlers;
        }

        private void Animator_EventHandlers(object sender, AnimatorEventArgs args)
        {
            // Events from other features are ignored, which is why the prefix can be cut without a
            // length check.
            if (IsValidEvent(args.Name))
            {
                string keylessEventName = GetKeylessEventName(args.Name);
                HandleEventName(keylessEventName);
            }
        }

        private bool IsValidEvent(string eventName) => eventName.StartsWith(EventKey);

        private string GetKeylessEventName(string eventName) => eventName.Substring(EventKey.Length);

        private void HandleEventName(string eventName)
        {
            // This is not part of the else-if chain below, so a name can trigger both audio and a
            // jump callback if it also matches a jump name.
            if (eventName.StartsWith("sfx_"))
            {
                OnPlayAudio?.Invoke(eventName);
            }

            // At most one jump callback fires per event; unset callbacks are skipped by the
            // null-conditional calls.
            if (eventName == JumpStartedEventName)
            {
                OnJumpStarted?.Invoke();
            }
            else if (eventName == JumpEndingEventName)
            {
                OnJumpEnding?.Invoke();
            }
            else if (eventName == JumpEndedEventName)
            {
                OnJumpEnded?.Invoke();
            }
        }
    }
}
