/*
 * VFX modifier that copies a stored idle duration onto the scheduler component of the VFX object
 * it is applied to.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts.VfxModifier
{
    public class IdleDurationModifier : IVfxModifier
    {
        public Time IdleDuration { get; set; }
        public Action<GameObject> Action => ModifyIdleDuration;

        public IdleDurationModifier( Time idleDuration) => IdleDuration = idleDuration;

        public void ModifyIdleDuration(GameObject vfxGameObject)
        {
            // The scheduler is used without a null check, so the object must carry one.
            var itemStateScriptRunner = vfxGameObject.GetComponent<AnimationActivatorScheduler>() ;
            itemStateScriptRunner.IdleDuration = IdleDuration;
        }
    }
}
