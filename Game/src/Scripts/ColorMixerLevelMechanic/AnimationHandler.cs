/*
 * Base class for the color mixer's animation handlers. Subclasses implement PlayAnimations and
 * StopAnimations by combining the protected helpers, which restart or freeze an embedded animator
 * and turn particle birth on or off.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    public abstract class AnimationHandler : Component
    {
        [Browsable(true)]
        public bool IsPlaying { get; protected set; }

        public abstract void PlayAnimations();

        public abstract void StopAnimations();

        /// <summary>
        /// Rewinds to time zero before setting normal speed, so every play starts from the first
        /// frame.
        /// </summary>
        protected void PlayAnimator(EmbeddedAnimatorComponent animator)
        {
            animator.TimeMS = 0;
            animator.TimeScale = 1.0f;
        }

        /// <summary>
        /// Stopping also rewinds, so the animator rests on its first frame with time frozen.
        /// </summary>
        protected void StopAnimator(EmbeddedAnimatorComponent animator)
        {
            animator.TimeMS = 0;
            animator.TimeScale = 0.0f;
        }

        protected void PlayParticleSystem(ParticleSystemComponent partileSystem)
        {
            partileSystem.BirthEnabled = true;
        }

        protected void StopParticleSystem(ParticleSystemComponent partileSystem)
        {
            partileSystem.BirthEnabled = false;
        }
    }
}
