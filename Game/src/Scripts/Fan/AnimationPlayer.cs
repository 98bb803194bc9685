/*
 * Plays the clips named in a list one after another on an embedded animator, wrapping back to the
 * first clip after the last.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Engine;

namespace Game.Scripts.Fan
{
    public class AnimationPlayer
    {
        public EmbeddedAnimatorComponent Animator { get; set; }
        public List<string> AnimationClipNames { get; set; }
        
        [Browsable(true)]
        public int CurrentAnimationClipIndex { get; private set; }
        
        public void PlayNextAnimation()
        {
            UpdateCurrentAnimationClipIndex();
            PlayCurrentAnimationClip();
        }

        private void UpdateCurrentAnimationClipIndex()
        {
            // With three clips the index goes 0→1→2→0. An empty list makes the modulo throw
            // DivideByZeroException.
            CurrentAnimationClipIndex = (CurrentAnimationClipIndex + 1) % AnimationClipNames.Count;
        }

        /// <summary>
        /// The first call plays the clip at index 1, not 0, because the index moves forward before
        /// anything plays.
        /// </summary>
        private void PlayCurrentAnimationClip()
        {
            Animator.CurrentClipName = AnimationClipNames[CurrentAnimationClipIndex];
        }
    }
}
