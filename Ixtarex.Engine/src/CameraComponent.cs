/*
 * Wraps a native camera object, forwarding its projection settings, matrices and screen/world
 * conversions to "nativeengine" through the handle from INativeReference.Self. Movement, orbiting,
 * look-at, the angle-based frustum test and picking rays are worked out in managed code from the
 * owning GameObject's transform, using FOV, AspectRatio, Near, Far and Magnification read back
 * from the native side. Activation and deactivation keep World.MainCamera pointing at a camera:
 * the first non-editor-only camera to activate claims it, and a camera releases it only if it
 * still holds it. Near and Far are clamped against each other, so the order in which they are set
 * decides what gets stored.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
	[Scriptable]
	[Component("Graphics/Camera", false)]
	[KeepInHeadlessMode( false )]
	public class CameraComponent : SceneNodeComponent, IFastAccess
	{
		/// <summary>
		/// Passed unchanged to the native SetFOVMode; VerticalFov and HorizontalFov below are
		/// computed the same way whatever the mode.
		/// </summary>
		public enum FOVModeType
		{
			Horizontal,
			Vertical
		}

		/// <summary>
		/// A raw native pointer fetched on every read, with no managed wrapper around it.
		/// </summary>
		public IntPtr RenderCameraSceneNode
		{
			get
			{
				return GetRenderCameraSceneNode_private();
			}
		}

		/// <summary>
		/// Bit flags: All is 3, so Projection and View can be combined; the value reaches the
		/// native ApplyTransform calls unchanged.
		/// </summary>
		public enum CameraTransformBit
		{
			Projection = 1,
			View = 2,
			All = Projection | View
		};

		[DllImport( "nativeengine", CallingConvention=CallingConvention.Cdecl )]
		private static extern IntPtr CameraComponent_Construct();

		/// <summary>
		/// Passes IntPtr.Zero to the scene-node constructor.
		/// </summary>
		public CameraComponent() : this( IntPtr.Zero ) { }

		public CameraComponent( IntPtr sceneNode ) : base( sceneNode ) { }

		protected override void OnCreate()
		{
			base.OnCreate();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Editor-only cameras never claim the main slot, and an existing main camera is never
			// replaced here, so among several cameras the first one activated wins unless the Main
			// setter is used.
			if ( !IsEditorOnly() && World.MainCamera == null )
			{
				World.MainCamera = this;
			}
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			// Casting both sides to object forces a reference comparison, bypassing any ==
			// overload, so only this exact instance clears the slot; no replacement camera is
			// chosen here.
			if ( (object)World.MainCamera == (object)this )
			{
				World.MainCamera = null;
			}
		}

		/// <summary>
		/// renderInfo is not used; the call only forwards to the native side.
		/// </summary>
		public override void OnBeforeRender( RenderInfo renderInfo )
		{
			OnBeforeRender_private();
		}

		/// <summary>
		/// right, up and forward are in the camera's own axes because the input vector is rotated
		/// by the world rotation, so forward = 1 moves one unit along the viewing direction; the
		/// camera's rotation is not changed.
		/// </summary>
		public void Move( float right, float up, float forward, bool lockPlane = false )
		{
			Quaternion rotation = GameObject.WorldRotation;
			if ( lockPlane )
			{
				// Prepends the rotation that takes the camera's up onto world Up, so the rotated
				// right and front lie flat: forward and right stay horizontal even when the camera
				// is pitched, and up moves straight along world Up. Only the local copy of the
				// rotation changes.
				rotation = Quaternion.FromToRotation( rotation * Vector3.Up, Vector3.Up ) * rotation;
			}
			Vector3 displacement = rotation * ( Vector3.Right * right + Vector3.Up * up + Vector3.Front * forward );
			// The displacement is computed in world axes and added to WorldPosition.
			GameObject.WorldPosition = GameObject.WorldPosition + displacement;
		}

		public void MoveWorldPosition( Vector3 direction )
		{
			// The direction is not rotated, so (0, 1, 0) always moves one unit along world Y.
			GameObject.WorldPosition = GameObject.WorldPosition + direction;
		}

		public void SetYawPitch( Angle yaw, Angle pitch )
		{
			// Replaces LocalRotation outright, relative to the parent and with no roll, so the
			// angles are absolute, not added to the current ones.
			GameObject.LocalRotation = Quaternion.FromYawPitch( yaw, pitch );
		}

		/// <summary>
		/// Moves the camera on a sphere around aroundPoint, keeping its distance; yaw and pitch are
		/// increments. Only WorldPosition changes, so a caller that wants the camera to face the
		/// point pairs this with LookAt.
		/// </summary>
		public void Orbit( Vector3 aroundPoint, Angle yaw, Angle pitch, Angle maxPitch )
		{
			Vector3 offset = GameObject.WorldPosition - aroundPoint;
			float distance = offset.Length;
			// Yaw is measured in the XZ plane from +X toward +Z. The x and z below are rebuilt
			// with the same convention, so a yaw of 0 leaves the azimuth unchanged.
			Angle currentYaw = GameMath.Atan2( offset.Z, offset.X );
			float planarDistance = GameMath.Sqrt( offset.X * offset.X + offset.Z * offset.Z );
			// planarDistance is never negative, so this elevation starts out between -90° and 90°.
			Angle currentPitch = GameMath.Atan2( offset.Y, planarDistance );
			Angle newYaw = currentYaw + yaw;
			currentPitch += pitch;
			// The pitch is wrapped into the signed range and then clamped: at 70° with pitch +30°
			// and maxPitch 80°, 100° becomes 80°. Yaw is never clamped. A maxPitch above 90° lets
			// cos(pitch) go negative, which flips x and z and moves the camera to the opposite
			// azimuth.
			currentPitch = currentPitch.Normalize( AngleNormalizeMode.Signed );
			currentPitch = currentPitch.Clamp( -maxPitch, maxPitch );
			// Builds a unit direction and scales it by the original distance, so the radius is
			// kept; at distance 0 the camera stays on the point. Example: offset (10, 0, 0), yaw
			// 90°, pitch 0 gives (0, 0, 10).
			float x = GameMath.Cos( newYaw ) * GameMath.Cos( currentPitch );
			float z = GameMath.Sin( newYaw ) * GameMath.Cos( currentPitch );
			float y = GameMath.Sin( currentPitch );
			GameObject.WorldPosition = aroundPoint + new Vector3( x, y, z ) * distance;
		}

		/// <summary>
		/// Stored natively as a float in radians, with no clamping here; VerticalFov reads a
		/// separate native value, not this one.
		/// </summary>
		public Angle FOV
		{
			get
			{
				return Angle.FromRadians( FOV_private );
			}
			set
			{
				FOV_private = value.Radians;
			}
		}

		public void LookAt( Vector3 point, Vector3 up )
		{
			GameObject.WorldRotation = Quaternion.LookRotation( ( point - GameObject.WorldPosition ).GetNormalized(), up );
		}

		/// <summary>
		/// Only an angle test: the signed angle around the camera's Up is compared with half the
		/// horizontal FOV, and the one around Right with half the vertical FOV. The comparisons are
		/// strict, so a point exactly on an edge counts as outside. Near and Far are not consulted,
		/// so distance never excludes a point.
		/// </summary>
		public bool IsInFrustum( Vector3 point )
		{
			Vector3 direction = point - GameObject.WorldPosition;
			Vector3 front = GameObject.Front;
			Angle horizontalAngle = Vector3.AngleAroundAxis( direction, front, GameObject.Up );
			Angle verticalAngle = Vector3.AngleAroundAxis( direction, front, GameObject.Right );
			Angle halfVertical = VerticalFov / 2f;
			Angle halfHorizontal = HorizontalFov / 2f;
			return horizontalAngle < halfHorizontal && horizontalAngle > -halfHorizontal && verticalAngle < halfVertical && verticalAngle > -halfVertical;
		}

		public float Near
		{
			get
			{
				return Near_private;
			}
			set
			{
				// Clamped to [0, current Far]: with Far at 1000, setting Near to 2000 stores 1000.
				// When raising both, set Far first.
				Near_private = GameMath.Clamp( value, 0f, Far_private );
			}
		}

		public float Far
		{
			get
			{
				return Far_private;
			}
			set
			{
				// Clamped to [current Near, 200000]: with Near at 0.1, setting -5 stores 0.1 and
				// 500000 stores 200000. When lowering both, set Near first.
				Far_private = GameMath.Clamp( value, Near_private, 200000f );
			}
		}

		/// <summary>
		/// Read from the native ActualFOVY value in radians on every access.
		/// </summary>
		public Angle VerticalFov
		{
			get
			{
				return Angle.FromRadians( ActualFOVY_private );
			}
		}

		/// <summary>
		/// Derived on each read from VerticalFov and the current AspectRatio, never stored.
		/// </summary>
		public Angle HorizontalFov
		{
			get
			{
				return FovVtoFovH( VerticalFov, AspectRatio );
			}
		}

		/// <summary>
		/// Scales the tangent of the half angle, not the angle itself: a vertical FOV of 90° with
		/// aspect 16/9 gives 2·atan(1.778) ≈ 121.3°, and an aspect of 1 returns the vertical FOV
		/// unchanged.
		/// </summary>
		private static Angle FovVtoFovH( Angle fovy, float aspectRatio )
		{
			return 2f * GameMath.Atan( aspectRatio * GameMath.Tan( fovy / 2f ) );
		}

		/// <summary>
		/// Passed straight through; in orthographic mode ScreenRatioToWorld uses it as the half
		/// height of the view, so a screen ratio Y of 0 maps to +Magnification.
		/// </summary>
		public float Magnification
		{
			get
			{
				return Magnification_private;
			}
			set
			{
				Magnification_private = value;
			}
		}

		/// <summary>
		/// The result lives in a stack Vector3 whose address goes to the IntPtr overload; the
		/// native side fills it and its bool is returned as is.
		/// </summary>
		public unsafe bool WorldToScreenRatio( Vector3 worldPosition, out Vector3 screenPos )
		{
			Vector3 result = Vector3.Zero;
			bool visible = WorldToScreenRatio( worldPosition, (IntPtr)(&result) );
			screenPos = result;
			return visible;
		}

		public Vector3[] FrustumCoord
		{
			get
			{
				// Reads eight consecutive Vector3 values from the native pointer, stepping by the
				// marshalled size; the native buffer is only read, not freed here, and each call
				// returns a new array.
				int stride = Marshal.SizeOf( typeof( Vector3 ) );
				IntPtr coords = GetFrustumCoord_private();
				Vector3[] corners = new Vector3[8];
				for ( int i = 0; i < 8; i++ )
				{
					IntPtr corner = coords + stride * i;
					corners[i] = (Vector3)Marshal.PtrToStructure( corner, typeof( Vector3 ) );
				}
				// The corners go through GameObject.WorldToObject before being returned.
				GameObject.WorldToObject( corners );
				return corners;
			}
		}

		public void SetProjectionOffset( Vector2 offset )
		{
			ProjectionOffset_private = offset;
		}

		/// <summary>
		/// Reads false when World is null. Setting true claims the main slot, but setting false
		/// does nothing, so it never clears the slot.
		/// </summary>
		public bool Main
		{
			get
			{
				return World != null && (object)World.MainCamera == (object)this;
			}
			set
			{
				if ( value && World != null )
				{
					World.MainCamera = this;
				}
			}
		}

		/// <summary>
		/// Turns pixels into the 0..1 ratio ScreenRatioToWorld expects: (960, 540) on a 1920×1080
		/// screen gives (0.5, 0.5), a ray straight along Front.
		/// </summary>
		public Line3 ScreenToWorld( Vector2 screenPosition, Vector2 screenSize )
		{
			return ScreenRatioToWorld( screenPosition / screenSize );
		}

		/// <summary>
		/// Ratio (0, 0) is the top-left corner and (1, 1) the bottom-right, with Y growing
		/// downward. The returned segment runs from the near plane to the far plane, not from the
		/// camera position.
		/// </summary>
		public Line3 ScreenRatioToWorld( Vector2 screenRatio )
		{
			if ( !IsOrthogonal )
			{
				// Half extents of the view at depth 1: a horizontal FOV of 90° gives tan 45° = 1,
				// so ratio X 0 points 45° to the left.
				Vector2 halfExtent = new Vector2( GameMath.Tan( HorizontalFov * 0.5f ), GameMath.Tan( VerticalFov * 0.5f ) );
				Vector3 horizontal = Vector3.Right * GameMath.Lerp( -halfExtent.X, halfExtent.X, screenRatio.X );
				Vector3 vertical = Vector3.Up * GameMath.Lerp( halfExtent.Y, -halfExtent.Y, screenRatio.Y );
				// The forward component is 1, so scaling by Near or Far places points at that
				// depth along the view axis, not at that distance. A corner direction with both
				// extents 1 has length √3, so its far end lies √3·Far from the camera.
				Vector3 direction = horizontal + vertical + Vector3.Front;
				direction = GameObject.RotateObjectToWorld( direction );
				Vector3 origin = GameObject.WorldPosition;
				Vector3 farPoint = origin + direction * Far;
				return new Line3( origin + direction * Near, farPoint );
			}
			// Orthographic rays are parallel to Front and offset across the view plane: ratio (1,
			// 0) with aspect 2 and Magnification 5 gives an offset of (10, 5, 0), and the centre
			// gives no offset.
			Vector3 planeOffset = new Vector3( ( screenRatio.X - 0.5f ) * 2f * AspectRatio * Magnification, ( -screenRatio.Y + 0.5f ) * 2f * Magnification, 0f );
			Vector3 nearOffset = planeOffset + Vector3.Front * Near;
			Vector3 farOffset = planeOffset + Vector3.Front * Far;
			nearOffset = GameObject.RotateObjectToWorld( nearOffset );
			farOffset = GameObject.RotateObjectToWorld( farOffset );
			Vector3 position = GameObject.WorldPosition;
			Vector3 end = position + farOffset;
			return new Line3( position + nearOffset, end );
		}

		/// <summary>
		/// Passes the render-pass state's Handle to native code; the overload without a state
		/// passes only the bits.
		/// </summary>
		public void ApplyTransform( CameraComponent.CameraTransformBit transformBits, GraphicsSystem.RenderPassState state )
		{
			ApplyTransform_private( transformBits, state.Handle );
		}

		/// <summary>
		/// Creates the native camera and hands the pointer to InitSelf; every wrapper below reads
		/// it back through INativeReference.Self.
		/// </summary>
		protected override void ConstructNative()
		{
			InitSelf( CameraComponent_Construct(), true );
		}

		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_RecalculateMatrices( IntPtr self );
		/// <summary>
		/// The native functions return a one-byte bool, and C# marshals bool as four bytes by
		/// default, so each bool import and bool parameter here carries MarshalAs U1.
		/// </summary>
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] [ return:MarshalAs( UnmanagedType.U1 ) ] private static extern bool 		CameraComponent_WorldToScreen0( IntPtr self, IntPtr worldPosition, IntPtr screenSize, IntPtr screenPos );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern					void															CameraComponent_WorldToScreen( IntPtr self, IntPtr worldPosition, IntPtr screenSize, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] [ return:MarshalAs( UnmanagedType.U1 ) ] private static extern bool 		CameraComponent_WorldToScreenRatio0( IntPtr self, IntPtr worldPosition, IntPtr screenPos );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern					void															CameraComponent_WorldToScreenRatio( IntPtr self, IntPtr worldPosition, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern 					void															CameraComponent_WorldToView( IntPtr self, IntPtr worldPosition, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern 					void															CameraComponent_ViewToWorld( IntPtr self, IntPtr viewPosition, IntPtr ret );

		/// <summary>
		/// Value arguments are stack copies whose addresses are passed to native code, so those
		/// pointers are valid only during the call; the native side writes its answer into
		/// __result.
		/// </summary>
		protected IntPtr GetRenderCameraSceneNode_private() { return CameraComponent_GetRenderCameraSceneNode_private( ((INativeReference)this).Self ); }
		protected void OnBeforeRender_private() { CameraComponent_OnBeforeRender_private( ((INativeReference)this).Self ); }
		public void RecalculateMatrices() { CameraComponent_RecalculateMatrices( ((INativeReference)this).Self ); }
		public Vector2 WorldToScreen( Vector3 worldPosition, Vector2 screenSize ) { Vector2 __result; unsafe { CameraComponent_WorldToScreen( ((INativeReference)this).Self, (IntPtr)(&worldPosition), (IntPtr)(&screenSize), (IntPtr)(&__result) ); } return __result; }
		public Vector2 WorldToScreenRatio( Vector3 worldPosition ) { Vector2 __result; unsafe { CameraComponent_WorldToScreenRatio( ((INativeReference)this).Self, (IntPtr)(&worldPosition), (IntPtr)(&__result) ); } return __result; }
		public Vector3 WorldToView( Vector3 worldPosition ) { Vector3 __result; unsafe { CameraComponent_WorldToView( ((INativeReference)this).Self, (IntPtr)(&worldPosition), (IntPtr)(&__result) ); } return __result; }
		public Vector3 ViewToWorld( Vector3 viewPosition ) { Vector3 __result; unsafe { CameraComponent_ViewToWorld( ((INativeReference)this).Self, (IntPtr)(&viewPosition), (IntPtr)(&__result) ); } return __result; }
		/// <summary>
		/// screenPos must point to writable memory that the native call fills; the out overload of
		/// WorldToScreenRatio passes a Vector3 for this.
		/// </summary>
		public bool WorldToScreen( Vector3 worldPosition, Vector2 screenSize, IntPtr screenPos ) { unsafe { return CameraComponent_WorldToScreen0( ((INativeReference)this).Self, (IntPtr)(&worldPosition), (IntPtr)(&screenSize), screenPos ); } }
		public bool WorldToScreenRatio( Vector3 worldPosition, IntPtr screenPos ) { unsafe { return CameraComponent_WorldToScreenRatio0( ((INativeReference)this).Self, (IntPtr)(&worldPosition), screenPos ); } }
		public Vector2 WorldToScreenRatio( Vector3 worldPosition, Vector2 screenDisplacement ) { Vector2 __result; unsafe { CameraComponent_WorldToScreenRatio1( ((INativeReference)this).Self, (IntPtr)(&worldPosition), (IntPtr)(&screenDisplacement), (IntPtr)(&__result) ); } return __result; }
		public float GetFrustumWidth( Vector3 pos ) { unsafe { return CameraComponent_GetFrustumWidth( ((INativeReference)this).Self, (IntPtr)(&pos) ); } }
		public bool IsInFrustumCone( Vector3 point ) { unsafe { return CameraComponent_IsInFrustumCone( ((INativeReference)this).Self, (IntPtr)(&point) ); } }
		protected IntPtr GetFrustumCoord_private() { return CameraComponent_GetFrustumCoord_private( ((INativeReference)this).Self ); }
		public void ApplyTransform( CameraComponent.CameraTransformBit transformBits ) { CameraComponent_ApplyTransform( ((INativeReference)this).Self, transformBits ); }
		protected void ApplyTransform_private( CameraComponent.CameraTransformBit transformBits, IntPtr state ) { CameraComponent_ApplyTransform_private( ((INativeReference)this).Self, transformBits, state ); }

		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern 					void															CameraComponent_GetRightVector( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern 					void															CameraComponent_GetUpVector( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern 					void															CameraComponent_GetFrontVector( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern 					void															CameraComponent_WorldToScreenRatio1( IntPtr self, IntPtr worldPosition, IntPtr screenDisplacement, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern 					float 															CameraComponent_GetFrustumWidth( IntPtr self, IntPtr pos );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] [ return:MarshalAs( UnmanagedType.U1 ) ] private static extern bool 		CameraComponent_IsInFrustumCone( IntPtr self, IntPtr point );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern IntPtr CameraComponent_GetFrustumCoord_private( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_ApplyTransform( IntPtr self, CameraComponent.CameraTransformBit transformBits );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_ApplyTransform_private( IntPtr self, CameraComponent.CameraTransformBit transformBits, IntPtr state );

		/// <summary>
		/// Read from the native camera, whereas IsInFrustum and ScreenRatioToWorld use the
		/// GameObject's own transform.
		/// </summary>
		public Vector3 RightVector { get { Vector3 __return; unsafe{ CameraComponent_GetRightVector( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } }
		public Vector3 UpVector { get { Vector3 __return; unsafe{ CameraComponent_GetUpVector( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } }
		public Vector3 FrontVector { get { Vector3 __return; unsafe{ CameraComponent_GetFrontVector( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } }

		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_GetProjectionOffset_private( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetProjectionOffset_private( IntPtr self, IntPtr value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern IntPtr CameraComponent_GetRenderCameraSceneNode_private( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_OnBeforeRender_private( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetNear_private( IntPtr self, float value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern float CameraComponent_GetNear_private( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetFar_private( IntPtr self, float value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern float CameraComponent_GetFar_private( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern float CameraComponent_GetAspectRatio( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetAspectRatio( IntPtr self, float value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetFOVMode( IntPtr self, CameraComponent.FOVModeType value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern CameraComponent.FOVModeType CameraComponent_GetFOVMode( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetFOV_private( IntPtr self, float value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern float CameraComponent_GetFOV_private( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern float CameraComponent_GetActualFOVY_private( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetTargetAspectRatio( IntPtr self, float value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern float CameraComponent_GetTargetAspectRatio( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetClear( IntPtr self, [ MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1) ] bool value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] [ return:MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1) ] private static extern bool CameraComponent_GetClear( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetClearColor( IntPtr self, IntPtr value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_GetClearColor( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetIsOrthogonal( IntPtr self, [ MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1) ] bool value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] [ return:MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1) ] private static extern bool CameraComponent_GetIsOrthogonal( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_SetMagnification_private( IntPtr self, float value );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern float CameraComponent_GetMagnification_private( IntPtr self );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_GetProjection( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_GetView( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_GetViewProjection( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_GetViewProjectionInverse( IntPtr self, IntPtr ret );
		[ DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl ) ] private static extern void CameraComponent_GetProjectionInverse( IntPtr self, IntPtr ret );

		/// <summary>
		/// These native-backed properties do no managed checks; the Near/Far clamping exists only
		/// in the public Near and Far, so writing Near_private or Far_private directly bypasses it.
		/// </summary>
		protected float Near_private { get { return CameraComponent_GetNear_private( ((INativeReference)this).Self ); } set { CameraComponent_SetNear_private( ((INativeReference)this).Self, value ); } }
		protected float Far_private { get { return CameraComponent_GetFar_private( ((INativeReference)this).Self ); } set { CameraComponent_SetFar_private( ((INativeReference)this).Self, value ); } }
		public float AspectRatio { get { return CameraComponent_GetAspectRatio( ((INativeReference)this).Self ); } set { CameraComponent_SetAspectRatio( ((INativeReference)this).Self, value ); } }
		public CameraComponent.FOVModeType FOVMode { get { return CameraComponent_GetFOVMode( ((INativeReference)this).Self ); } set { CameraComponent_SetFOVMode( ((INativeReference)this).Self, value ); } }
		protected float FOV_private { get { return CameraComponent_GetFOV_private( ((INativeReference)this).Self ); } set { CameraComponent_SetFOV_private( ((INativeReference)this).Self, value ); } }
		protected float ActualFOVY_private { get { return CameraComponent_GetActualFOVY_private( ((INativeReference)this).Self ); } }
		public float TargetAspectRatio { get { return CameraComponent_GetTargetAspectRatio( ((INativeReference)this).Self ); } set { CameraComponent_SetTargetAspectRatio( ((INativeReference)this).Self, value ); } }
		public bool Clear { get { return CameraComponent_GetClear( ((INativeReference)this).Self ); } set { CameraComponent_SetClear( ((INativeReference)this).Self, value ); } }
		/// <summary>
		/// Both directions pass the address of a stack copy of the Color.
		/// </summary>
		public Color ClearColor { get { Color __return; unsafe{ CameraComponent_GetClearColor( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } set { unsafe{ CameraComponent_SetClearColor( ((INativeReference)this).Self, (IntPtr)(&value) ); } } }
		public bool IsOrthogonal { get { return CameraComponent_GetIsOrthogonal( ((INativeReference)this).Self ); } set { CameraComponent_SetIsOrthogonal( ((INativeReference)this).Self, value ); } }
		protected float Magnification_private { get { return CameraComponent_GetMagnification_private( ((INativeReference)this).Self ); } set { CameraComponent_SetMagnification_private( ((INativeReference)this).Self, value ); } }
		/// <summary>
		/// Each matrix getter copies a fresh matrix out of native code on every read, so a loop
		/// using one repeatedly should hold it in a local.
		/// </summary>
		public Matrix4 Projection { get { Matrix4 __return; unsafe{ CameraComponent_GetProjection( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } }
		public Matrix4 View { get { Matrix4 __return; unsafe{ CameraComponent_GetView( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } }
		public Matrix4 ViewProjection { get { Matrix4 __return; unsafe{ CameraComponent_GetViewProjection( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } }
		public Matrix4 ViewProjectionInverse { get { Matrix4 __return; unsafe{ CameraComponent_GetViewProjectionInverse( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } }
		public Matrix4 ProjectionInverse { get { Matrix4 __return; unsafe{ CameraComponent_GetProjectionInverse( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } }
		/// <summary>
		/// Publicly this can only be written, through SetProjectionOffset.
		/// </summary>
		protected Vector2 ProjectionOffset_private { get { Vector2 __return; unsafe{ CameraComponent_GetProjectionOffset_private( ((INativeReference)this).Self, (IntPtr)(&__return) ); }  return __return; } set { unsafe{ CameraComponent_SetProjectionOffset_private( ((INativeReference)this).Self, (IntPtr)(&value) ); } } }
	}
}
