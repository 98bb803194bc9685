/*
 * Wraps a native 2D joint held by pointer and links it to the RigidBody2D on the same object and
 * to an optional connected body. The native pointer is set through InitSelf, read through
 * INativeReference.Self for every native call, and released at most once by the Dispose path.
 * OnStart builds the joint between the bodies and then subscribes CreateJoint to
 * OnConnectedBodyChanged, so each later ConnectedBody assignment rebuilds it; OnStop removes that
 * subscription. Anchor and ConnectedAnchor pass a pointer to a stack Vector2 so the native side
 * reads or fills it directly.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Common code shared between anchored joints.
    /// </summary>
    [Component("Physics/AnchoredJoint2D", true)]
    public abstract class AnchoredJoint2D : Joint2D, IDisposable, INativeReference
    {
        #region Native Common

        /// <summary>
        /// Native handle; IntPtr.Zero means either InitSelf has not run or CloseHandle has released
        /// it, and Self throws in both cases.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        private IntPtr self;

        /// <summary>
        /// Guards Dispose2 so a second Dispose call does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// When false, this object does not own the native handle: CloseHandle leaves it alone and
        /// InitSelf suppresses the finalizer.
        /// </summary>
        private bool autoDestroy = true;

        protected AnchoredJoint2D() { }

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // Throws ObjectDisposedException on a zero handle, so every property and wrapper
                // that reads Self fails early instead of handing a null pointer to the native
                // library.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Raised only on explicit disposal (disposing == true), before the native handle is
        /// destroyed, so handlers can still use Self.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Sets internal native pointer once and for all
        /// </summary>
        /// <param name="_self">Native pointer</param>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            // A non-owned handle is never destroyed here, so the finalizer warning is skipped for
            // it.
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        void CloseHandle()
        {
            // Destroys only an owned, non-zero handle and zeroes it afterwards, so no second
            // destruct call can reach the native library.
            if (self != IntPtr.Zero && autoDestroy)
            {
                AnchoredJoint2D_Destruct(self);
                self = IntPtr.Zero;
            }
        }
        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Disposal is complete, so the finalizer warning is suppressed.
            GC.SuppressFinalize(this);
        }
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }
        ~AnchoredJoint2D()
        {
            // Only writes a console warning; it does not call Dispose2, so the native handle is
            // released only through Dispose.
            Console.WriteLine("WARNING: Object of type AnchoredJoint2D was not disposed");
        }

        #endregion

        #region Privates

        public event Action OnConnectedBodyChanged;
        private RigidBody2D connectedBody;

        #endregion

        #region UnityEngine.AnchoredJoint2D

        public RigidBody2D ConnectedBody
        {
            get => connectedBody;
            set
            {
                // Assigning the joint's own RigidBody2D is ignored and raises no event; null or
                // any other body is stored and OnConnectedBodyChanged fires, which during play
                // rebuilds the joint.
                var body = GetComponent<RigidBody2D>();
                if ((object)body != null && (object)body == (object)value)
                {
                    return;
                }
                
                connectedBody = value;
                OnConnectedBodyChanged?.Invoke();
            }
        }

        #endregion

        #region Unity lifecycle

        public override void OnStart()
        {
            CreateJoint();
            // Subscribed after the first CreateJoint so the initial build runs once and later
            // ConnectedBody changes trigger a rebuild.
            OnConnectedBodyChanged += CreateJoint;
        }

        public override void OnStop()
        {
            OnConnectedBodyChanged -= CreateJoint;
        }

        private void CreateJoint()
        {
            var body = GetComponent<RigidBody2D>();
            // Without a RigidBody2D on this object there is nothing to anchor, so no native joint
            // is created.
            if ((object)body == null) return;

            if ((object)ConnectedBody != null)
            {
                CreateJointBetweenBodies_private(((INativeReference)body).Self, ((INativeReference)ConnectedBody).Self);
            }
            else
            {
                // IntPtr.Zero is passed when no body is connected.
                CreateJointBetweenBodies_private(((INativeReference)body).Self, IntPtr.Zero);
            }

        }

        #endregion Unity lifecycle

        #region P/Invoke

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnchoredJoint2D_Destruct(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnchoredJoint2D_GetAnchor(IntPtr self, IntPtr ret);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnchoredJoint2D_SetAnchor(IntPtr self, IntPtr value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnchoredJoint2D_GetConnectedAnchor(IntPtr self, IntPtr ret);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnchoredJoint2D_SetConnectedAnchor(IntPtr self, IntPtr value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnchoredJoint2D_CreateJointBetweenBodies_private(IntPtr self, IntPtr anchoredBody, IntPtr connectedBody);

        #endregion

        #region NATIVE wrapper

        protected void CreateJointBetweenBodies_private(IntPtr anchoredBody, IntPtr connectedBody)
        {
            var zSelf = ((INativeReference)this).Self;
            AnchoredJoint2D_CreateJointBetweenBodies_private(zSelf, anchoredBody, connectedBody);
        }

        public unsafe Vector2 Anchor
        {
            get
            {
                var zSelf = ((INativeReference)this).Self;
                var value = new Vector2();
                // The native call writes the anchor into this stack variable through the pointer;
                // value is then returned by copy.
                var retPtr = new IntPtr(&value);
                AnchoredJoint2D_GetAnchor(zSelf, retPtr);
                return value;
            }
            set
            {
                var zSelf = ((INativeReference)this).Self;
                // Takes the address of the parameter copy, which stays valid for the duration of
                // the synchronous native call.
                var ptvalue = (IntPtr)(&value);
                AnchoredJoint2D_SetAnchor(zSelf, ptvalue);
            }
        }
        public unsafe Vector2 ConnectedAnchor
        {
            get
            {
                var zSelf = ((INativeReference)this).Self;
                var value = new Vector2();
                var retPtr = new IntPtr(&value);
                AnchoredJoint2D_GetConnectedAnchor(zSelf, retPtr);
                return value;
            }
            set
            {
                var zSelf = ((INativeReference)this).Self;
                var ptvalue = (IntPtr)(&value);
                AnchoredJoint2D_SetConnectedAnchor(zSelf, ptvalue);
            }
        }

        #endregion
    }
}
