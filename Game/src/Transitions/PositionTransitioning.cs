/*
 * Moves a GameObject's position over time. The base Transitioning<Vector3> receives the start and
 * end value providers, the duration and the easing, and calls back into Interpolate for each
 * in-between value and into UpdateValue to apply it. The ReferenceMode fixed at construction
 * decides whether the local or the world position is written. The static GetPosition and
 * SetPosition give other code in the assembly the same local-or-world switch.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Utils;

namespace Game.Transitions
{
    [Component(PoolName = "Transitions/Position", Global = false)]
    public class PositionTransitioning : Transitioning<Vector3>
    {
        private const ReferenceMode defaultReferenceMode = ReferenceMode.Local;

        private readonly ReferenceMode referenceMode;

        public PositionTransitioning(
            System.Func<Vector3> fromValueProvider,
            System.Func<Vector3> toValueProvider,
            Time duration,
            ReferenceMode referenceMode = defaultReferenceMode,
            EaseHelper.BaseFunction baseFunction = EaseHelper.BaseFunction.Quadratic,
            EaseHelper.Direction direction = EaseHelper.Direction.InOut)
            : base(fromValueProvider, toValueProvider, duration, baseFunction, direction)
        {
            // Stored here rather than passed to the base; only UpdateValue reads it.
            this.referenceMode = referenceMode;
        }

        internal static Vector3 GetPosition(GameObject gameObject, ReferenceMode referenceMode)
        {
            switch (referenceMode)
            {
                case ReferenceMode.Local:
                    return gameObject.LocalPosition;
                case ReferenceMode.World:
                    return gameObject.WorldPosition;
            }

            // Reached only for ReferenceMode values other than Local and World, since both of
            // those cases return.
            throw new System.NotSupportedException($"Unknown {nameof(ReferenceMode)}: {referenceMode}");
        }

        internal static void SetPosition(GameObject gameObject, Vector3 value, ReferenceMode referenceMode)
        {
            switch (referenceMode)
            {
                case ReferenceMode.Local:
                    gameObject.LocalPosition = value;
                    break;
                case ReferenceMode.World:
                    gameObject.WorldPosition = value;
                    break;
                default:
                    throw new System.NotSupportedException($"Unknown {nameof(ReferenceMode)}: {referenceMode}");
            }
        }

        protected sealed override Vector3 Interpolate(Vector3 fromValue, Vector3 toValue, float ratio)
        {
            // A straight linear blend: from (0,0,0) to (10,0,0) at ratio 0.25 it gives (2.5,0,0).
            return Vector3.Lerp(fromValue, toValue, ratio);
        }

        protected sealed override void UpdateValue(Vector3 value)
        {
            SetPosition(GameObject, value, this.referenceMode);
        }
    }
}
