/*
 * Animator for characters. On activation it swaps in a fallback animation package when the current
 * one is not among the values of AnimationPackageNames. It then copies the package name into the
 * animator variable "AnimationPackageName" if that variable exists, and raises
 * OnRootContextUpdated. It also pauses by saving GlobalTimeScale and setting it to zero, and
 * restores the saved value on Resume.
 */
using Ixtarex.Engine;
using System;

namespace Game.Characters
{
    public class CharacterAnimatorComponent : AnimatorComponent, ICustomPausable
    {
        public event Action OnRootContextUpdated;

        public override void OnActivate()
        {
            base.OnActivate();

            ResolveMissingAnimationPackage();

            // GetVariableIndex returns -1 when the variable does not exist, and the write is
            // skipped in that case.
            var animationPackageNameIndex = GetVariableIndex("AnimationPackageName");
            if (animationPackageNameIndex != -1)
            {
                SetStringValue(animationPackageNameIndex, AnimationPackage);
            }

            // Raised only after the package has been fixed and written, so listeners see the final
            // value.
            OnRootContextUpdated?.Invoke();
        }

        private void ResolveMissingAnimationPackage() {
            var isValid = AnimationPackageNames.ContainsValue(AnimationPackage);
            if (!isValid) {
                const string fallbackAnimationPackage = "MickeyAndFriends_Mickey";
                AnimationPackage = fallbackAnimationPackage;
            }
        }

        /*
            Temporarily stop the playback of the current animation.
            To resume the playback, call Resume() method
        */

        private float? originalGlobalTimeScale = null;

        /// <summary>
        /// While already paused, further Pause calls are ignored, so the saved value is the scale
        /// from before the first pause and never the zero set here.
        /// </summary>
        void ICustomPausable.Pause()
        {
            if (!originalGlobalTimeScale.HasValue)
            {
                originalGlobalTimeScale = GlobalTimeScale;
                GlobalTimeScale = 0;
            }
        }
        /// <summary>
        /// Resume without an earlier Pause does nothing; clearing the saved value lets the next
        /// Pause save the scale afresh.
        /// </summary>
        void ICustomPausable.Resume()
        {
            if (originalGlobalTimeScale.HasValue)
            {
                GlobalTimeScale = originalGlobalTimeScale.Value;
                originalGlobalTimeScale = null;
            }
        }
    }
}
