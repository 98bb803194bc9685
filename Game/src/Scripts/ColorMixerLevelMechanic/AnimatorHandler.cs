/*
 * Plays one named clip on an embedded animator: PlayAnimations selects ClipName and restarts it
 * from time zero, and StopAnimations rewinds and freezes whichever clip is current.
 */
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Component("Scripts/LevelMechanics/ColorMixer/AnimationHandlers/AnimatorHandler")]
    public class AnimatorHandler : AnimationHandler
    {
        public EmbeddedAnimatorComponent Animator { get; set; }
        public string ClipName { get; set; }

        public override void PlayAnimations()
        {
            Animator.CurrentClipName = ClipName;
            PlayAnimator(Animator);
        }

        public override void StopAnimations()
        {
            StopAnimator(Animator);
        }

    }
}
