/*
 * Plays a fade-in and then a fade-out as a coroutine, moving Fade from 0 to 1 over fadeInTime
 * seconds and back to 0 over fadeOutTime seconds. Each change to Fade can raise a global
 * NarrativeTransition event: a begin event when it rises above 0, and an end event when it drops
 * back to 0 or below. The callbacks run at full fade and at the end, and the component then
 * removes itself. CancelTransition suppresses further events, sends an end event at once and
 * removes the component; the coroutine exits at its next check.
 */
using Game.Scripts.Events;
using Ixtarex.Engine;
using System;
using System.Collections;

namespace Game.Scripts.Narrative
{
    [Component("Scripts/Narrative/Transition")]
    public class Transition : Component
    {
        private float fade;

        private float fadeInTime;

        private float fadeOutTime;

        public float Fade
        {
            get
            {
                return fade;
            }
            set
            {
                float previousFade = fade;
                fade = value;
                if (!Canceled)
                {
                    // Only crossings of zero raise events; values in between just update the
                    // field.
                    if (previousFade <= 0f && value > 0f)
                    {
                        // Alpha is a delegate that reads the field, so listeners get the live fade
                        // value on every call, not the value at the moment the event began.
                        base.World.GetGlobalComponent<EventManager>().NarrativeTransition?.Invoke(new NarrativeFadeBeginEventArgs
                        {
                            Alpha = delegate
                            {
                                return fade;
                            }
                        });
                    }
                    else if (previousFade > 0f && value <= 0f)
                    {
                        base.World.GetGlobalComponent<EventManager>().NarrativeTransition?.Invoke(new NarrativeFadeEndEventArgs
                        {
                            DontDestroySprite = DontDestroyFadeSpriteAfterEnd
                        });
                    }
                }
            }
        }

        public bool DontDestroyFadeSpriteAfterEnd { get; set; } = false;


        public Action OnFadeInComplete { get; set; } = null;


        public Action OnFadeOutComplete { get; set; } = null;


        public bool Canceled
        {
            get;
            private set;
        } = false;


        public Transition(float fadeInTime, float fadeOutTime)
        {
            this.fadeInTime = fadeInTime;
            this.fadeOutTime = fadeOutTime;
        }

        public void StartTransition()
        {
            // The Coroutine component on the same object steps FadeTransition once per frame.
            base.GameObject.AddComponent<Coroutine>(FadeTransition());
        }

        public void CancelTransition()
        {
            // Set first, so the Fade setter raises no more events and both coroutine loops stop at
            // their next check.
            Canceled = true;
            base.World.GetGlobalComponent<EventManager>().NarrativeTransition?.Invoke(new NarrativeFadeEndEventArgs
            {
                DontDestroySprite = DontDestroyFadeSpriteAfterEnd
            });
            TransitionOver();
        }

        public IEnumerator FadeTransition()
        {
            float lerpTimer = 0f;
            while (lerpTimer < fadeInTime)
            {
                if (Canceled)
                {
                    yield break;
                }

                // With fadeInTime 0.5 and 0.1-second frames, Fade goes 0, 0.2, 0.4 and so on, then
                // is set to exactly 1 after the loop. The first frame sets 0 from 0 and raises
                // nothing, so the begin event comes on the second frame. A fadeInTime of 0 skips
                // the loop and jumps straight to 1.
                Fade = lerpTimer / fadeInTime;
                lerpTimer += base.World.DeltaTime.Seconds;
                yield return null;
            }

            if (!Canceled)
            {
                Fade = 1f;
                OnFadeInComplete?.Invoke();
            }

            lerpTimer = 0f;
            while (lerpTimer < fadeOutTime)
            {
                if (Canceled)
                {
                    yield break;
                }

                // This mirrors the fade-in. The end event fires when Fade is set to 0 after the
                // loop.
                Fade = 1f - lerpTimer / fadeOutTime;
                lerpTimer += base.World.DeltaTime.Seconds;
                yield return null;
            }

            if (!Canceled)
            {
                Fade = 0f;
                OnFadeOutComplete?.Invoke();
            }

            // Only reached if neither loop saw Canceled. Cancelled runs exit through yield break,
            // because CancelTransition already removed the component.
            TransitionOver();
        }

        private void TransitionOver()
        {
            base.GameObject.RemoveComponent(this);
        }
    }
}
