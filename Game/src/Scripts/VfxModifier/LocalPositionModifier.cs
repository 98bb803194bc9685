/*
 * VFX modifier component whose action moves the given object to a configured local position,
 * relative to its current parent.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts.VfxModifier
{
    public class LocalPositionModifier : Component, IVfxModifier
    {
        public Vector3 TargetLocalPosition { get; set; }
        public Action<GameObject> Action => SetToTargetLocalPosition;

        public void SetToTargetLocalPosition( GameObject gameObject ) => gameObject.LocalPosition = TargetLocalPosition;
    }
}
