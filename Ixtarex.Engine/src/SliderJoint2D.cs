/*
 * Binds a native slider joint that the constructor creates through ConstructNative. Motor,
 * translation limits, reference angle and live translation, speed and motor force are read and
 * written by forwarding each call, with the handle, to NativeBox2D. Every member gets the handle
 * through the explicit INativeReference.Self, which throws ObjectDisposedException once the handle
 * is zero. Disposal follows the same once-only pattern as Joint2D and destroys the native slider
 * only when this object owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [Component("Physics/SliderJoint2D")]
    public class SliderJoint2D : AnchoredJoint2D , INativeReference, IDisposable
    {
        #region native methods

        #region SliderJoint2D methods

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private static extern System.Boolean SliderJoint2D_GetUseMotor(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SliderJoint2D_SetUseMotor(System.IntPtr self,[MarshalAsAttribute(UnmanagedType.U1)] System.Boolean value);
        /// <summary>
        /// JointMotor2D and JointTranslationLimits2D travel by value, so their managed field layout
        /// must match what the native functions read and write.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern JointMotor2D SliderJoint2D_GetMotor(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SliderJoint2D_SetMotor(System.IntPtr self,JointMotor2D value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        private static extern System.Boolean SliderJoint2D_GetUseLimits(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SliderJoint2D_SetUseLimits(System.IntPtr self,[MarshalAsAttribute(UnmanagedType.U1)] System.Boolean value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern JointTranslationLimits2D SliderJoint2D_GetLimits(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SliderJoint2D_SetLimits(System.IntPtr self,JointTranslationLimits2D value);
        /// <summary>
        /// Returns radians; ReferenceAngle wraps the value as an Angle.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single SliderJoint2D_GetReferenceAngle_private(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single SliderJoint2D_GetMotorForce(System.IntPtr self,System.Single timeStep);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single SliderJoint2D_GetJointTranslation(System.IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Single SliderJoint2D_GetJointSpeed(System.IntPtr self);
        #endregion
        #region constructor

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr SliderJoint2D_Construct();
        #endregion

        #region destruction 
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SliderJoint2D_Destruct(System.IntPtr self);
        #endregion

        #endregion

        #region fields

        #region SliderJoint2D fields

        #endregion

        #endregion

        #region destruction

        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self
        {
            // Self is zero before ConstructNative runs and after an owning Dispose, and both cases
            // throw here.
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

        bool autoDestroy=true;
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;

            this.autoDestroy = autoDestroy;
            // A borrowed handle is never destroyed by this object, so there is nothing for the
            // finalizer to warn about.
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }
        
        private void CloseHandle()
        {
            // Only an owned handle is destroyed and zeroed; a borrowed one is left untouched.
            if (self != IntPtr.Zero && autoDestroy)
            {
                SliderJoint2D_Destruct(self);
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
        /// Repeat calls are no-ops because of this flag, so Disposing handlers run at most once.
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
        /// Logs only; the native slider is not destroyed from here.
        /// </summary>
        ~SliderJoint2D()
        {
            System.Console.WriteLine("WARNING: Object of type SliderJoint2D was not disposed");        
        }
        #endregion

        #region public interface
        #region SliderJoint2D public interface
        public Ixtarex.Engine.Angle ReferenceAngle {
            // There is no setter; the native value arrives in radians and Angle.FromRadians
            // converts it, so callers never handle raw radians.
            get { return Ixtarex.Engine.Angle.FromRadians(GetReferenceAngle_private()); }
        }

        /// <summary>
        /// Constructor 
        /// 
        /// </summary>
        public SliderJoint2D():base()
        {  
            // This runs after the base constructor, so until this line the slider handle is zero
            // and any member access throws ObjectDisposedException.
            ConstructNative();             
        }

        /// <summary>
        /// Virtual so a subclass can supply another handle or pass autoDestroy false; it runs
        /// inside the constructor, before a subclass's constructor body.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(SliderJoint2D_Construct());
        }

        protected float GetReferenceAngle_private()
        {
            return SliderJoint2D_GetReferenceAngle_private(((INativeReference)this).Self);
        }
        /// <summary>
        /// The caller's timeStep goes through unchanged; no check or conversion is done here.
        /// </summary>
        public float GetMotorForce(System.Single timeStep)
        {
            return SliderJoint2D_GetMotorForce(((INativeReference)this).Self,timeStep);
        }
        /// <summary>
        /// Each call asks the native joint afresh; nothing is cached on the managed side.
        /// </summary>
        public float GetJointTranslation()
        {
            return SliderJoint2D_GetJointTranslation(((INativeReference)this).Self);
        }
        public float GetJointSpeed()
        {
            return SliderJoint2D_GetJointSpeed(((INativeReference)this).Self);
        }
        public System.Boolean UseMotor
        {
            get
            {
                return SliderJoint2D_GetUseMotor(((INativeReference)this).Self);
            }
            set
            {
                SliderJoint2D_SetUseMotor(((INativeReference)this).Self,value);
            }
        }
        /// <summary>
        /// Setting Motor leaves UseMotor as it is, so both must be set to configure the motor and
        /// switch it on.
        /// </summary>
        [Ixtarex.Util.VisibleIf("UseMotor")]
        public JointMotor2D Motor
        {
            get
            {
                return SliderJoint2D_GetMotor(((INativeReference)this).Self);
            }
            set
            {
                SliderJoint2D_SetMotor(((INativeReference)this).Self,value);
            }
        } 
        public System.Boolean UseLimits
        {
            get
            {
                return SliderJoint2D_GetUseLimits(((INativeReference)this).Self);
            }
            set
            {
                SliderJoint2D_SetUseLimits(((INativeReference)this).Self,value);
            }
        }
        /// <summary>
        /// Likewise, writing Limits does not enable them, because UseLimits is a separate native
        /// flag.
        /// </summary>
        [Ixtarex.Util.VisibleIf("UseLimits")]
        public JointTranslationLimits2D Limits
        {
            get
            {
                return SliderJoint2D_GetLimits(((INativeReference)this).Self);
            }
            set
            {
                SliderJoint2D_SetLimits(((INativeReference)this).Self,value);
            }
        } 
        #endregion
        #endregion
			      }	
}
