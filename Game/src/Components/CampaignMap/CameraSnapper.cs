using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Scripts;

namespace Game.Components.CampaignMap
{
    /// <summary>
    /// Keeps the campaign camera snapped to the camera of this game object
    /// </summary>
    public class CameraSnapper : Component
    {
        private CameraBrain cameraBrain;
        private CameraComponent camera;

        public override void OnStart()
        {
            SetupCamera();
        }

        public override void OnActivate()
        {
            SetupCamera();
        }

        private void SetupCamera()
        {
            cameraBrain = World.GetGlobalComponent<MainMenuLogic>()?.CameraBrain;
            camera = GameObject.GetComponent<CameraComponent>();
            // Snapping once on start and on activate stops the camera jumping before the first
            // update.
            cameraBrain?.SnapCamera(camera);
            // This is somewhat inefficient but preferable to the camera jumping when starting map
            // We could attach CameraSnapper to the base game object and snap the camera in the editor
            // but then this component runs every frame
        }

        public override void OnUpdate()
        {
            // Snapping every frame keeps the campaign camera pinned to this object's camera while
            // the object is active.
            cameraBrain?.SnapCamera(camera);
        }
    }
}
