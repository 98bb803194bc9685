/*
 * Drives a level camera that the player pans with a one-finger drag, zooms with the mouse wheel or
 * a two-finger pinch, and orbits (dolly) around a center point, with limits taken from an optional
 * NarrativeCameraDolly or from built-in defaults. ActivateCamera must run first: it finds or adds
 * the camera component, aligns the camera's parent with it, records the default pose and installs
 * an input hook whose handler sends wheel and touch events to the zoom and pan code. Panning moves
 * the camera locally under its parent, while the dolly rotates the parent, when there is one,
 * around the dolly center. DeactivateCamera disposes the hook and restores the recorded pose.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Ixtarex.Engine.InputManager;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Templates;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Game.Narrative
{
	public class NarrativeCamera : Component, IFastAccess
	{
		/// <summary>
		/// Fallback limits, used while no NarrativeCameraDolly is attached.
		/// </summary>
		private const float defaultMaxPanDistance = 10;
		private const float defaultZoomRange = 2;
		private const float defaultDollyRangeDegrees = 30;

		/// <summary>
		/// Zoom value for the beginning of the level.
		/// </summary>
		public float DefaultZoomPercentage { get; set; } = 50;

		/// <summary>
		/// Range 0 to 100, where 50 maps to zero dolly rotation.
		/// </summary>
		public float DollyPercentage { get; private set; } = 50;
		/// <summary>
		/// Holds the applied angle so UpdateDolly can rotate only by the difference.
		/// </summary>
		private float currentDollyRotationDegrees = 0;

		private float cameraFov = 30;

		/// <summary>
		/// The vertical field of view of the camera in degrees.
		/// </summary>
		public float FOV
		{
			get => cameraFov;
			// The PropertyChanged handler subscribed in ActivateCamera watches for this name and
			// copies the value to TargetCamera.
			set => NotifySet(ref cameraFov, value, nameof(FOV));
		}

		/// <summary>
		/// Clamped to 0..100 by UpdateZoom; each point moves the camera ZoomRange units along its
		/// front vector.
		/// </summary>
		public float ZoomPercetage { get; private set; }

		public float PanSpeed { get; set; } = 0.06f;

		public float ZoomSensitivity { get; set; } = 0.2f;

		/// <summary>
		/// Accumulated drag in camera-local units; UpdatePanning keeps its length at or below
		/// MaxPanDistance.
		/// </summary>
		public Vector2 CurrentPanOffset { get; private set; } = Vector2.Zero;

		/// <summary>
		/// Previous position of the last moved touch, the reference for the next pan delta.
		/// </summary>
		private Vector2 lastTouchPosition;
		private Quaternion defaultCameraOrientation;
		private Vector3 defaultCameraWorldPosition;
		private NarrativeCameraDolly narrativeCameraDolly;

		/// <summary>
		/// Falls back to the world origin when no dolly is attached.
		/// </summary>
		private Vector3 DollyCenterPosition => narrativeCameraDolly?.GameObject.WorldPosition ?? Vector3.Zero;
		private float MaxPanDistance => narrativeCameraDolly?.MaxPanDistance ?? defaultMaxPanDistance;
		private float ZoomRange => narrativeCameraDolly?.ZoomRange ?? defaultZoomRange;
		private float DollyRangeDegrees => narrativeCameraDolly?.DollyMaxRangeDegrees ?? defaultDollyRangeDegrees;


		/// <summary>
		/// Latest position for each active touch id; one entry means pan, two mean pinch.
		/// </summary>
		private Dictionary<ulong, Vector2> touchPositions = new Dictionary<ulong, Vector2>();
		/// <summary>
		/// Zero means no pinch baseline has been taken yet.
		/// </summary>
		private float pinchZoomLastDistance = 0f;

		private InputHook inputHook;

		public CameraComponent TargetCamera { get; private set; }
		private bool selfCreatedTargetCamera = false;

		private GameObject cameraParent;

		private bool activated = false;
		private const string cameraParentname = "CameraParent";

		/// <summary>
		/// Cleared by any move made while other than one touch is tracked. After a pinch, the
		/// remaining finger neither pans nor zooms until a new touch goes down.
		/// </summary>
		private bool canPan = true;

	#region Component lifetime methods

		protected override void OnCreate()
		{
			// Set the camera on this object to use a vertical field of view
			CameraComponent cameraComp;
			if ((cameraComp = GetComponent<CameraComponent>()) != null)
			{
				cameraComp.FOVMode = CameraComponent.FOVModeType.Vertical;
			}
		}


		public override void OnStart()
		{
			// Unsubscribed again in OnStop.
			ZoomPercetage = DefaultZoomPercentage;
			GameApplication.Instance.AppFocusLost += Instance_AppFocusLost;
		}


		private void SetupCameraParent()
		{
			// This setup separates camera rotation and zoom from the actual transform where the level is being dragged

			var initialRotation = TargetCamera.GameObject.LocalRotation;
			var initialWorldPosition = TargetCamera.GameObject.WorldPosition;
			var initialWorldRotation = TargetCamera.GameObject.WorldRotation;

			cameraParent = TargetCamera.GameObject.Parent;

			// Moves the parent to the camera's world pose only if the parent sits at its own local
			// origin. Otherwise the zeroing below snaps the camera to the parent's existing
			// position.
			if (cameraParent.LocalPosition == Vector3.Zero)
			{
				cameraParent.WorldPosition = initialWorldPosition;
				cameraParent.WorldRotation = initialWorldRotation;
				TargetCamera.GameObject.LocalRotation = initialRotation;
			}

			TargetCamera.GameObject.WorldRotation = initialWorldRotation;
			TargetCamera.GameObject.LocalPosition = Vector3.Zero;

			// In the editor, flags the changed transform and FOV properties as overridden.
			if (MainLoop.IsEditor)
			{
				cameraParent.SetPropertyOverriden(nameof(cameraParent.LocalPosition), true);
				cameraParent.SetPropertyOverriden(nameof(cameraParent.LocalRotation), true);

				TargetCamera.GameObject.SetPropertyOverriden(nameof(TargetCamera.GameObject.LocalPosition), true);
				TargetCamera.GameObject.SetPropertyOverriden(nameof(TargetCamera.GameObject.LocalRotation), true);
				TargetCamera.GameObject.SetPropertyOverriden(nameof(FOV), true);
			}
		}

		public void ActivateCamera(NarrativeCameraDolly cameraDolly)
		{
			ZoomPercetage = DefaultZoomPercentage;

			GameObject.Enabled = true;

			narrativeCameraDolly = cameraDolly;

			// InitCamera must come first because SetupCameraParent reads TargetCamera.
			InitCamera();
			SetupCameraParent();

			TargetCamera.FOVMode = CameraComponent.FOVModeType.Vertical;
			TargetCamera.FOV = Angle.FromDegrees(FOV);
			World.MainCamera = TargetCamera;

			// Recorded after the parent setup, so ResetCamera returns to this post-setup pose.
			defaultCameraWorldPosition = TargetCamera.GameObject.WorldPosition;
			defaultCameraOrientation = TargetCamera.GameObject.WorldRotation;

			// Resetting both together keeps UpdateDolly's difference calculation consistent from
			// the centered state.
			currentDollyRotationDegrees = 0;
			DollyPercentage = 50;

			CurrentPanOffset = Vector2.Zero;

			// ProcessInput receives world input events through this hook.
			inputHook = new InputHook(ProcessInput, 30, World);

			PropertyChanged += NarrativeCamera_PropertyChanged;

			activated = true;
		}

		private void InitCamera()
		{
			TargetCamera = GetComponent<CameraComponent>();
			if (TargetCamera == null)
			{
				TargetCamera = GameObject.AddComponent<CameraComponent>();
				// Copies the aspect ratio from the current main camera, so this must run before
				// World.MainCamera is replaced.
				TargetCamera.TargetAspectRatio = World.MainCamera.TargetAspectRatio;
			}
		}

		public void DeactivateCamera()
		{
			PropertyChanged -= NarrativeCamera_PropertyChanged;

			// The field is nulled now and the hook is disposed later on the world context, so
			// OnStop will not dispose it a second time.
			var oldInputHook = inputHook;
			inputHook = null;
			World.Context.Post(x =>
			{
				oldInputHook?.Dispose();
			}, this);

			ResetCamera();

			if (selfCreatedTargetCamera)
			{
				World.RenderContext.Post(state => GameObject.RemoveComponent(TargetCamera), null);
				selfCreatedTargetCamera = false;
			}

			activated = false;

			GameObject.Enabled = false;
		}

		public override void OnActivate() { }

		public override void OnDeactivate()
		{
			if (!activated)
				return;
		}



		public override void OnStop()
		{
			GameApplication.Instance.AppFocusLost -= Instance_AppFocusLost;
			inputHook?.Dispose();
			inputHook = null;
		}

		#endregion


		#region Camera zoom and dolly functions
		public void UpdateZoom(float percentage)
		{
			// The zoom is absolute: with ZoomRange 2, going from 50 to 60 gives a diff of 10 and
			// moves the camera 20 units forward, and going back to 50 moves it 20 units back.
			percentage = GameMath.Clamp(percentage, 0, 100);

			float diff = percentage - ZoomPercetage;
			ZoomPercetage = percentage;
			TargetCamera.GameObject.WorldPosition += TargetCamera.GameObject.Front * diff * ZoomRange;
			UpdateDolly(DollyPercentage);
		}

		public void UpdateDolly(float percentage)
		{
			// Equal values return early, so repeating a percentage applies no rotation.
			if (DollyPercentage == percentage)
				return;

			DollyPercentage = percentage;
			float percentageNormalized = percentage / 100;
			// With a range of 30, 75 percent normalizes to 0.75 and lerps to 15 degrees. From 0
			// that gives a 15-degree yaw.
			float newDollyRotationDegrees = GameMath.Lerp(-DollyRangeDegrees, DollyRangeDegrees, percentageNormalized);

			float diff = newDollyRotationDegrees - currentDollyRotationDegrees;
			currentDollyRotationDegrees = newDollyRotationDegrees;

			var go = cameraParent == null ? TargetCamera.GameObject : cameraParent;
			MoveOnSphere(Angle.FromDegrees(diff), Angle.Zero, go);
		}

		/// <summary>
		/// Dolly and zoom are absolute percentages, but the pan offset is applied as a delta added
		/// to the current pan.
		/// </summary>
		public void SetFromPhotoData(NarrativePhotoData photoData)
		{
			UpdateDolly(photoData.CameraDollyPercentage);
			UpdateZoom(photoData.CameraZoomPercentage);
			UpdatePanning(photoData.CameraPanOffset);
		}

		#endregion

		#region Camera pan & drag functions
		public void ProcessTouchEvent(object sender, TouchPadEvent touchEvent)
		{
			switch (touchEvent.type)
			{
				case InputEventType.TouchEventDown:
					//  When we are in the middle of a pinch zoom, we could register a new touch in touchPadEvent, but we want to ignore it for panning purposes
					//  Unless we "cancel" this new touch by releasing all previous touches immediately 
					canPan = true;
					// A third simultaneous touch is ignored. A repeated down for an id already
					// tracked clears all touch state instead of being recorded.
					if (touchPositions.Count < 2)
					{
						Vector2 lastTouchPos;
						if (touchPositions.TryGetValue(touchEvent.touchId, out lastTouchPos))
						{
							PinchZoomFailsafeReset();
						}
						else
						{
							lastTouchPosition = new Vector2(touchEvent.pointX, touchEvent.pointY);
							touchPositions[touchEvent.touchId] = lastTouchPosition;
							// When this makes two touches, this takes the pinch baseline distance.
							ResetPinchZoom();
						}
					}
					break;
				case InputEventType.TouchEventMove:
					if (touchPositions.TryGetValue(touchEvent.touchId, out _))
					{
						touchPositions[touchEvent.touchId] = new Vector2(touchEvent.pointX, touchEvent.pointY);
						if (touchPositions.Count == 1 && canPan)
						{
							// Pan delta is measured from the previously moved touch position,
							// which was set on the last down or move.
							UpdatePanning(touchPositions[touchEvent.touchId] - lastTouchPosition);
						}
						else
						{
							UpdatePinchZoom();
							canPan = false;
						}
						lastTouchPosition = touchPositions[touchEvent.touchId];
					}
					break;
				case InputEventType.TouchEventUp:
					// Re-primes the pinch: one remaining touch clears the baseline, and two take a
					// fresh one.
					touchPositions.Remove(touchEvent.touchId);
					ResetPinchZoom();
					break;
			}
		}

		public RenderTarget TakePhoto(float photoRectAbsoluteBoundsWidth, float photoRectAbsoluteBoundsHeight, Vector3 stageScale)
		{
			// Converts the on-screen rectangle into stage units to size the render target.
			var photoWidth = photoRectAbsoluteBoundsWidth / stageScale.X;
			var photoHeight = photoRectAbsoluteBoundsHeight / stageScale.Y;

			var photoCamera = GameObject.AddComponent<CameraComponent>();
			photoCamera.AspectRatio = photoWidth / photoHeight;

			var screenHeightRatio = photoRectAbsoluteBoundsHeight / RenderTarget.ScreenRenderTarget.Height;
			photoCamera.FOVMode = CameraComponent.FOVModeType.Vertical;
			// Scales the vertical angle by the share of screen height the rectangle covers. A
			// rectangle 540 high on a 1080 screen with a 30-degree view gets 15 degrees.
			photoCamera.FOV = TargetCamera.VerticalFov * screenHeightRatio;
			photoCamera.Near = TargetCamera.Near;
			photoCamera.Far = TargetCamera.Far;

			var photoRenderTarget = new RenderTarget((int)photoWidth, (int)photoHeight, PixelFormat.R8G8B8A8_UNorm, DepthFormat.D24_UNorm_S8_UInt, RenderTargetOptions.None);
			World.Render(photoRenderTarget, photoCamera, RenderFilter.NoPostProcess);
			World.FlushRender();

			// The temporary camera is removed after the flush, and the caller owns the returned
			// target.
			GameObject.RemoveComponent(photoCamera);

			return photoRenderTarget;
		}

		public void ResetCamera()
		{
			// Parent and camera both go to the same recorded world pose, the
			// camera-at-parent-origin layout made during activation. The pan offset and
			// percentages are left unchanged.
			if (cameraParent != null)
			{
				cameraParent.WorldPosition = defaultCameraWorldPosition;
				cameraParent.WorldRotation = defaultCameraOrientation;
			}

			if (TargetCamera != null)
			{
				TargetCamera.GameObject.WorldPosition = defaultCameraWorldPosition;
				TargetCamera.GameObject.WorldRotation = defaultCameraOrientation;
			}
		}

		private void MoveOnSphere(Angle yaw, Angle pitch, GameObject go)
		{
			var yawPitchRotation = Quaternion.FromYawPitch(yaw, pitch);

			// Rotates the object's offset from the dolly center while keeping its radius. The same
			// rotation is applied to its orientation so it keeps the same view relative to the
			// center.
			var radius = Vector3.Distance(DollyCenterPosition, go.WorldPosition);
			var direction = (go.WorldPosition - DollyCenterPosition).GetNormalized();
			Vector3 orbitalPos = yawPitchRotation * (direction * radius);

			go.WorldPosition = DollyCenterPosition + orbitalPos;
			go.WorldRotation = yawPitchRotation * go.WorldRotation;
		}

		// this is a simple failsafe to guarantee that the pinch zoom resets after weird touch input circumstances
		private void PinchZoomFailsafeReset()
		{
			pinchZoomLastDistance = 0;
			touchPositions.Clear();
		}

		private void UpdatePanning(Vector2 deltaMovement)
		{
			// X is negated and both axes are scaled. With PanSpeed 0.06, a drag of (100, 50)
			// pixels becomes (-6, 3).
			var dragMovement = new Vector2(-deltaMovement.X * PanSpeed, deltaMovement.Y * PanSpeed);
			CurrentPanOffset += dragMovement; //how much we've dragged the camera

			//if in this frame we went too far with the drag
			if(CurrentPanOffset.Length > MaxPanDistance)
			{
				//save previous value of pan offset for logic
				var ogPanOffset = CurrentPanOffset;

				//clamp the offset and handle excess
				CurrentPanOffset = Vector2.ClampLength(CurrentPanOffset, MaxPanDistance);
				// Keeps only the part of the drag that reaches the limit. With a limit of 10,
				// offset (9,0) and drag (3,0), the offset clamps to (10,0) and the drag shrinks to
				// (1,0).
				dragMovement -= (ogPanOffset - CurrentPanOffset);
			}

			// The drag is rotated by the camera's local rotation, so panning follows the camera's
			// orientation under its parent.
			TargetCamera.GameObject.LocalPosition += TargetCamera.GameObject.LocalRotation * new Vector3(dragMovement, 0f);
		}

		#endregion

		#region Input handling

		private bool ProcessInput(InputEvent inputEvent)
		{
			if (inputEvent.type == InputEventType.MouseWheel)
			{
				// A wheel value of 100 adds 2 percent on Win32 and 200 on other platforms, before
				// clamping.
				if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32)
					UpdateZoom(ZoomPercetage + ((MouseEvent)inputEvent).wheel * 0.01f * 2);
				else
					UpdateZoom(ZoomPercetage + ((MouseEvent)inputEvent).wheel * 2);

				return true;
			}
			else if (inputEvent.type == InputEventType.TouchEventDown
				|| inputEvent.type == InputEventType.TouchEventMove
				|| inputEvent.type == InputEventType.TouchEventUp)
			{
				ProcessTouchEvent(this, (TouchPadEvent)inputEvent);
				return true;
			}
			// Returns true only for wheel and touch events, which this handler consumes.
			return false;
		}

		private void ResetPinchZoom()
		{
			// Fewer than two touches clears the baseline, more than two clears all touch state,
			// and exactly two measures the new baseline.
			if (touchPositions.Count < 2)
			{
				pinchZoomLastDistance = 0;
			}
			else if (touchPositions.Count > 2)
			{
				PinchZoomFailsafeReset();
			}
			else
			{
				pinchZoomLastDistance = Vector2.Distance(touchPositions.First().Value, touchPositions.Last().Value);
			}
		}

		private void UpdatePinchZoom()
		{
			var distance = Vector2.Distance(touchPositions.First().Value, touchPositions.Last().Value);
			// Fingers spreading from 200 to 250 pixels at sensitivity 0.2 add 10 percent of zoom.
			var delta = (distance - pinchZoomLastDistance) * ZoomSensitivity;
			pinchZoomLastDistance = distance;

			UpdateZoom(ZoomPercetage + delta);
		}

		#endregion

		private void NarrativeCamera_PropertyChanged(Component sender, string propertyName)
		{
			if (propertyName == nameof(FOV))
			{
				TargetCamera.FOV = Angle.FromDegrees(FOV);
			}
		}

		// app focus lost can be triggered (Android)  while we're still touching
		private void Instance_AppFocusLost()
		{
			PinchZoomFailsafeReset();
		}

		/// <summary>
		/// Debug command that resets the first active NarrativeCamera in the world to its recorded
		/// pose.
		/// </summary>
		[Debug("Debug")]
		public static void ResetCameraPhotoShoot()
		{
			var camera = GameApplication.Instance.World.EnumerateActiveComponents<NarrativeCamera>().FirstOrDefault();
			camera?.ResetCamera();
		}
	}
}
