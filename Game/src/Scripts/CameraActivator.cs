/*
 * While this component runs, it makes Camera the world's main camera, and on stop it puts back
 * whichever camera was main before.
 */
using Ixtarex.Engine;

namespace Game.Scripts
{
    [Component("Scripts/CameraActivator")]
    public class CameraActivator : Component
    {
        private CameraComponent originalCamera = null;

        public CameraComponent Camera { get; set; }

        public override void OnStart()
        {
            // The previous main camera is saved so OnStop can restore it.
            originalCamera = World.MainCamera;
            World.MainCamera = Camera;
        }

        public override void OnStop()
        {
            World.MainCamera = originalCamera;
        }
    }
}
