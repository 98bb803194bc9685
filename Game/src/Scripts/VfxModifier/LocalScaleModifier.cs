/*
 * VFX modifier component whose action sets the given object's local scale to a configured value.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts.VfxModifier
{
    public class LocalScaleModifier : Component, IVfxModifier
    {
        public Vector3 TargetLocalScale { get; set; }
        public Action<GameObject> Action => SetToTargetLocalScale;

        public void SetToTargetLocalScale( GameObject gameObject ) => gameObject.LocalScale = TargetLocalScale;
    }
}
