/*
 * Wraps a native 2D physics body from the NativeBox2D library as an engine component and keeps it
 * in step with its GameObject's transform. The constructor creates the native body, and apart from
 * destruction, the wrapper's members reach the library through the Self handle, which throws once
 * the handle is cleared. Create and start push the GameObject's world position and facing into the
 * body; start also attaches the enabled, active sibling Collider2D components, which stop clears
 * again. Each update copies an awake dynamic body's simulated position and rotation back onto the
 * GameObject, and enable or active changes switch simulation on or off. Disposal raises Disposing,
 * then destroys the owned native body.
 */
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [Component("Physics/RigidBody2D", false)]
    public class RigidBody2D : Component, IDisposable, INativeReference
    {
        /// <summary>
        /// The body type is kept in the bodyType field as well as sent to the native body, so this
        /// getter, the Is* checks and OnUpdate read the managed copy without a native call; the
        /// setter updates the field first, then the library.
        /// </summary>
        public RigidBodyType2D BodyType
        {
            get
            {
                return this.bodyType;
            }
            set
            {
                this.bodyType = value;
                this.SetBodyType_private(value);
            }
        }

        /// <summary>
        /// The string refers by name to the IsStatic property below, so renaming that property
        /// means updating this string and the one on CollisionDetectionMode.
        /// </summary>
        [VisibleIfNot("IsStatic")]
        public bool FreezeRotation
        {
            get
            {
                return this.isFreezedRotation;
            }
            // Like BodyType, the flag is cached in isFreezedRotation, which OnUpdate checks before
            // copying rotation, and is also forwarded to the native body.
            set
            {
                this.isFreezedRotation = value;
                this.SetFreezeRotation_private(value);
            }
        }

        /// <summary>
        /// Private, yet referred to by name from the VisibleIf attributes on LinearDrag,
        /// AngularDrag, GravityScale and ContinuousForce.
        /// </summary>
        private bool IsDynamic
        {
            get
            {
                return this.BodyType == RigidBodyType2D.Dynamic;
            }
        }

        /// <summary>
        /// These checks compare the cached bodyType, not a value read back from the native body.
        /// </summary>
        public bool IsKinematic
        {
            get
            {
                return this.BodyType == RigidBodyType2D.Kinematic;
            }
        }

        public bool IsStatic
        {
            get
            {
                return this.BodyType == RigidBodyType2D.Static;
            }
        }

        /// <summary>
        /// The native body is created first because Simulated and the other wrapper members need a
        /// live handle; simulation starts off and is later switched by the status-changed handler
        /// from the enabled and active flags.
        /// </summary>
        public RigidBody2D()
        {
            this.ConstructNative();
            this.Simulated = false;
        }

        /// <summary>
        /// Pushes the GameObject's current transform into the body and subscribes to status
        /// changes; OnDestroy removes the same handler, so the two must stay paired.
        /// </summary>
        protected override void OnCreate()
        {
            this.SetPositionAndRotationFromGameObject();
            base.OnStatusChanged += this.RigidBody2D_OnStatusChanged;
        }

        protected override void OnDestroy()
        {
            base.OnStatusChanged -= this.RigidBody2D_OnStatusChanged;
        }

        /// <summary>
        /// The transform is pushed again here so the body starts from where the GameObject is at
        /// start time, not where it was at creation.
        /// </summary>
        public override void OnStart()
        {
            this.SetPositionAndRotationFromGameObject();
            foreach (Collider2D collider2D in base.GetComponents<Collider2D>())
            {
                // Colliders that are disabled or inactive at this point are skipped, and this
                // method does not revisit them later.
                if (collider2D.Enabled && collider2D.Active)
                {
                    this.AttachCollider(((INativeReference)collider2D).Self);
                }
            }
        }

        /// <summary>
        /// Removes every collider attachment from the native body, undoing what OnStart attached.
        /// </summary>
        public override void OnStop()
        {
            this.ClearAttachedColliders();
        }

        /// <summary>
        /// Copies physics results back only for a dynamic body the library reports as awake;
        /// kinematic and static bodies, and sleeping dynamic ones, leave the transform untouched.
        /// </summary>
        public override void OnUpdate()
        {
            if (this.bodyType == RigidBodyType2D.Dynamic && this.IsAwake())
            {
                // Z comes from the GameObject because the body is 2D: with the object at (3, 4,
                // 10) and the body at (5, 2), the new world position is (5, 2, 10).
                base.GameObject.WorldPosition = new Vector3(this.GetPosition_private(), base.GameObject.WorldPosition.Z);
                if (!this.isFreezedRotation)
                {
                    // The body's angle in radians becomes a rotation about Vector3.Back; when
                    // rotation is frozen this step is skipped and the GameObject keeps its current
                    // rotation.
                    base.GameObject.WorldRotation = Quaternion.FromAngleAxis(Angle.FromRadians(this.GetRotation_private()), Vector3.Back);
                }
            }
        }

        /// <summary>
        /// Moves the GameObject and the native body together so they agree at once; moving only the
        /// GameObject would let OnUpdate overwrite it with the old body position for an awake
        /// dynamic body.
        /// </summary>
        public void SetPosition(Vector2 pos)
        {
            base.GameObject.WorldPosition = new Vector3(pos, base.GameObject.WorldPosition.Z);
            this.SetPosition_private(pos);
        }

        /// <summary>
        /// Same pairing as SetPosition for rotation: the GameObject turns about Vector3.Back and
        /// the native body receives the angle in radians.
        /// </summary>
        public void SetRotation(Angle angle)
        {
            base.GameObject.WorldRotation = Quaternion.FromAngleAxis(angle, Vector3.Back);
            this.SetRotation_private(angle.Radians);
        }

        /// <summary>
        /// Derives the body angle from the GameObject's Right axis in the XY plane; for Right = (0,
        /// 1, 0), Atan2(1, 0) gives 90 degrees, and for Right = (-1, 0, 0), Atan2(0, -1) gives 180
        /// degrees.
        /// </summary>
        private void SetPositionAndRotationFromGameObject()
        {
            Vector2 pos = new Vector2(base.GameObject.WorldPosition);
            this.SetPosition_private(pos);
            Vector3 right = base.GameObject.Right;
            Angle angle = GameMath.Atan2(right.Y, right.X);
            this.SetRotation_private(angle.Radians);
        }

        /// <summary>
        /// Acts only when the enabled or active flag changed, then simulates the body exactly when
        /// both are true; other status changes leave Simulated as it was.
        /// </summary>
        private void RigidBody2D_OnStatusChanged(object sender, StatusChangedArgs e)
        {
            if (e.EnableChanged || e.ActiveChanged)
            {
                this.Simulated = (e.IsEnabled && e.IsActive);
            }
        }

        /// <summary>
        /// Once CloseHandle has destroyed the body and zeroed the field, this throws
        /// ObjectDisposedException, so a wrapper call fails in managed code instead of passing a
        /// zero pointer to the library.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (this.self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + base.GetType().Name + " is disposed.");
                }
                return this.self;
            }
        }

        /// <summary>
        /// Raised by Dispose2 when disposing is true, before the handle is closed, so handlers can
        /// still reach the native body through Self.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Records the native handle and whether this wrapper owns it; with autoDestroy false the
        /// finalizer is suppressed and CloseHandle leaves the handle alone, so something else must
        /// destroy it.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            this.self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys the native body only when a handle exists and this wrapper owns it, then zeroes
        /// the field so a second call does nothing and Self starts throwing.
        /// </summary>
        private void CloseHandle()
        {
            if (this.self != IntPtr.Zero && this.autoDestroy)
            {
                RigidBody2D.RigidBody2D_Destruct(this.self);
                this.self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs the full dispose path and suppresses the finalizer, so its console warning appears
        /// only for objects that were never disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose2(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Public entry point that forwards to the explicit interface implementation, so callers
        /// need no cast to IDisposable.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops. The event is copied to a local before the
        /// null check so that a handler removed on another thread between check and call cannot
        /// cause a null invocation.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            if (disposing)
            {
                Action disposing2 = this.Disposing;
                if (disposing2 != null)
                {
                    disposing2();
                }
            }
            this.CloseHandle();
            this.disposed = true;
        }

        /// <summary>
        /// Writes a warning to the console when the collector finalizes a wrapper whose Dispose was
        /// never called.
        /// </summary>
        ~RigidBody2D()
        {
            Console.WriteLine("WARNING: Object of type RigidBody2D was not disposed");
        }

        /// <summary>
        /// Virtual, so a subclass can override how its native object is created; this version
        /// creates a body and marks it as owned, so disposal destroys it.
        /// </summary>
        protected virtual void ConstructNative()
        {
            this.InitSelf(RigidBody2D.RigidBody2D_Construct(), true);
        }

        protected void SetBodyType_private(RigidBodyType2D value)
        {
            RigidBody2D.RigidBody2D_SetBodyType_private(((INativeReference)this).Self, value);
        }

        /// <summary>
        /// Native getters for vectors fill a caller-supplied buffer: the address of an
        /// uninitialized local is passed, the library writes into it, and the local is returned by
        /// value. The pointer refers to the stack and is valid only during the call;
        /// GetPosition_private, LinearVelocity and ContinuousForce use the same pattern.
        /// </summary>
        public unsafe Vector2 GetCenterOfMass()
        {
            IntPtr self = ((INativeReference)this).Self;
            Vector2 vector;
            IntPtr ret = new IntPtr(&vector);
            RigidBody2D.RigidBody2D_GetCenterOfMass(self, ret);
            return vector;
        }

        protected void SetFreezeRotation_private(bool value)
        {
            RigidBody2D.RigidBody2D_SetFreezeRotation_private(((INativeReference)this).Self, value);
        }

        protected unsafe Vector2 GetPosition_private()
        {
            IntPtr self = ((INativeReference)this).Self;
            Vector2 vector;
            IntPtr ret = new IntPtr(&vector);
            RigidBody2D.RigidBody2D_GetPosition_private(self, ret);
            return vector;
        }

        /// <summary>
        /// Vector inputs go the other way: the address of the by-value parameter copy is passed, so
        /// the library reads it during the call and the caller's own variable cannot be altered.
        /// </summary>
        protected unsafe void SetPosition_private(Vector2 newPos)
        {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr newPosPtr = new IntPtr(&newPos);
            RigidBody2D.RigidBody2D_SetPosition_private(self, newPosPtr);
        }

        protected float GetRotation_private()
        {
            return RigidBody2D.RigidBody2D_GetRotation_private(((INativeReference)this).Self);
        }

        protected void SetRotation_private(float value)
        {
            RigidBody2D.RigidBody2D_SetRotation_private(((INativeReference)this).Self, value);
        }

        /// <summary>
        /// Force and mode go straight to the library, which decides how each ForceMode2D value is
        /// applied.
        /// </summary>
        public unsafe void AddForce(Vector2 force, ForceMode2D mode)
        {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr forcePtr = new IntPtr(&force);
            RigidBody2D.RigidBody2D_AddForce(self, forcePtr, mode);
        }

        /// <summary>
        /// Both vectors are passed by the address of their parameter copies, as in
        /// SetPosition_private.
        /// </summary>
        public unsafe void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr forcePtr = new IntPtr(&force);
            IntPtr positionPtr = new IntPtr(&position);
            RigidBody2D.RigidBody2D_AddForceAtPosition(self, forcePtr, positionPtr, mode);
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            RigidBody2D.RigidBody2D_AddTorque(((INativeReference)this).Self, torque, mode);
        }

        /// <summary>
        /// IsAwake and IsSleeping are separate native queries; OnUpdate relies on IsAwake alone.
        /// </summary>
        public bool IsAwake()
        {
            return RigidBody2D.RigidBody2D_IsAwake(((INativeReference)this).Self);
        }

        public bool IsSleeping()
        {
            return RigidBody2D.RigidBody2D_IsSleeping(((INativeReference)this).Self);
        }

        /// <summary>
        /// Takes a raw native collider handle, such as OnStart obtains from each Collider2D's Self,
        /// not a Collider2D object.
        /// </summary>
        public void AttachCollider(IntPtr collider)
        {
            RigidBody2D.RigidBody2D_AttachCollider(((INativeReference)this).Self, collider);
        }

        public void DetachCollider(IntPtr collider)
        {
            RigidBody2D.RigidBody2D_DetachCollider(((INativeReference)this).Self, collider);
        }

        public void ClearAttachedColliders()
        {
            RigidBody2D.RigidBody2D_ClearAttachedColliders(((INativeReference)this).Self);
        }

        /// <summary>
        /// These imports bind to exported NativeBox2D functions with the cdecl convention, each
        /// taking the body handle first; a name that does not match an export throws
        /// EntryPointNotFoundException on first call.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_Destruct(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr RigidBody2D_Construct();

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetBodyType_private(IntPtr self, RigidBodyType2D value);

        /// <summary>
        /// U1 marshals bool as a single byte instead of the four-byte Win32 BOOL that P/Invoke uses
        /// by default.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool RigidBody2D_GetSimulated(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetSimulated(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool RigidBody2D_GetSleepingAllowed(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetSleepingAllowed(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float RigidBody2D_GetLinearDrag(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetLinearDrag(IntPtr self, float value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float RigidBody2D_GetAngularDrag(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetAngularDrag(IntPtr self, float value);

        /// <summary>
        /// Vector-valued getters take an output pointer instead of returning a struct; see
        /// GetCenterOfMass for how the wrappers supply it.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_GetLinearVelocity(IntPtr self, IntPtr ret);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetLinearVelocity(IntPtr self, IntPtr velocity);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float RigidBody2D_GetAngularVelocity(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetAngularVelocity(IntPtr self, float value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_GetCenterOfMass(IntPtr self, IntPtr ret);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern CollisionDetectionMode2D RigidBody2D_GetCollisionDetectionMode(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetCollisionDetectionMode(IntPtr self, CollisionDetectionMode2D value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetFreezeRotation_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float RigidBody2D_GetGravityScale(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetGravityScale(IntPtr self, float value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_GetContinuousForce(IntPtr self, IntPtr ret);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetContinuousForce(IntPtr self, IntPtr value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float RigidBody2D_GetInertia(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float RigidBody2D_GetMass(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_GetPosition_private(IntPtr self, IntPtr ret);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetPosition_private(IntPtr self, IntPtr newPos);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float RigidBody2D_GetRotation_private(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_SetRotation_private(IntPtr self, float value);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_AddForce(IntPtr self, IntPtr force, ForceMode2D mode);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_AddForceAtPosition(IntPtr self, IntPtr force, IntPtr position, ForceMode2D mode);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_AddTorque(IntPtr self, float torque, ForceMode2D mode);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool RigidBody2D_IsAwake(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool RigidBody2D_IsSleeping(IntPtr self);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_AttachCollider(IntPtr self, IntPtr collider);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_DetachCollider(IntPtr self, IntPtr collider);

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RigidBody2D_ClearAttachedColliders(IntPtr self);

        /// <summary>
        /// Unlike BodyType and FreezeRotation, Simulated and the properties after it keep no
        /// managed copy: each get and set is a native call through Self and throws once the handle
        /// is destroyed.
        /// </summary>
        public bool Simulated
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetSimulated(((INativeReference)this).Self);
            }
            set
            {
                RigidBody2D.RigidBody2D_SetSimulated(((INativeReference)this).Self, value);
            }
        }

        public bool SleepingAllowed
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetSleepingAllowed(((INativeReference)this).Self);
            }
            set
            {
                RigidBody2D.RigidBody2D_SetSleepingAllowed(((INativeReference)this).Self, value);
            }
        }

        [VisibleIf("IsDynamic")]
        public float LinearDrag
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetLinearDrag(((INativeReference)this).Self);
            }
            set
            {
                RigidBody2D.RigidBody2D_SetLinearDrag(((INativeReference)this).Self, value);
            }
        }

        [VisibleIf("IsDynamic")]
        public float AngularDrag
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetAngularDrag(((INativeReference)this).Self);
            }
            set
            {
                RigidBody2D.RigidBody2D_SetAngularDrag(((INativeReference)this).Self, value);
            }
        }

        /// <summary>
        /// Excluded from templates and from browsable property lists; reads and writes pass through
        /// the pointer pattern used by GetCenterOfMass and SetPosition_private.
        /// </summary>
        [TemplateIgnore(true), Browsable(false)]
        public unsafe Vector2 LinearVelocity
        {
            get
            {
                IntPtr self = ((INativeReference)this).Self;
                Vector2 vector;
                IntPtr ret = new IntPtr(&vector);
                RigidBody2D.RigidBody2D_GetLinearVelocity(self, ret);
                return vector;
            }
            set
            {
                IntPtr self = ((INativeReference)this).Self;
                IntPtr velocity = new IntPtr(&value);
                RigidBody2D.RigidBody2D_SetLinearVelocity(self, velocity);
            }
        }

        [TemplateIgnore(true), Browsable(false)]
        public float AngularVelocity
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetAngularVelocity(((INativeReference)this).Self);
            }
            set
            {
                RigidBody2D.RigidBody2D_SetAngularVelocity(((INativeReference)this).Self, value);
            }
        }

        [VisibleIfNot("IsStatic")]
        public CollisionDetectionMode2D CollisionDetectionMode
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetCollisionDetectionMode(((INativeReference)this).Self);
            }
            set
            {
                RigidBody2D.RigidBody2D_SetCollisionDetectionMode(((INativeReference)this).Self, value);
            }
        }

        [VisibleIf("IsDynamic")]
        public float GravityScale
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetGravityScale(((INativeReference)this).Self);
            }
            set
            {
                RigidBody2D.RigidBody2D_SetGravityScale(((INativeReference)this).Self, value);
            }
        }

        [VisibleIf("IsDynamic")]
        public unsafe Vector2 ContinuousForce
        {
            get
            {
                IntPtr self = ((INativeReference)this).Self;
                Vector2 vector;
                IntPtr ret = new IntPtr(&vector);
                RigidBody2D.RigidBody2D_GetContinuousForce(self, ret);
                return vector;
            }
            set
            {
                IntPtr self = ((INativeReference)this).Self;
                IntPtr valuePtr = new IntPtr(&value);
                RigidBody2D.RigidBody2D_SetContinuousForce(self, valuePtr);
            }
        }

        /// <summary>
        /// Inertia and Mass are read-only and queried from the library on every access.
        /// </summary>
        public float Inertia
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetInertia(((INativeReference)this).Self);
            }
        }

        public float Mass
        {
            get
            {
                return RigidBody2D.RigidBody2D_GetMass(((INativeReference)this).Self);
            }
        }

        /// <summary>
        /// Set at the end of Dispose2 so later dispose calls return early.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Native body handle; zero means no body or a destroyed one, which Self turns into
        /// ObjectDisposedException.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;

        private bool isFreezedRotation;

        /// <summary>
        /// Starts as Static; only the BodyType setter sends a body type to the native body.
        /// </summary>
        private RigidBodyType2D bodyType = RigidBodyType2D.Static;

        /// <summary>
        /// Decides whether CloseHandle may destroy the handle; InitSelf sets it.
        /// </summary>
        private bool autoDestroy = true;
    }
}
