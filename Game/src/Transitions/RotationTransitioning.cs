/*
 * Animates a game object's rotation, in local or world space, by spherical interpolation between
 * two provider-supplied quaternions. The base class supplies the eased ratio each frame.
 * Interpolate blends the two ends and UpdateValue writes the result through SetRotation in the
 * reference mode fixed at construction. GetRotation and SetRotation are static, so the builders
 * read rotations in the same mode the component later writes them.
 */
using System;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Transitions
{
    [Component("Transitions/Rotation")]
    public class RotationTransitioning : Transitioning<Quaternion>
    {
        private const ReferenceMode defaultReferenceMode = ReferenceMode.Local;
        

        private readonly ReferenceMode referenceMode;
        
        
        /// <summary>
        /// No direction is accepted, so the base receives the InOut default for every rotation.
        /// </summary>
        public RotationTransitioning(Func<Quaternion> fromValueProvider, Func<Quaternion> toValueProvider, Time duration, ReferenceMode referenceMode = ReferenceMode.Local,
            EaseHelper.BaseFunction baseFunction = EaseHelper.BaseFunction.Quadratic) :
            base(fromValueProvider, toValueProvider, duration, baseFunction)
        {
            this.referenceMode = referenceMode;
        }
        

        internal static Quaternion GetRotation(GameObject gameObject, ReferenceMode referenceMode)
        {
            // Only Local and World are handled. Any other enum value throws NotSupportedException,
            // both here and in SetRotation.
            switch (referenceMode)
            {
                case ReferenceMode.Local:
                    return gameObject.LocalRotation;
                case ReferenceMode.World:
                    return gameObject.WorldRotation;
                default:
                    throw new NotSupportedException($"Unknown {nameof(ReferenceMode)}: {referenceMode}");
            }
        }
        
        
        internal static void SetRotation(GameObject gameObject, Quaternion value, ReferenceMode referenceMode)
        {
            switch (referenceMode)
            {
                case ReferenceMode.Local:
                    gameObject.LocalRotation = value;
                    break;
                case ReferenceMode.World:
                    gameObject.WorldRotation = value;
                    break;
                default:
                    throw new NotSupportedException($"Unknown {nameof(ReferenceMode)}: {referenceMode}");
            }
        }
        
        
        /// <summary>
        /// The ratio arrives already clamped to 0..1, so Slerp is never asked to extrapolate beyond
        /// the two ends.
        /// </summary>
        protected sealed override Quaternion Interpolate(Quaternion fromValue, Quaternion toValue, float ratio)
        {
            return Quaternion.Slerp(fromValue, toValue, ratio);
        }


        protected sealed override void UpdateValue(Quaternion value)
        {
            // The reference mode was fixed at construction, so it cannot change while the
            // transition is running.
            SetRotation(GameObject, value, referenceMode);
        }
    }
}
