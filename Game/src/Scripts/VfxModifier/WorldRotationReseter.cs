/*
 * VFX modifier that sets an object's world rotation to identity, whatever its parent's rotation.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts.VfxModifier
{
    public class WorldRotationReseter : IVfxModifier
    {
        public Action<GameObject> Action => ResetRotation;

        public void ResetRotation(GameObject gameObject) => gameObject.WorldRotation = Quaternion.Identity;
    }
}
