/*
 * Wraps a native 2D joint handle and forwards collision toggling and reaction force and torque
 * reads to the NativeBox2D library. The handle lives in self and is set through InitSelf; every
 * public member fetches it via the explicit INativeReference.Self, which throws once the handle is
 * zero. Dispose runs Dispose2 at most once, raising Disposing and destroying the native joint only
 * when autoDestroy is set. The finalizer only logs a warning, so native memory is released only
 * through Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [Component("Physics/Joint2D", true)]
    public class Joint2D : Component , INativeReference, IDisposable
    {
        #region native methods

        #region Joint2D methods

        /// <summary>
        /// The bool crosses as one byte (U1) on return, matching the marshalling of the setter's
        /// argument.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private static extern System.Boolean Joint2D_GetEnableCollision(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Joint2D_SetEnableCollision(System.IntPtr self,[MarshalAsAttribute(UnmanagedType.U1)] System.Boolean value);
        /// <summary>
        /// The native side writes the force vector into the memory at ret; GetReactionForce passes
        /// the address of a Vector2 local.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Joint2D_GetReactionForce(System.IntPtr self,System.Single timeStep,System.IntPtr ret);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single Joint2D_GetReactionTorque(System.IntPtr self,System.Single timeStep);
        #endregion

        #region destruction 
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Joint2D_Destruct(System.IntPtr self);
        #endregion

        #endregion

        #region fields

        #region Joint2D fields

        #endregion

        #endregion

        #region destruction

        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self
        {
            // Zero means the handle was never set or was already destroyed, so a native call after
            // an owning Dispose fails here as ObjectDisposedException instead of passing a null
            // handle on.
            get
            {
                if (self==IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }
        protected event System.Action Disposing;

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr self;

        /// <summary>
        /// False when the handle is owned elsewhere: CloseHandle then leaves it alive and non-zero,
        /// so Self keeps returning it even after Dispose.
        /// </summary>
        bool autoDestroy=true;
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;

            this.autoDestroy = autoDestroy;
            // A handle this object does not own has nothing to release, so the finalizer's warning
            // is silenced.
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }
        
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                Joint2D_Destruct(self);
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

        /// <summary>
        /// Guards Dispose2 so a second Dispose neither re-raises Disposing nor destructs the handle
        /// twice.
        /// </summary>
        bool disposed = false;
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
        /// Only logs; it never calls Dispose2, so an undisposed owned handle is not destroyed.
        /// </summary>
        ~Joint2D()
        {
            System.Console.WriteLine("WARNING: Object of type Joint2D was not disposed");        
        }
        #endregion

        #region public interface
        #region Joint2D public interface
        /// <summary>
        /// The handle is read through the INativeReference cast, so a subclass that re-implements
        /// that interface, such as TargetJoint2D, supplies its own handle here.
        /// </summary>
        public Vector2 GetReactionForce(System.Single timeStep)
        {
            unsafe
            {
                Vector2 ret=default(Vector2);
                Joint2D_GetReactionForce(((INativeReference)this).Self,timeStep,(System.IntPtr)(&ret));
                return ret;
            }
        }
        public float GetReactionTorque(System.Single timeStep)
        {
            return Joint2D_GetReactionTorque(((INativeReference)this).Self,timeStep);
        }
        public System.Boolean EnableCollision
        {
            get
            {
                return Joint2D_GetEnableCollision(((INativeReference)this).Self);
            }
            set
            {
                Joint2D_SetEnableCollision(((INativeReference)this).Self,value);
            }
        }
        #endregion
        #endregion
			      }	
}
