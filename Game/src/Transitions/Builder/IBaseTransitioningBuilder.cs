/*
 * Entry point of the fluent transition builders: picks the target object and the kind of change,
 * returning the matching position, rotation, scale or whole-transform builder, with reference
 * modes defaulting to Local.
 */
using Ixtarex.Engine;

namespace Game.Transitions.Builder
{
    public interface IBaseTransitioningBuilder
    {
        IPositionTransitioningBuilder Position(GameObject target, ReferenceMode referenceMode = ReferenceMode.Local);
        IRotationTransitioningBuilder Rotation(GameObject target, ReferenceMode referenceMode = ReferenceMode.Local);
        IScaleTransitioningBuilder Scale(GameObject target);
        ITransformTransitioningBuilder Transform(GameObject target, ReferenceMode positionReferenceMode = ReferenceMode.Local,
            ReferenceMode rotationReferenceMode = ReferenceMode.Local);
    }
}
