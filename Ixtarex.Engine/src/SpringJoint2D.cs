/*
 * Creates a native spring joint in its constructor and exposes its damping ratio, frequency and
 * distance as float properties that forward straight to NativeBox2D with the handle. The handle is
 * guarded by INativeReference.Self, which throws once the handle is zero. It is destroyed once on
 * Dispose when this object owns it. Nothing is cached or range-checked on the managed side.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [Component("Physics/SpringJoint2D")]
    public class SpringJoint2D : AnchoredJoint2D , INativeReference, IDisposable
    {
        #region native methods

        #region SpringJoint2D methods

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single SpringJoint2D_GetDampingRatio(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SpringJoint2D_SetDampingRatio(System.IntPtr self,System.Single value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single SpringJoint2D_GetFrequency(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SpringJoint2D_SetFrequency(System.IntPtr self,System.Single value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single SpringJoint2D_GetDistance(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SpringJoint2D_SetDistance(System.IntPtr self,System.Single value);
        #endregion
        #region constructor

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr SpringJoint2D_Construct();
        #endregion

        #region destruction 
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SpringJoint2D_Destruct(System.IntPtr self);
        #endregion

        #endregion

        #region fields

        #region SpringJoint2D fields

        #endregion

        #endregion

        #region destruction

        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // The handle is zero before construction finishes and after an owning Dispose;
                // either way the native call is never reached.
                if (self==IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }
        protected event System.Action Disposing;

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr self;

        bool autoDestroy=true;
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;

            this.autoDestroy = autoDestroy;
            // Handles passed with autoDestroy false are not owned, so no finalizer warning is
            // wanted for them.
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }
        
        private void CloseHandle()
        {
            // Zeroing after the destruct makes a second CloseHandle harmless and turns later
            // property access into ObjectDisposedException.
            if (self != IntPtr.Zero && autoDestroy)
            {
                SpringJoint2D_Destruct(self);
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
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                // Disposing subscribers run only on an explicit Dispose and before the native
                // spring is destroyed, so they can still read its properties.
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
        /// Only prints a warning; the native spring is not released on this path.
        /// </summary>
        ~SpringJoint2D()
        {
            System.Console.WriteLine("WARNING: Object of type SpringJoint2D was not disposed");        
        }
        #endregion

        #region public interface
        #region SpringJoint2D public interface
        /// <summary>
        /// Constructor 
        /// 
        /// </summary>
        public SpringJoint2D():base()
        {  
            // The base constructor runs first and the spring handle is set only here, so any
            // earlier access through Self throws.
            ConstructNative();             
        }

        /// <summary>
        /// Overriding this lets a subclass create or borrow a different native object; calling
        /// InitSelf with autoDestroy false leaves its lifetime to the caller.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(SpringJoint2D_Construct());
        }

        /// <summary>
        /// Values are passed as given with no range check here, so zero or negative values reach
        /// native code unchanged.
        /// </summary>
        public float DampingRatio
        {
            get
            {
                return SpringJoint2D_GetDampingRatio(((INativeReference)this).Self);
            }
            set
            {
                SpringJoint2D_SetDampingRatio(((INativeReference)this).Self,value);
            }
        }
        public float Frequency
        {
            get
            {
                return SpringJoint2D_GetFrequency(((INativeReference)this).Self);
            }
            set
            {
                SpringJoint2D_SetFrequency(((INativeReference)this).Self,value);
            }
        }

        /// <summary>
        /// Reads and writes the native distance directly; each get is a fresh native call.
        /// </summary>
        public float Distance
        {
            get
            {
                return SpringJoint2D_GetDistance(((INativeReference)this).Self);
            }
            set
            {
                SpringJoint2D_SetDistance(((INativeReference)this).Self,value);
            }
        }
        #endregion
        #endregion
			      }	
}
