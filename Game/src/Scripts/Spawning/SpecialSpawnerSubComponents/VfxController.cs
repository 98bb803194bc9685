/*
 * Asks for a destroy visual effect at a point's world position by raising the event manager's
 * CreateVFX event, leaving the work to its subscribers.
 */
using Game.Scripts.Events;
using Ixtarex.Engine;

namespace Game.Scripts.Spawning.SpecialSpawnerSubComponents
{
    public class VfxController
    {
        public GameObject DestroyVfxPoint { get; set; }
        public string DestroyVfxTemplateName { get; set; }
        public void CreateDestroyVfx()
        {
            // Needs a live point and a template name; a disposed or missing point skips the
            // effect.
            bool shouldCreateDestoryVfx = (DestroyVfxPoint?.IsDisposed() == false) && !string.IsNullOrEmpty(DestroyVfxTemplateName);
            if (shouldCreateDestoryVfx)
            {
                World world = GameApplication.Instance.World;
                EventManager eventManager = world.GetGlobalComponent<EventManager>();
                // The third argument is passed as null, and the call does nothing when no handler
                // is attached to CreateVFX.
                eventManager.CreateVFX?.Invoke(DestroyVfxTemplateName, DestroyVfxPoint.WorldPosition, null);
            }
        }
    }
}
