/*
 * Plays the idle clip once and, each time a clip ends, chooses whether the next play is idle again
 * or a clip from RandomClipNames. Only after idle ends can a roll against
 * PercentageOfRandomClipOnIdleEnd pick a random clip. Random names come from a shuffled pass over
 * the list, reshuffled once used up. Any other clip end returns to idle.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Scripts.TapLogic;

namespace Game.Characters.Animators
{
    [Component(@"Animations/IdleAnimator", Target = ComponentTarget.GameObject, DependsOn = typeof(AnimatorComponent), AllowMultiple = false)]
    public class IdleAnimatorComponent : BaseAnimatorComponent
    {
        public string IdleClipName { get; set; } = "idle";

        public List<string> RandomClipNames { get; set; } = new List<string>();
        [Ixtarex.Util.Range(0, 100)]
        public int PercentageOfRandomClipOnIdleEnd { get; set; } = 25;

        protected override void SetUpOnStart()
        {
            SetClipName(IdleClipName);
            // Looping stays off so every play ends with a clipEnd event, which drives the next
            // choice.
            SetLoop(false);
        }

        protected override void TearDownOnStop()
        {
            
        }

        protected override void HandleEvent(AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                // A random clip is considered only when idle just finished, so two random clips
                // never play back to back.
                if (animator.CurrentClipName == IdleClipName && Random.Range(100, RandomType.Default) < PercentageOfRandomClipOnIdleEnd)
                {
                    if (randomClips == null || !randomClips.MoveNext())
                    {
                        // The enumerator is exhausted or absent, so a fresh shuffle starts a new
                        // pass; an empty list leaves it null and idle plays instead.
                        randomClips = Random.Shuffle(RandomClipNames).GetEnumerator();
                        if (!randomClips.MoveNext())
                        {
                            randomClips = null;
                        }
                    }
                    SetClipName(randomClips != null ? randomClips.Current : IdleClipName);
                }
                else
                {
                    SetClipName(IdleClipName);
                }
                SetLoop(false);
            }
        }

        /// <summary>
        /// Kept across events so one shuffled pass is walked to its end before reshuffling.
        /// </summary>
        System.Collections.Generic.IEnumerator<string> randomClips = null;
    }
}
