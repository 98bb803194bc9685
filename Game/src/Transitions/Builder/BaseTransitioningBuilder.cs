/*
 * Hands out a new builder for a target object, one per kind of transition: position, rotation,
 * scale, or all three together. Each call creates its own builder, which reads the target's
 * current values at creation, so nothing is shared between calls.
 */
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public class BaseTransitioningBuilder : IBaseTransitioningBuilder
    {
        public IPositionTransitioningBuilder Position(GameObject target, ReferenceMode referenceMode = ReferenceMode.Local)
        {
            return new PositionTransitioningBuilder(target, referenceMode);
        }


        public IRotationTransitioningBuilder Rotation(GameObject target, ReferenceMode referenceMode = ReferenceMode.Local)
        {
            return new RotationTransitioningBuilder(target, referenceMode);
        }


        public IScaleTransitioningBuilder Scale(GameObject target)
        {
            return new ScaleTransitioningBuilder(target);
        }


        /// <summary>
        /// Position and rotation each take their own reference mode. Scale takes none because it is
        /// always read and written as local scale.
        /// </summary>
        public ITransformTransitioningBuilder Transform(GameObject target, ReferenceMode positionReferenceMode = ReferenceMode.Local,
            ReferenceMode rotationReferenceMode = ReferenceMode.Local)
        {
            return new TransformTransitioningBuilder(target, positionReferenceMode, rotationReferenceMode);
        }
    }
}
