/*
 * Moves the campaign map camera between poses: it blends smoothly toward a target pose over one
 * second, snaps straight to another camera, or returns to a stored base pose. The pose in use is
 * the possessed camera, or the main menu's campaign camera when none is set. Blend copies its
 * target into virtualCamera and then starts a coroutine that reads that pose and writes an eased
 * pose to the camera each frame. SetBaseCamera records the restore pose that Blend(null) and
 * ResetCamera use, so it must run before either of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Scripts;
using Game.Utils;

namespace Game.Components.CampaignMap
{
    [Component("Scripts/CameraBrain")]
    public class CameraBrain : Component
    {
        public CampaignCamera PossessedCamera 
        {
            // Falls back to the main menu's campaign camera when none has been possessed. The
            // result is null if MainMenuLogic is absent, and every member below that reads
            // PossessedCamera then fails.
            get { return !ReferenceEquals(possessedCamera, null) ? possessedCamera : World.GetGlobalComponent<MainMenuLogic>()?.CampaignCamera; }
            set { possessedCamera = value; }
        }
        public ControlType Controller { get; set; }
        /// <summary>
        /// Reads the camera's own frozen flag rather than Controller, so it reflects any code that
        /// freezes the camera.
        /// </summary>
        public bool IsFrozen => PossessedCamera.IsCameraFrozen;
        
        private CinematicCamera virtualCamera = new CinematicCamera();
        /// <summary>
        /// Static, so every CameraBrain instance shares one restore pose, and the pose persists
        /// across instances.
        /// </summary>
        private static CinematicCamera restorationDetails = new CinematicCamera();
        private Coroutine animationCoroutine;
        private CampaignCamera possessedCamera = null;
        /// <summary>
        /// Stays zero until SetFOV runs, and SetLastFOV treats zero as having nothing to restore.
        /// </summary>
        private Angle lastFOV;

        public enum ControlType
        {
            NONE,
            NARRATIVE,
            PHOTOWALL,
            TLE,
            Script,
            Forced,
            CINEMATIC,
            AUTO_CONTROL
        }

        public override void OnStop()
        {
            animationCoroutine?.Cancel(false);
        }

        public void Possess(CampaignCamera camera)
        {
            PossessedCamera = camera;
        }

        /// <summary>
        /// Pausing records who took control. Resuming always resets Controller to NONE, whatever
        /// type is passed.
        /// </summary>
        public void FreezeCamera(bool controlled, ControlType type = ControlType.NONE)
        {
            PossessedCamera.IsControlledByCameraBrain = controlled;
            
            if (controlled)
            {
                PossessedCamera.Pause();
                Controller = type;
            }
            else
            {
                PossessedCamera.Resume();
                Controller = ControlType.NONE;                
            }
        }

        public void Blend(GameObject go, Action onComplete = null, bool IsInPOI = false)
        {
            // Freezes with type NONE, and nothing in Blend unfreezes, so the camera stays frozen
            // until FreezeCamera(false) is called.
            if (IsInPOI)
            {
                FreezeCamera(true, ControlType.NONE);
            }

            // If a game object is passed null then blend back to the camera's original position
            if (go == null)
            {
                // A null target blends to the pose stored by SetBaseCamera.
                SetCinematicCamera(restorationDetails);
            }
            else
            {
                SetCinematicCamera(go);
            }

            // Removes any earlier blend first, so only one coroutine writes the camera at a time.
            // The new blend always lasts one second.
            if (animationCoroutine != null)
            {
                GameObject.RemoveComponent(animationCoroutine);
            }

            animationCoroutine = GameObject.AddComponent<Coroutine>(BlendCoroutine(1, onComplete));
        }

        private IEnumerator BlendCoroutine(float blendDuration = 1, Action onComplete = null)
        {
            PossessedCamera.IsAnimating = true;

            // The end pose is read once, when the coroutine first runs.
            var endFOV = virtualCamera.FOV;
            var endWorldPosition = virtualCamera.WorldPosition;
            var endWorldRotation = virtualCamera.WorldRotation;
            var startWorldPosition = PossessedCamera.GameObject.WorldPosition;
            var startWorldRotation = PossessedCamera.GameObject.WorldRotation;
            var startFOV = PossessedCamera.Camera.FOV.Degrees;

            var elapsedTime = Time.Zero;
            var duration = Time.FromSeconds(blendDuration);

            while (elapsedTime < duration)
            {
                // Linear progress is eased before use. For example, 0.25 s into a 1 s blend, the
                // eased value is taken from 0.25.
                float ratio = GameMath.SmoothStep(elapsedTime / duration);
                
                PossessedCamera.SetCameraTransformation(
                    GameMath.Lerp(startWorldPosition, endWorldPosition, ratio),
                    Quaternion.Slerp(startWorldRotation, endWorldRotation, ratio),
                    Angle.FromDegrees(GameMath.LerpClamped(startFOV, endFOV.Degrees, ratio))
                );

                elapsedTime += World.DeltaTime;

                yield return null;
            }

            PossessedCamera.SetCameraTransformation(endWorldPosition, endWorldRotation, endFOV);
            PossessedCamera.IsAnimating = false;
            onComplete?.Invoke();
        }

        public void SetCinematicCamera(GameObject go)
        {
            // The target object must carry a CameraComponent to supply the FOV.
            virtualCamera.FOV = go.GetComponent<CameraComponent>().FOV;
            virtualCamera.WorldPosition = go.WorldPosition;
            virtualCamera.WorldRotation = go.WorldRotation;
        }

        public void SetCinematicCamera(CinematicCamera cinematicCamera)
        {
            virtualCamera.FOV = cinematicCamera.FOV;
            virtualCamera.WorldPosition = cinematicCamera.WorldPosition;
            virtualCamera.WorldRotation = cinematicCamera.WorldRotation;
        }

        public void SetBaseCamera(GameObject go = null)
        {
            // Records a pose only on island locations. Elsewhere the previous restore pose is
            // kept.
            if (World.GetGlobalComponent<MainMenuLogic>().Map.IsCurrentLocationIsland)
            {
                // If no game object passed then set up restore to current camera position
                if(ReferenceEquals(go, null))
                {
                    // With no object given, the camera's current pose becomes the restore pose.
                    go = PossessedCamera.GameObject;
                }

                restorationDetails.FOV = go.GetComponent<CameraComponent>().FOV;
                restorationDetails.WorldPosition = go.WorldPosition;
                restorationDetails.WorldRotation = go.WorldRotation;

                // Runs after the copy, so the copied height is replaced.
                CorrectBaseCameraHeight();
            }
        }

        public void SnapCamera(CameraComponent targetCamera)
        {
            PossessedCamera.SetCameraTransformation(targetCamera.GameObject.WorldPosition, targetCamera.GameObject.WorldRotation, targetCamera.FOV);
            PossessedCamera.SetCameraProperties(targetCamera);
        }

        public void ResetCamera()
        {
            PossessedCamera.SetCameraTransformation(restorationDetails.WorldPosition, restorationDetails.WorldRotation, default(Angle));
            PossessedCamera.Camera.Near = PossessedCamera.DefaultNear;
            PossessedCamera.Camera.FOV = Angle.FromDegrees(PossessedCamera.DefaultZoomFov);
        }

        private void CorrectBaseCameraHeight()
        {
            // The map gives a height offset for the restore position at the default look distance.
            // The new Y is the default height plus that offset: for example, 20 plus 3 gives 23.
            // The offset is also stored on the camera.
            float correctionAmount = World.GetGlobalComponent<MainMenuLogic>().Map.GetCameraHeightOffset(restorationDetails.WorldPosition, PossessedCamera.cameraDefaultLookDistance);
            PossessedCamera.currentCameraHeightOffset = correctionAmount;
            restorationDetails.WorldPosition = restorationDetails.WorldPosition.WithY(PossessedCamera.cameraDefaultHeight + correctionAmount);
        }

        public void SetFOV(Angle fov)
        {
            // Keeps only one level of history, so a second SetFOV overwrites the value that would
            // have been restored.
            lastFOV = PossessedCamera.Camera.FOV;
            PossessedCamera.SetCameraFOV(fov);
        }

        public void SetLastFOV()
        {
            if (lastFOV == Angle.Zero)
            {
                return;
            }

            PossessedCamera.Camera.FOV = lastFOV;
        }
    }
}
