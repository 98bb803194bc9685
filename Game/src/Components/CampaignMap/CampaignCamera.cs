/*
 * Drives a top-down map camera: one finger drags it across a plane under the touch, two fingers
 * pinch its field of view, the mouse wheel zooms, and a quick double tap eases the zoom back to
 * default. ProcessInput moves the camera only through UpdatePanning and UpdateZoom, which set a
 * dirty flag that OnUpdate turns into one matrix recompute and one OnCameraMoved per frame. With
 * no gesture active, OnUpdate also runs the zoom reset, overshoot spring-back and flick momentum.
 * Terrain height correction and bounds checks wait for the Map delivered by MainMenuMapCreated,
 * and input is ignored while an AnimateTo coroutine runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Ixtarex.Engine.InputManager;
using Game.Scripts;
using Game.Utils;
using static Ixtarex.Engine.GameMath;

namespace Game.Components.CampaignMap
{
    [FastAccess]
    public class CampaignCamera : Component, ICustomPausable
    {
        /// <summary>
        /// Raised once the map arrives in OnMapCreated, after the first immediate height
        /// correction; IsReady turns true at the same moment.
        /// </summary>
        public event Action OnReady;
        public bool IsReady => map != null;

        /// <summary>
        /// Raised from OnUpdate at most once per frame, after the matrices are recomputed, whenever
        /// pan, FOV or height changed that frame.
        /// </summary>
        public event Action OnCameraMoved;
        /// <summary>
        /// Raised when a tracked touch ends without having moved past MoveThreshold since the first
        /// finger went down, even if it was held long or was part of a double tap.
        /// </summary>
        public event Action<TouchPadEvent> OnTap;

        /// <summary>
        /// Captured from the camera in OnCreate; OnActivate and the double-tap reset both return
        /// the FOV to this value.
        /// </summary>
        public float DefaultZoomFov { get; private set; }
        public float DefaultNear { get; private set; }
        /// <summary>
        /// ZoomInFov and ZoomOutFov are the resting FOV limits in degrees; UpdateZoom lets the FOV
        /// go MaxZoomOvershoot beyond either side, and the excess springs back when no gesture is
        /// active.
        /// </summary>
        public float ZoomInFov { get; set; } = 23.5f;
        public float ZoomOutFov { get; set; } = 49f;
        public float ZoomSensitivity { get; set; } = 25;
        public float MaxZoomOvershoot { get; set; } = 2.6f;
        public float ZoomOvershootResetSpeed { get; set; } = 10;
        /// <summary>
        /// Scales how strongly pinch input is damped while overshooting; at 1 a zoom-out step is
        /// cancelled completely once the overshoot reaches MaxZoomOvershoot.
        /// </summary>
        public float ZoomOvershootDampening { get; set; } = 1;

        /// <summary>
        /// Momentum survives a finger lift only if the last move was at most this many seconds
        /// earlier; otherwise the flick is treated as a stop.
        /// </summary>
        public float CameraMomentumStopThreshold { get; set; } = 0.05f;
        /// <summary>
        /// Speeds are dequeued only when the queue holds more than this count, before the new one
        /// is enqueued, so the average covers up to this count plus one batches, four with the
        /// default of 3.
        /// </summary>
        public int CameraMomentumAvgSpeeds { get; set; } = 3;
        /// <summary>
        /// Multiplied into the momentum once per frame; at 0.9 a momentum of length 10 drops under
        /// the 0.01 cutoff after 66 frames.
        /// </summary>
        public float CameraMomentumDampening { get; set; } = 0.9f;
        /// <summary>
        /// Maximum seconds between the end of the first qualifying tap and the end of the second
        /// for a double tap to reset the zoom.
        /// </summary>
        public float DoubleTapTimeThreshold { get; set; } = 0.3f;
        /// <summary>
        /// A touch counts as a tap only if it ends within this many seconds of the latest
        /// TouchPadBegin and has not moved.
        /// </summary>
        public float DoubleTapMaxClickLength { get; set; } = 0.5f;

        /// <summary>
        /// These three settings form the climb speed: log2(1 + gap / Smoothing) times Velocity,
        /// capped at MaxSpeed, in units per second; a gap of 3 with the defaults gives log2(2) * 30
        /// = 30.
        /// </summary>
        public float CameraHeightCorrection_Velocity { get; set; } = 30f;
        public float CameraHeightCorrection_MaxSpeed { get; set; } = 200f;
        public float CameraHeightCorrection_Smoothing { get; set; } = 3;
        /// <summary>
        /// Touch and wheel input are ignored unless this is set to true.
        /// </summary>
        public bool IsMainMenu { get; set; } = false;
        /// <summary>
        /// Set by Pause; while true, panning and height correction do nothing, but the zoom can
        /// still change.
        /// </summary>
        public bool IsCameraFrozen { get; private set; } = false;

        /// <summary>
        /// Null until MainMenuMapCreated fires; heightmap sampling and bounds checks wait for it.
        /// </summary>
        private Map map;
        private InputHook inputHook;
        /// <summary>
        /// Touch ids in the order they began; index 0 is the panning finger, and indices 0 and 1
        /// are the pinch pair.
        /// </summary>
        private List<ulong> currentTouches = new List<ulong>();
        private Dictionary<ulong, Vector2> normalizedTouchPositions = new Dictionary<ulong, Vector2>();
        /// <summary>
        /// Where each touch started, used only to decide whether it moved beyond MoveThreshold.
        /// </summary>
        private Dictionary<ulong, Vector2> normalizedBeginTouchPositions = new Dictionary<ulong, Vector2>();
        /// <summary>
        /// Aspect-corrected distance between the pinch pair at the previous event; each move zooms
        /// by the change since then.
        /// </summary>
        private float pinchZoomLastDistance = 0;
        /// <summary>
        /// Degrees by which the FOV lies beyond the ZoomInFov to ZoomOutFov range, positive above
        /// it and negative below it; every UpdateZoom call sets it anew.
        /// </summary>
        private float zoomOvershoot = 0;
        /// <summary>
        /// Fixed at touch begin; each pan step intersects the last and current touch rays with it,
        /// so the ground point grabbed stays under the finger.
        /// </summary>
        private Plane touchPlane;
        private Ixtarex.Engine.Vector2 panLastNormalizedTouchPos;
        private Ixtarex.Engine.Vector3 cameraMomentum = Ixtarex.Engine.Vector3.Zero;
        /// <summary>
        /// Recent pan speeds in world units per second, averaged into cameraMomentum.
        /// </summary>
        private Queue<Ixtarex.Engine.Vector3> cameraSpeeds = new Queue<Ixtarex.Engine.Vector3>();
        /// <summary>
        /// Time of the last touch begin or move; both the speed of a pan step and the momentum
        /// cutoff on release are measured from it.
        /// </summary>
        private Ixtarex.Engine.Time lastMovementTime;
        /// <summary>
        /// Pan deltas from moves that arrived with no elapsed time; they are added to the next
        /// timed delta, so no movement is left out of the speed.
        /// </summary>
        private Ixtarex.Engine.Vector3 cameraPanBatch = Ixtarex.Engine.Vector3.Zero;
        private bool doubleTapStarted = false;
        /// <summary>
        /// True once any tracked touch has drifted from its start past MoveThreshold; reset only
        /// when a first finger goes down.
        /// </summary>
        private bool isTouchMoved = false;
        private Ixtarex.Engine.Time touchBeginTime;
        private Ixtarex.Engine.Time doubleTapBeginTime;
        /// <summary>
        /// Compared against squared distance in normalized screen coordinates, not plain distance.
        /// </summary>
        private readonly float MoveThreshold = 0.0000533f;
        /// <summary>
        /// This flag, cameraZoomResetProgress and cameraZoomResetStartValue drive the double-tap
        /// zoom reset; progress runs from 0 to 1 at cameraZoomResetSpeed per second, about a third
        /// of a second at 3.
        /// </summary>
        private bool cameraZoomResetAnimating = false;
        private float cameraZoomResetSpeed = 3;
        private float cameraZoomResetProgress = 1;
        private float cameraZoomResetStartValue;
        /// <summary>
        /// Set by panning so that OnUpdate samples the terrain height again on the next frame.
        /// </summary>
        private bool cameraPositionChangedSinceHeightCorrection = false;
        /// <summary>
        /// Terrain offset applied on top of cameraDefaultHeight; after each correction the camera Y
        /// is their sum.
        /// </summary>
        public float currentCameraHeightOffset = 0;
        private float targetCameraHeightOffset = 0;
        /// <summary>
        /// Vector from the camera to the ground point it looks at, taken in OnStart; its length
        /// sets how far from a look target the camera is placed, and it locates the second terrain
        /// sample for height correction.
        /// </summary>
        public Vector3 cameraDefaultLookDistance;
        /// <summary>
        /// Camera height with the terrain offset taken out, recomputed in OnActivate.
        /// </summary>
        public float cameraDefaultHeight;
        private bool isAnimating = false;
        /// <summary>
        /// Gesture in progress; only with None does OnUpdate run the zoom reset, overshoot
        /// spring-back and momentum.
        /// </summary>
        private CameraMovement currentCameraMovement = CameraMovement.None;
        /// <summary>
        /// Progress per second in AnimateCameraTo: a plain pan or a zoom takes 1 second, and an
        /// ease-out-quint pan takes 2 seconds.
        /// </summary>
        private const float panAnimationSpeed = 1;
        private const float panEaseOutQuintAnimationSpeed = 0.5f;
        private const float zoomAnimationSpeed = 1;
        /// <summary>
        /// Coroutine component on this object running the current AnimateTo; it is replaced by the
        /// next call and removed in OnStop.
        /// </summary>
        private Coroutine animationCoroutine;
        private Game.Tutorials.TutorialManager tutorialManager;
        /// <summary>
        /// Dirty flag set by position and FOV changes so that OnUpdate recomputes matrices and
        /// notifies once per frame.
        /// </summary>
        private bool isCameraChanged = false;
        private float? previousZoomTarget = null;

        /// <summary>
        /// When true, UpdateZoom and height correction do nothing, leaving the FOV and height to
        /// whatever sets them.
        /// </summary>
        public bool IsControlledByCameraBrain { get; set; } = false;

        public bool IsAnimating
        {
            get => isAnimating;
            set
            {
                isAnimating = value;
            }
        }

        public CameraComponent Camera { get; private set; }

        private enum CameraMovement { None = 0, Pinch = 1, Panning = 2 };

        public override void OnStart()
        {
            // The camera-to-ground vector is taken from the initial pose, before any height
            // correction has run.
            Vector3 lookTarget = CalculateCameraLookPosition();
            cameraDefaultLookDistance = lookTarget - GameObject.WorldPosition;

            World.GetGlobalComponent<Game.Scripts.Events.EventManager>().MainMenuMapCreated += OnMapCreated;
            tutorialManager = World.GetGlobalComponent<Game.Tutorials.TutorialManager>();
        }

        public override void OnActivate()
        {
            // Adding the difference to the current FOV restores DefaultZoomFov; UpdateZoom clamps
            // the result and recomputes zoomOvershoot.
            UpdateZoom(DefaultZoomFov - Camera.FOV.Degrees);

            // Removing the applied offset gives the base height to which later corrections add the
            // terrain height.
            cameraDefaultHeight = GameObject.WorldPosition.Y - currentCameraHeightOffset;

            if (map != null)
            {
                UpdateCameraHeightCorrection(0, true);
            }
        }

        public override void OnPostStart()
        {
            inputHook = new InputHook(ProcessInput, 20, World);
        }

        public override void OnUpdate()
        {
            float deltaSec = World.DeltaTime.Seconds;

            // Automatic motion runs only with no gesture active, so a finger on the screen holds
            // the zoom and stops the momentum.
            if (currentCameraMovement == CameraMovement.None)
            {
                if (cameraZoomResetAnimating)
                {
                    UpdateCameraZoomReset(deltaSec);
                }

                if (GameMath.Abs(zoomOvershoot) > 0)
                {
                    BounceBackZoomOvershoot(deltaSec);
                }

                UpdateCameraMomentum(deltaSec);
            }

            // This also keeps running when nothing moved, until the eased offset reaches its
            // target.
            if (cameraPositionChangedSinceHeightCorrection || currentCameraHeightOffset != targetCameraHeightOffset)
            {
                UpdateCameraHeightCorrection(deltaSec);
            }

            if (isCameraChanged)
            {
                Camera.RecalculateMatrices();
                OnCameraMoved?.Invoke();
                isCameraChanged = false;
            }
        }

        public override void OnStop()
        {
            inputHook?.Dispose();
            inputHook = null;

            if (animationCoroutine != null)
            {
                GameObject.RemoveComponent(animationCoroutine);
                animationCoroutine = null;
            }
        }

        /// <summary>
        /// Moves the camera to a certain look at and zoom value.
        /// The camera will stay in place if a value (lookAt/zoom) is null
        /// </summary>
        public void AnimateTo(Vector3? lookAt, float? zoomTarget = null, Action onComplete = null, bool easeOutQuint = false)
        {
            // A new call cancels any running animation, whose onComplete then never runs; the new
            // one starts from wherever the camera stopped.
            if (animationCoroutine != null)
            {
                GameObject.RemoveComponent(animationCoroutine);
            }

            if (zoomTarget != null)
            {
                previousZoomTarget = Camera.FOV.Degrees;
            }

            animationCoroutine = GameObject.AddComponent<Coroutine>(AnimateCameraTo(lookAt, zoomTarget, onComplete, easeOutQuint));
        }

        /// <summary>
        /// Changes the camera position, but keeps its current FOV. Moves the camera so the provided position is on the middle of the screen.
        /// </summary>
        public void MoveCameraTo(Vector3 lookAt)
        {
            Vector3 newPosition = CalculateCameraPositionFromLookTarget(lookAt);
            // The Y part of the offset is dropped, so the camera only slides horizontally; the
            // immediate height correction then sets Y from the terrain at the new spot.
            UpdatePanning((newPosition - GameObject.WorldPosition).WithY(0));
            UpdateCameraHeightCorrection(0, true);
        }

        protected override void OnCreate()
        {
            Camera = GetComponent<CameraComponent>();
            DefaultZoomFov = Camera.FOV.Degrees;
            DefaultNear = Camera.Near;
        }

        private void OnMapCreated(Map map)
        {
            this.map = map;

            if (map.IsCurrentLocationIsland)
            {
                var mainMenuLogic = World.GetGlobalComponent<MainMenuLogic>();
                mainMenuLogic.CameraBrain.SetBaseCamera(null);
            }

            // The immediate correction snaps the height to the terrain now that it can be sampled.
            UpdateCameraHeightCorrection(0, true);

            OnReady?.Invoke();
        }

        private IEnumerator AnimateCameraTo(Vector3? lookAt, float? zoomTarget, Action onComplete = null, bool easeOutQuint = false)
        {
            isAnimating = true;
            Vector3 cameraStart = GameObject.WorldPosition;
            // With no lookAt the path is computed from the origin but never used, because
            // panProgress starts at 1.
            Vector3 cameraPath = (CalculateCameraPositionFromLookTarget(lookAt ?? Vector3.Zero) - cameraStart).WithY(0);
            float zoomStart = Camera.FOV.Degrees;
            // A null target counts as already complete, so the loop waits only on the other
            // channel.
            float panProgress = (lookAt == null) ? 1 : 0;
            float zoomProgress = (zoomTarget == null) ? 1 : 0;

            while (panProgress < 1 || zoomProgress < 1)
            {
                // The point on the eased curve is turned into a delta from the current position,
                // so any change UpdatePanning made to the previous step is evened out on the next.
                if (panProgress <= 1 && lookAt.HasValue)
                {
                    Vector3 newPosition;

                    if (easeOutQuint)
                    {
                        // Ease-out-quint runs at half speed: a frame of 0.016 s adds 0.008 to
                        // progress, so the pan takes two seconds.
                        panProgress = Clamp01(panProgress + World.DeltaTime.Seconds * panEaseOutQuintAnimationSpeed);
                        newPosition = cameraStart + GameMathExtension.EaseOutQuint(panProgress) * cameraPath;
                    }
                    else
                    {
                        panProgress = Clamp01(panProgress + World.DeltaTime.Seconds * panAnimationSpeed);
                        newPosition = cameraStart + SmoothStep(panProgress) * cameraPath;
                    }

                    UpdatePanning((newPosition - GameObject.WorldPosition).WithY(0));
                }

                if (zoomProgress <= 1 && zoomTarget.HasValue)
                {
                    zoomProgress = Clamp01(zoomProgress + World.DeltaTime.Seconds * zoomAnimationSpeed);
                    // The FOV is lerped from its start value and applied as a delta, so
                    // UpdateZoom's clamping still holds.
                    UpdateZoom(Lerp(zoomStart, zoomTarget.Value, zoomProgress) - Camera.FOV.Degrees);
                }

                yield return null;
            }

            // onComplete runs once both channels reach 1; it is skipped if the animation is
            // replaced or removed first.
            isAnimating = false;
            onComplete?.Invoke();
        }

        private void UpdateCameraZoomReset(float deltaSec)
        {
            // At speed 3 and 0.016 s per frame, progress grows 0.048 a frame, so after 21 frames
            // it passes 1, the FOV snaps to DefaultZoomFov and the reset ends.
            cameraZoomResetProgress += deltaSec * cameraZoomResetSpeed;

            float currentZoom;

            if (cameraZoomResetProgress <= 1)
            {
                currentZoom = Lerp(cameraZoomResetStartValue, DefaultZoomFov, SmoothStep(cameraZoomResetProgress));
            }
            else
            {
                currentZoom = DefaultZoomFov;
                cameraZoomResetAnimating = false;
            }

            UpdateZoom(currentZoom - Camera.FOV.Degrees);
        }

        private void ResetZoom()
        {
            // A double tap during a running reset is ignored, so the animation keeps its start
            // value.
            if (!cameraZoomResetAnimating)
            {
                cameraZoomResetAnimating = true;
                cameraZoomResetStartValue = Camera.FOV.Degrees;
                cameraZoomResetProgress = 0;
            }
        }

        private void UpdateCameraHeightCorrection(float deltaSec, bool immediate = false)
        {
            if (IsCameraFrozen || (IsControlledByCameraBrain) || map == null)
            {
                return;
            }

            // Terrain is sampled under the camera and under the look point, and the higher of the
            // two becomes the target offset.
            float lookPointHeight = map.GetHeightmapValueAt((GameObject.WorldPosition + cameraDefaultLookDistance).Sizzle.XZ);
            float cameraPointHeight = map.GetHeightmapValueAt(GameObject.WorldPosition.Sizzle.XZ);
            targetCameraHeightOffset = GameMath.Max(lookPointHeight, cameraPointHeight);
            float delta = GameMath.Abs(targetCameraHeightOffset - currentCameraHeightOffset);

            if (delta == 0)
            {
                return;
            }

            if (immediate)
            {
                currentCameraHeightOffset = targetCameraHeightOffset;
            }
            else
            {
                // Climb speed grows with the log of the gap, so large gaps close fast while small
                // ones ease in: a gap of 9 with Smoothing 3 gives log2(4) = 2, which is 60 units
                // per second.
                float acceleration = GameMath.Log(1 + delta / CameraHeightCorrection_Smoothing, 2);
                float velocity = GameMath.Clamp(acceleration * CameraHeightCorrection_Velocity, 0, CameraHeightCorrection_MaxSpeed);

                currentCameraHeightOffset = currentCameraHeightOffset.MoveTowards(targetCameraHeightOffset, velocity * deltaSec);
            }

            GameObject.WorldPosition = GameObject.WorldPosition.WithY(cameraDefaultHeight + currentCameraHeightOffset);
            cameraPositionChangedSinceHeightCorrection = false;
            isCameraChanged = true;
        }

        private Vector3 CalculateCameraLookPosition()
        {
            // Distance along Front to the Y = 0 plane is the height divided by the cosine of the
            // angle from straight down; at height 10 and 60 degrees it is 20.
            float lenPlus1 = GameObject.WorldPosition.Y / GameMath.Cos(Vector3.AngleBetween(Vector3.Down, GameObject.Front));
            return GameObject.WorldPosition + GameObject.Front * lenPlus1;
        }

        private Vector3 CalculateCameraPositionFromLookTarget(Vector3 lookAt)
        {
            // Places the camera back along its current facing at the distance measured in OnStart,
            // ignoring its present height.
            return lookAt - GameObject.Front * cameraDefaultLookDistance.Length;
        }

        private bool IsOutOfBounds()
        {
            if (map?.MapBounds == null)
            {
                return false;
            }

            Vector3 lookAtPos = CalculateCameraLookPosition();
            return !map.MapBounds.Contains(lookAtPos.Sizzle.XZ);
        }

        private Vector3 CalculateOutOfBoundsCorrectionVector()
        {
            Vector3 lookAtPos = CalculateCameraLookPosition();

            if (!map.MapBounds.Contains(lookAtPos.Sizzle.XZ))
            {
                // mapCenter holds the vector from the look point to the bounds center, not the
                // center itself.
                Vector2 mapCenter = map.MapBounds.Center - lookAtPos.Sizzle.XZ;
                // Each axis offset is divided by half of Extent, and a ratio above 1 is the
                // overflow; with Extent.X 100 and an X offset of 60 the ratio is 1.2, giving an X
                // length of 60 * 0.2 = 12.
                float overflowX = GameMath.Abs(mapCenter.X) / (map.MapBounds.Extent.X / 2);
                float overflowY = GameMath.Abs(mapCenter.Y) / (map.MapBounds.Extent.Y / 2);
                Vector3 correctionVectorLength = new Vector3(
                    GameMath.Abs(mapCenter.X) * (overflowX > 1 ? overflowX - 1 : 0),
                    0,
                    GameMath.Abs(mapCenter.Y) * (overflowY > 1 ? overflowY - 1 : 0));

                // The unit direction toward the center is scaled per axis by these lengths, so an
                // axis still inside the bounds gets no correction.
                mapCenter.Normalize();
                return new Vector3(mapCenter.X, 0, mapCenter.Y) * correctionVectorLength;
            }

            return Vector3.Zero;
        }

        private void UpdateCameraMomentum(float deltaSec)
        {
            // Out of bounds, only one momentum axis is cleared: X if the correction has an X part,
            // else Z if it has a Z part, else all of it.
            if (IsOutOfBounds())
            {
                Vector3 aggregationVector = CalculateOutOfBoundsCorrectionVector();

                if (GameMath.Abs(aggregationVector.X) > 0)
                {
                    cameraMomentum.X = 0;
                }
                else if (GameMath.Abs(aggregationVector.Z) > 0)
                {
                    cameraMomentum.Z = 0;
                }
                else
                {
                    cameraMomentum = Vector3.Zero;
                }
            }

            // Momentum is in units per second, so scaling by frame time gives this frame's step;
            // UpdatePanning then applies the bounds correction.
            UpdatePanning(deltaSec * cameraMomentum);

            cameraMomentum *= CameraMomentumDampening;

            if (cameraMomentum.Length < 0.01f)
            {
                cameraMomentum = Vector3.Zero;
            }
        }

        private void TouchFailsafeReset()
        {
            isTouchMoved = false;
            currentCameraMovement = CameraMovement.None;
            cameraSpeeds.Clear();
            cameraMomentum = Vector3.Zero;
            cameraPanBatch = Vector3.Zero;
            currentTouches.Clear();
            normalizedTouchPositions.Clear();
            normalizedBeginTouchPositions.Clear();
        }

        private void BounceBackZoomOvershoot(float deltaSec)
        {
            // The step is proportional to the remaining overshoot, giving an exponential
            // spring-back: overshoot 2 at 0.016 s and speed 10 gives 0.32; when frame time times
            // speed exceeds 1, the whole overshoot is taken at once.
            float zoomChange = (zoomOvershoot) * deltaSec * ZoomOvershootResetSpeed;

            if (GameMath.Abs(zoomChange / zoomOvershoot) > 1)
            {
                zoomChange = zoomOvershoot;
            }

            // Steps under 0.001 take the whole remainder, so the spring-back finishes instead of
            // trailing off.
            if (GameMath.Abs(zoomChange) < 0.001f)
            {
                zoomChange = zoomOvershoot;
            }

            // UpdateZoom recomputes zoomOvershoot from the new FOV before the subtraction below.
            UpdateZoom(-zoomChange);
            zoomOvershoot -= zoomChange;
        }

        private float GetAspectCorrectedPinchDistance(Vector2 touch1, Vector2 touch2)
        {
            // Normalized Y is scaled by width over height so both axes count in screen-width
            // units; at 1920 by 1080 a vertical gap of 0.1 counts as about 0.178.
            float aspect = (float)RenderTarget.ScreenRenderTarget.Width / (float)RenderTarget.ScreenRenderTarget.Height;

            return ((touch1 - touch2) * new Vector2(1, aspect)).Length;
        }

        private bool ProcessInput(InputEvent inputEvent)
        {
            bool blockInputEvent = false;

            // Input is ignored while a tutorial locks the camera, during scripted or reset
            // animations, and outside the main menu; the event is then left unblocked.
            if (tutorialManager.CurrentTutorial?.ShouldBlockCamera ?? false)
            {
                return blockInputEvent;
            }

            if (isAnimating || cameraZoomResetAnimating || !IsMainMenu)
            {
                return blockInputEvent;
            }

            switch (inputEvent.type)
            {
                case InputEventType.MouseWheel:
                {
                    if (!cameraZoomResetAnimating)
                    {
                        // On the Unknown platform wheel values are scaled down by 100 and the
                        // overshoot is cleared, so nothing springs back; elsewhere a wheel value
                        // of 1 changes the FOV by 1.25 degrees, and any overshoot springs back
                        // later.
                        if(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Unknown)
                        {
                            UpdateZoom(ZoomSensitivity * -(((MouseEvent)inputEvent).wheel * 0.01f) / 20);
                            zoomOvershoot = 0;
                        }
                        else
                            UpdateZoom(ZoomSensitivity * -((MouseEvent)inputEvent).wheel / 20f);
                    }
                    break;
                }
                case InputEventType.TouchPadBegin:
                {
                    TouchPadEvent tpe = (TouchPadEvent)inputEvent;

                    // Failsafe to reset if some other touch events failed and the new one has the same index
                    if (currentTouches.Contains(tpe.touchId) || (currentTouches.Count >= 1 && tpe.touchId == 0))
                    {
                        // Clears every touch, the momentum and the gesture; the new touch is not
                        // tracked either, so that finger must be lifted and placed again.
                        TouchFailsafeReset();
                        return blockInputEvent;
                    }

                    currentTouches.Add(tpe.touchId);
                    normalizedTouchPositions[tpe.touchId] = tpe.GetNormalizedPoint();
                    normalizedBeginTouchPositions[tpe.touchId] = tpe.GetNormalizedPoint();
                    lastMovementTime = World.TotalTime;
                    touchBeginTime = World.TotalTime;

                    // The first finger pans and a second turns the gesture into a pinch; a third
                    // is tracked but does not change the pinch pair.
                    if (currentTouches.Count == 1)
                    {
                        currentCameraMovement = CameraMovement.Panning;
                        panLastNormalizedTouchPos = tpe.GetNormalizedPoint();
                        isTouchMoved = false;

                        Line3 beginTouchWorldRay = Camera.ScreenRatioToWorld(panLastNormalizedTouchPos);

                        // The pan plane is horizontal at the height of the ground hit under the
                        // finger, so dragging follows the terrain there; with no hit it falls back
                        // to a plane built from the world Front and Right vectors.
                        Vector3? hitMapPos = map.CollideWithHeightmap(beginTouchWorldRay);

                        if (hitMapPos != null && hitMapPos.HasValue)
                        {
                            touchPlane = Plane.FromPointNormal(hitMapPos.Value, Vector3.Up);
                        }
                        else
                        {
                            touchPlane = Plane.FromVectors(Vector3.Front, Vector3.Right);
                        }
                    }
                    else
                    {
                        currentCameraMovement = CameraMovement.Pinch;
                        pinchZoomLastDistance = GetAspectCorrectedPinchDistance(normalizedTouchPositions[currentTouches[0]], normalizedTouchPositions[currentTouches[1]]);
                    }

                    blockInputEvent = true;
                    break;
                }
                case InputEventType.TouchPadMove:
                {
                    TouchPadEvent tpe = (TouchPadEvent)inputEvent;

                    if (currentTouches.Count > 0 && currentTouches.Contains(tpe.touchId))
                    {
                        doubleTapStarted = false;
                        // isTouchMoved only ever turns true here, and only on distance from the
                        // touch's start, so a finger that wanders and returns still counts as
                        // moved.
                        isTouchMoved |= normalizedBeginTouchPositions[tpe.touchId].DistanceSq(tpe.GetNormalizedPoint()) > MoveThreshold;
                        normalizedTouchPositions[tpe.touchId] = tpe.GetNormalizedPoint();

                        // Only the first finger pans; while panning, moves of other fingers just
                        // update their stored positions.
                        if (currentCameraMovement == CameraMovement.Panning && tpe.touchId == currentTouches[0])
                        {
                            Line3 lastRay = Camera.ScreenRatioToWorld(panLastNormalizedTouchPos);
                            Vector3 touchPlanePosLast = touchPlane.IntersectWithLine(lastRay);

                            Line3 currentRay = Camera.ScreenRatioToWorld(normalizedTouchPositions[tpe.touchId]);
                            Vector3 touchPlanePosCurrent = touchPlane.IntersectWithLine(currentRay);

                            // Last minus current moves the camera opposite to the finger, so the
                            // ground point grabbed stays under it.
                            Vector3 panDelta = touchPlanePosLast - touchPlanePosCurrent;

                            UpdatePanning(panDelta);

                            // With the default of 3, a fourth speed is added while the count is 3,
                            // and from then on each new speed first drops the oldest, so the queue
                            // holds four.
                            if (cameraSpeeds.Count > CameraMomentumAvgSpeeds)
                            {
                                cameraSpeeds.Dequeue();
                            }

                            float timeDelta = (World.TotalTime - lastMovementTime).Seconds;

                            if (timeDelta > 0)
                            {
                                // Events with no elapsed time would divide by zero, so their
                                // deltas wait in cameraPanBatch and join the next timed delta; the
                                // momentum is the average of the queued speeds.
                                Vector3 inOneBatch = (panDelta + cameraPanBatch) / timeDelta;
                                cameraPanBatch = Vector3.Zero;

                                cameraSpeeds.Enqueue(inOneBatch);
                                cameraMomentum = cameraSpeeds.Average();
                            }
                            else
                            {
                                cameraPanBatch += panDelta;
                            }

                            panLastNormalizedTouchPos = normalizedTouchPositions[tpe.touchId];
                            blockInputEvent = true;
                        }
                        else if (currentCameraMovement == CameraMovement.Pinch)
                        {
                            float pinchDist = GetAspectCorrectedPinchDistance(normalizedTouchPositions[currentTouches[0]], normalizedTouchPositions[currentTouches[1]]);
                            float deltaZoom = pinchDist - pinchZoomLastDistance;

                            // Fingers moving apart give a positive delta, which lowers the FOV to
                            // zoom in; with sensitivity 25 a change of 0.04 is 1 degree.
                            UpdateZoom(ZoomSensitivity * -deltaZoom);

                            pinchZoomLastDistance = pinchDist;
                            blockInputEvent = true;
                        }
                    }

                    // Updated for every move event, tracked or not.
                    lastMovementTime = World.TotalTime;
                    break;
                }
                case InputEventType.TouchPadEnd:
                {
                    TouchPadEvent tpe = (TouchPadEvent)inputEvent;

                    if (currentTouches.Contains(tpe.touchId))
                    {
                        // A tap is a single finger, not moved, released within
                        // DoubleTapMaxClickLength of the latest touch begin; a second tap ending
                        // within DoubleTapTimeThreshold of the first starts the zoom reset.
                        if (currentTouches.Count == 1 && !isTouchMoved && touchBeginTime + Time.FromSeconds(DoubleTapMaxClickLength) >= World.TotalTime)
                        {
                            if (doubleTapStarted && doubleTapBeginTime + Time.FromSeconds(DoubleTapTimeThreshold) >= World.TotalTime)
                            {
                                ResetZoom();
                                doubleTapStarted = false;
                            }
                            else
                            {
                                doubleTapStarted = true;
                                doubleTapBeginTime = World.TotalTime;
                            }
                        }
                        else
                        {
                            doubleTapStarted = false;
                        }

                        float timeDelta = (World.TotalTime - lastMovementTime).Seconds;

                        // A finger that rests before lifting cancels the flick: momentum survives
                        // only if the last move came within CameraMomentumStopThreshold.
                        if (timeDelta > CameraMomentumStopThreshold)
                        {
                            cameraMomentum = Vector3.Zero;
                            cameraSpeeds.Clear();
                        }

                        cameraPanBatch = Vector3.Zero;

                        // Any tracked finger lifting ends the gesture; a finger still down neither
                        // pans nor pinches until another touch begins.
                        currentCameraMovement = CameraMovement.None;

                        currentTouches.Remove(tpe.touchId);
                        normalizedTouchPositions.Remove(tpe.touchId);
                        normalizedBeginTouchPositions.Remove(tpe.touchId);

                        if (!isTouchMoved)
                        {
                            OnTap?.Invoke(tpe);
                        }
                    }

                    // blockInputEvent is set for every end event, tracked or not.
                    blockInputEvent = true;
                    break;
                }
            }

            return blockInputEvent;
        }

        private void UpdateZoom(float deltaDegrees)
        {
            if (IsControlledByCameraBrain)
            {
                return;
            }

            float currentFov = Camera.FOV.Degrees;
            // The FOV may go MaxZoomOvershoot past either limit, and zoomOvershoot is how far the
            // result lies beyond the plain limits: FOV 48 plus 3 gives 51, within 51.6, so the
            // overshoot is 51 - 49 = 2.
            float clampZoom = Ixtarex.Engine.GameMath.Clamp(currentFov + deltaDegrees, ZoomInFov - MaxZoomOvershoot, ZoomOutFov + MaxZoomOvershoot);
            zoomOvershoot = clampZoom - Ixtarex.Engine.GameMath.Clamp(currentFov + deltaDegrees, ZoomInFov, ZoomOutFov);

            if (currentCameraMovement == CameraMovement.Pinch)
            {
                // During a pinch the step shrinks by the share of overshoot already reached:
                // continuing the example, resist is 2 / 2.6, about 0.77, so the 3 degree step
                // becomes about 0.69, the FOV 48.69 and the overshoot 0.
                float resistPercentage = MaxZoomOvershoot > 0 ? zoomOvershoot / MaxZoomOvershoot * ZoomOvershootDampening : 0;
                deltaDegrees -= (deltaDegrees * resistPercentage);

                clampZoom = Ixtarex.Engine.GameMath.Clamp(currentFov + deltaDegrees, ZoomInFov - MaxZoomOvershoot, ZoomOutFov + MaxZoomOvershoot);
                zoomOvershoot = clampZoom - Ixtarex.Engine.GameMath.Clamp(currentFov + deltaDegrees, ZoomInFov, ZoomOutFov);
            }

            Angle camFov = Angle.FromDegrees(clampZoom);

            SetCameraFOV(camFov);
        }

        private void UpdatePanning(Vector3 deltaMovement)
        {
            if (IsCameraFrozen)
            {
                return;
            }

            if (deltaMovement.Length > 0)
            {
                cameraPositionChangedSinceHeightCorrection = true;
                GameObject.WorldPosition += deltaMovement;

                if (IsOutOfBounds())
                {
                    // The correction is applied in the same call, so the returned position already
                    // has it.
                    GameObject.WorldPosition += CalculateOutOfBoundsCorrectionVector();
                }

                isCameraChanged = true;
            }
        }

        public void Pause()
        {
            // Clearing the gesture lets OnUpdate's zoom spring-back run while frozen; pan momentum
            // has no effect, because UpdatePanning returns early.
            IsCameraFrozen = true;
            currentCameraMovement = CameraMovement.None;
        }

        public void Resume()
        {
            IsCameraFrozen = false;
        }

        /// <summary>
        /// Sets the camera transform (position, rotation and eventually FOV).
        /// </summary>
        public void SetCameraTransformation(Vector3 position, Quaternion rotation, Angle fov = default)
        {
            // Position and rotation are set directly, with no bounds check or height correction,
            // and they do not set isCameraChanged.
            GameObject.WorldPosition = position;
            GameObject.WorldRotation = rotation;

            // The default Angle means keep the current FOV, so that value itself cannot be set
            // through this method.
            if (fov != default)
            {
                SetCameraFOV(fov);
            }
        }

        public void SetCameraProperties(CameraComponent other)
        {
            // Only the clip distances are copied; the FOV and transform stay as they are.
            Camera.Near = other.Near;
            Camera.Far = other.Far;
        }

        /// <summary>
        /// Sets the camera field of view
        /// </summary>
        /// <param name="fov">new field of view</param>
        public void SetCameraFOV(Angle fov)
        {
            // UpdateZoom and the public setters both end here; the flag defers the matrix
            // recompute and OnCameraMoved to OnUpdate.
            Camera.FOV = fov;
            isCameraChanged = true;
        }
    }
}
