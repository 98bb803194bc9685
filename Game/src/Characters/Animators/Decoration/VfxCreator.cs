/*
 * Schedules a VFX spawn that runs after a delay and then asks the global EventManager to create
 * the named VFX template at a world position. Each overload fills in one more default: the
 * position-only call adds VfxDelay, the next adds VfxModifier, and the full call attaches a
 * DelayedAction to this GameObject. The position provider runs only when the delay elapses, and
 * the configured offset is added to its result.
 */
using System;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.VfxModifier;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/VfxCreator")]
    public class VfxCreator : Decorator, IVfxCreator
    {
        public string VfxTemplateName { get; set; }

        public Time VfxDelay { get; set; }

        //Offset From Target Position
        public Vector3 WorldPositionOffset { get; set; } = Vector3.Zero;

        /// <summary>
        /// This is optional; when it is null, the VFX is created with a null modifier action.
        /// </summary>
        public IVfxModifier VfxModifier { get; set; }

        public void CreateDelayedVfx(Func<Vector3> worldPositionProvider) =>
            CreateDelayedVfx(worldPositionProvider, VfxDelay);

        /// <summary>
        /// This is virtual so subclasses can change which modifier is used for a given delay.
        /// </summary>
        public virtual void CreateDelayedVfx(Func<Vector3> worldPositionProvider, Time vfxDelay) =>
            CreateDelayedVfx(worldPositionProvider, vfxDelay, VfxModifier);

        public void CreateDelayedVfx(Func<Vector3> worldPositionProvider, Time vfxDelay, IVfxModifier vfxModifier) =>
            DelayedAction.AddComponent(GameObject, vfxDelay, () => CreateVfx(worldPositionProvider, vfxModifier));

        private void CreateVfx(Func<Vector3> worldPositionProvider, IVfxModifier vfxModifier)
        {
            // If the provider throws when the delay ends, this spawn is skipped without any error
            // being raised.
            if (!TryGetVfxWorldPosition(worldPositionProvider, out var worldPosition)) { return; }

            var eventManager = World.GetGlobalComponent<EventManager>();
            var originalPosition = worldPosition + WorldPositionOffset;
            // If nothing is subscribed to CreateVFX, the null-conditional call does nothing and no
            // VFX appears.
            eventManager.CreateVFX?.Invoke(VfxTemplateName, originalPosition, vfxModifier?.Action);
        }

        private bool TryGetVfxWorldPosition(Func<Vector3> worldPositionProvider, out Vector3 worldPosition)
        {
            try
            {
                worldPosition = worldPositionProvider.Invoke();
                return true;
            }
            catch (Exception)
            {
                // The out parameter must be assigned even on failure; the caller discards this
                // value.
                worldPosition = default;
                return false;
            }
        }
    }
}
