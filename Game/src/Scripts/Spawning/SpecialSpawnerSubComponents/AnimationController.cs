/*
 * Restarts the animator on the configured spawn clip from time zero with looping off, so it plays
 * once; Animator must be assigned first.
 */
using Ixtarex.Engine;

namespace Game.Scripts.Spawning.SpecialSpawnerSubComponents
{
    public class AnimationController
    {
        public EmbeddedAnimatorComponent Animator { get; set; }
        public string SpawnAnimationClipName { get; set; } = "spawn";
        public void PlaySpawnAnimation()
        {
            Animator.Loop = false;
            Animator.CurrentClipName = SpawnAnimationClipName;
            Animator.TimeMS = 0;
        }
    }
}
