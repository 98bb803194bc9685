/*
 * Applies optional start-up overrides to the object: a world position offset, a world rotation, a
 * local scale and the embedded animator's time in milliseconds. Each one is set only when its
 * parameter is non-null. After that it runs the optional VfxModifier action on the object, which
 * therefore sees the values already applied.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Game.Scripts.VfxModifier;

namespace Game.Scripts
{
    [ComponentAttribute("Scripts/AnimationInitializer", false)]
    [FastAccessMapAttribute]
    public class AnimationInitializer
        : Component,
          IFastAccess
    {
        public NullableParameter<Vector3> PositionOffset { get; set; } = null;
        public NullableParameter<Quaternion> WorldRotation { get; set; } = null;
        public NullableParameter<Vector3> Scale { get; set; } = null;

        public NullableParameter<float> TimeMS { get; set; } = null;

        public IVfxModifier VfxModifier { get; set; }  = null;

        public override void OnStart() {
            Init();
        }

        private void Init() {
            InitGameObject();
            InitEmbeddedAnimatorComponent();

            VfxModifier?.Action?.Invoke(GameObject);
        }

        private void InitGameObject() {
            if (GameObject == null) {
                return;
            }

            if (PositionOffset != null) {
                // The offset is added to the current world position rather than replacing it: for
                // example, (0, 1, 0) raises the object by one unit.
                GameObject.WorldPosition += PositionOffset;
            }
            if (WorldRotation != null) {
                GameObject.WorldRotation = WorldRotation;
            }
            if (Scale != null) {
                GameObject.LocalScale = Scale;
            }
        }

        private void InitEmbeddedAnimatorComponent() {
            // Looks only on this component's own object, not on any MeshObject.
            var embeddedAnimatorComponent = GetComponent<EmbeddedAnimatorComponent>();
            if (embeddedAnimatorComponent == null) {
                return;
            }

            if (TimeMS != null) {
                embeddedAnimatorComponent.TimeMS = TimeMS;
            }
        }

        /// <summary>
        /// Wraps a value so that null can mean "not set", even for value types such as float.
        /// </summary>
        public class NullableParameter<T> {
            public T Value { get; set; }
            /// <summary>
            /// Dereferences the wrapper, so the callers here check for null before converting.
            /// </summary>
            public static implicit operator T(NullableParameter<T> nullableParameter) {
                return nullableParameter.Value;
            }
            /// <summary>
            /// Lets a plain value be assigned directly, and any such assignment counts as set.
            /// </summary>
            public static implicit operator NullableParameter<T>(T other) {
                return new NullableParameter<T>() { Value = other };
            }
        }
    }
}
