/*
 * Creates a native target joint and, in OnStart, passes it to native CreateJointOnBody together
 * with the handle of the owner's RigidBody2D. Anchor, Target, DumpingRatio, Frequency and MaxForce
 * are then read and written by forwarding to NativeBox2D. The class derives from Joint2D but
 * re-implements INativeReference, so Joint2D members such as EnableCollision and GetReactionForce,
 * which fetch the handle through that interface, receive this class's handle. Lifetime follows the
 * same once-only Dispose pattern, destroying the native object only when this object owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [Component("Physics/TargetJoint2D")]
    public class TargetJoint2D : Joint2D , INativeReference, IDisposable
    {
        #region native methods

        #region TargetJoint2D methods

        /// <summary>
        /// Vector2 values cross by address: the native getter fills the caller's local, and the
        /// setter reads from the pointer only during the call.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_GetAnchor(System.IntPtr self,System.IntPtr ret);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_SetAnchor(System.IntPtr self,System.IntPtr value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single TargetJoint2D_GetDumpingRatio(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_SetDumpingRatio(System.IntPtr self,System.Single value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single TargetJoint2D_GetFrequency(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_SetFrequency(System.IntPtr self,System.Single value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single TargetJoint2D_GetMaxForce(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_SetMaxForce(System.IntPtr self,System.Single value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_GetTarget(System.IntPtr self,System.IntPtr ret);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_SetTarget(System.IntPtr self,System.IntPtr value);
        /// <summary>
        /// anchoredBody is the native handle of a RigidBody2D, taken from that body's own
        /// INativeReference.Self.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_CreateJointOnBody(System.IntPtr self,System.IntPtr anchoredBody);
        #endregion
        #region constructor

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr TargetJoint2D_Construct();
        #endregion

        #region destruction 
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TargetJoint2D_Destruct(System.IntPtr self);
        #endregion

        #endregion

        #region fields

        #region TargetJoint2D fields

        #endregion

        #endregion

        #region destruction

        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // The handle is zero until ConstructNative has run and after an owning Dispose;
                // both cases throw, including when Joint2D members are used.
                if (self==IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }
        protected event System.Action Disposing;

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr self;

        /// <summary>
        /// When false, the native object belongs elsewhere, so Dispose neither destroys nor zeroes
        /// it.
        /// </summary>
        bool autoDestroy=true;
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;

            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }
        
        private void CloseHandle()
        {
            // Only an owned handle is destroyed and zeroed, so a repeated CloseHandle is harmless.
            if (self != IntPtr.Zero && autoDestroy)
            {
                TargetJoint2D_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        /// Must be called explicitly
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        bool disposed = false;
        /// <summary>
        /// This hides the Joint2D version rather than overriding it, so disposing a TargetJoint2D
        /// runs this body and raises this class's Disposing event.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                        Disposing();
                }
           
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Only warns; nothing native is released here.
        /// </summary>
        ~TargetJoint2D()
        {
            System.Console.WriteLine("WARNING: Object of type TargetJoint2D was not disposed");        
        }
        #endregion

        #region public interface
        #region TargetJoint2D public interface
        /// <summary>
        /// Constructor 
        /// 
        /// </summary>
        public TargetJoint2D():base()
        {  
            // The base Joint2D constructor runs first; this class's handle exists only after this
            // call.
            ConstructNative();             
        }

        protected virtual void ConstructNative()
        {
            InitSelf(TargetJoint2D_Construct());
        }

        /// <summary>
        /// Needs the RigidBody2D returned by GetComponent: that body's native handle is the one the
        /// joint is created on, and without it OnStart throws InvalidOperationException.
        /// </summary>
        public override void OnStart()
        {
            RigidBody2D body=GetComponent<RigidBody2D>();
            if(body!=null){
                // Self on the body throws ObjectDisposedException if that body was already
                // disposed.
                CreateJointOnBody(((INativeReference)body).Self);
            }else{
                throw new System.InvalidOperationException("RigidBody is missing from a targetJoint component");
            }
        }
        /// <summary>
        /// Public, so code other than OnStart can call it; the pointer is passed to native code
        /// without any check.
        /// </summary>
        public void CreateJointOnBody(System.IntPtr anchoredBody)
        {
            TargetJoint2D_CreateJointOnBody(((INativeReference)this).Self,anchoredBody);
        }
        public Vector2 Anchor
        {
            get
            {
                unsafe
                {
                    Vector2 ret=default(Vector2);
                    TargetJoint2D_GetAnchor(((INativeReference)this).Self,(System.IntPtr)(&ret));
                    return ret;
                }
            }
            set
            {
                unsafe
                {
                    // &value points at the setter's own copy of the Vector2, which stays valid
                    // only for the duration of this call.
                    TargetJoint2D_SetAnchor(((INativeReference)this).Self,(System.IntPtr)(&value));
                }
            }
        }
        /// <summary>
        /// Forwarded unchanged; no range check is done in managed code.
        /// </summary>
        public float DumpingRatio
        {
            get
            {
                return TargetJoint2D_GetDumpingRatio(((INativeReference)this).Self);
            }
            set
            {
                TargetJoint2D_SetDumpingRatio(((INativeReference)this).Self,value);
            }
        }
        public float Frequency
        {
            get
            {
                return TargetJoint2D_GetFrequency(((INativeReference)this).Self);
            }
            set
            {
                TargetJoint2D_SetFrequency(((INativeReference)this).Self,value);
            }
        }
        /// <summary>
        /// MaxForce is passed through as given, zero and negative values included.
        /// </summary>
        public float MaxForce
        {
            get
            {
                return TargetJoint2D_GetMaxForce(((INativeReference)this).Self);
            }
            set
            {
                TargetJoint2D_SetMaxForce(((INativeReference)this).Self,value);
            }
        }
        /// <summary>
        /// Target can be changed at any time after construction; each set writes straight to the
        /// native joint.
        /// </summary>
        public Vector2 Target
        {
            get
            {
                unsafe
                {
                    Vector2 ret=default(Vector2);
                    TargetJoint2D_GetTarget(((INativeReference)this).Self,(System.IntPtr)(&ret));
                    return ret;
                }
            }
            set
            {
                unsafe
                {
                    TargetJoint2D_SetTarget(((INativeReference)this).Self,(System.IntPtr)(&value));
                }
            }
        }
        #endregion
        #endregion
			      }	
}
