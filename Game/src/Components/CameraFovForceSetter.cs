/*
 * Overwrites the field of view and FOV mode of the CameraComponent on the same object with the
 * configured values, doing so both on creation and again on start.
 */
using Ixtarex.Engine;

namespace Game.Components
{
    [MergeComponent]
    public class CameraFovForceSetter : Component
    {
        public Angle FOV { get; set; }
        public CameraComponent.FOVModeType FovMode { get; set; } = CameraComponent.FOVModeType.Vertical;

        protected override void OnCreate()
        {
            SetFov();
        }

        public override void OnStart()
        {
            SetFov();
        }

        private void SetFov()
        {
            CameraComponent cameraComponent = GetComponent<CameraComponent>();
            // An unset or non-positive FOV leaves the camera as it is.
            if (cameraComponent != null && FOV.Degrees > 0f)
            {
                cameraComponent.FOVMode = FovMode;
                cameraComponent.FOV = FOV;
            }
        }
    }

}
