/*
 * Cycles an embedded animator through a list of clip names: each SetNextAnimationClip call
 * advances a private index, wrapping back to zero after the last name, and assigns that name as
 * the animator's current clip.
 */
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Scripts.RaspberryBush
{
    public class AnimationController
    {
        private int currentAnimationClipIndex = 0;

        public EmbeddedAnimatorComponent Animator { get; set; }
        public List<string> AnimationClipNames { get; set; }
        private string CurrentAnimationClipName => AnimationClipNames[currentAnimationClipIndex];


        public void SetNextAnimationClip()
        {
            currentAnimationClipIndex = GetNextAnimationClipIndex();
            Animator.CurrentClipName = CurrentAnimationClipName;
        }

        /// <summary>
        /// The first call selects index 1, so clip 0 is only reached after wrapping; with 3 names,
        /// index 2 becomes (2 + 1) % 3 = 0.
        /// </summary>
        private int GetNextAnimationClipIndex() => (currentAnimationClipIndex + 1) % AnimationClipNames.Count;
    }
}
