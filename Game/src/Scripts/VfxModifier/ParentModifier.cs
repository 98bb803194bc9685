/*
 * VFX modifier component whose action reparents the given object under a configured game object.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts.VfxModifier
{
    public class ParentModifier : Component, IVfxModifier
    {
        public GameObject TargetParent { get; set; }
        public Action<GameObject> Action => ParentToTarget;

        public void ParentToTarget( GameObject gameObject ) => gameObject.Parent = TargetParent;
    }
}
