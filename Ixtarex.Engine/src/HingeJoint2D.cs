/*
 * Wraps a native hinge joint that constrains two bodies around one anchor, plus two value structs
 * passed by value to and from the native library. HingeJoint2D keeps its own native pointer and
 * re-declares INativeReference and IDisposable, so every cast to those interfaces on a hinge
 * object, including in the inherited AnchoredJoint2D code for anchors and joint creation, maps to
 * this class's pointer and disposal. Angles cross the native boundary as radians in floats and are
 * wrapped in Angle on the managed side; motor and limit settings are read and written on each
 * property access.
 */
using System;
using System.Runtime.InteropServices;

using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Two floats in declaration order, returned and passed by value to native code, so field order
    /// and types must not change. Angles are stored in radians; setting LowerAngle to a quarter
    /// turn stores about 1.5708.
    /// </summary>
    public struct JointAngleLimits2D
    {
        float lowerAngle;
        float upperAngle;

        public Angle LowerAngle
        {
            get => Angle.FromRadians(lowerAngle);
            set => lowerAngle = value.Radians;
        }

        public Angle UpperAngle
        {
            get => Angle.FromRadians(upperAngle);
            set => upperAngle = value.Radians;
        }
    }

    /// <summary>
    /// Two floats in declaration order, marshalled by value, so the field layout must match what
    /// the native library reads.
    /// </summary>
    public struct JointMotor2D
    {
        float maxMotorForce;
        float motorSpeed;
        public float MaxMotorForce { get => maxMotorForce; set => maxMotorForce = value; }
        public float MotorSpeed { get => motorSpeed; set => motorSpeed = value; }
    }

    /// <summary>
    /// Joint that constrains two bodies to move around a common anchor point.
    /// </summary>
    [Component("Physics/HingeJoint2D", false)]
    public class HingeJoint2D : AnchoredJoint2D, IDisposable, INativeReference
    {
        #region Native Common

        /// <summary>
        /// The hinge's own native handle, separate from the one declared in AnchoredJoint2D;
        /// interface re-implementation makes this the pointer used on every INativeReference call
        /// on a hinge.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        private IntPtr self;

        /// <summary>
        /// Guards this class's Dispose2 so disposal runs once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// When false, CloseHandle does not destroy the handle and the finalizer is suppressed.
        /// </summary>
        private bool autoDestroy = true;

        public HingeJoint2D()
        {
            // ConstructNative is virtual, so a subclass override runs here before the subclass's
            // constructor body.
            ConstructNative();
        }

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // Throws for a zero handle, which covers both an unset and a released native
                // object.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Hides the base event; handlers added to AnchoredJoint2D.Disposing are not raised by this
        /// class's Dispose2.
        /// </summary>
        protected new event Action Disposing;

        /// <summary>
        /// Sets internal native pointer once and for all
        /// </summary>
        /// <param name="_self">Native pointer</param>
        protected new void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            // Non-owned handles skip finalization since there is nothing for this object to
            // release.
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        void CloseHandle()
        {
            // Only an owned, non-zero handle is destroyed, and it is zeroed so a later Self access
            // throws.
            if (self != IntPtr.Zero && autoDestroy)
            {
                HingeJoint2D_Destruct(self);
                self = IntPtr.Zero;
            }
        }
        void IDisposable.Dispose()
        {
            // Because IDisposable is re-implemented, this runs for any Dispose call on a hinge,
            // including the inherited public Dispose that casts to IDisposable.
            Dispose2(true);
            GC.SuppressFinalize(this);
        }
        public new void Dispose()
        {
            ((IDisposable)this).Dispose();
        }
        /// <summary>
        /// Hides rather than overrides the base Dispose2, so only the hinge handle is closed here.
        /// </summary>
        protected new virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Raised before CloseHandle so handlers can still reach the native joint.
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }
        ~HingeJoint2D()
        {
            // Writes a warning only; the native hinge is not destroyed from the finalizer.
            Console.WriteLine("WARNING: Object of type HingeJoint2D was not disposed");
        }
        protected virtual void ConstructNative()
        {
            // Stores the owned handle from HingeJoint2D_Construct with autoDestroy true.
            InitSelf(HingeJoint2D_Construct());
        }

        #endregion

        #region UnityEngine.HingeJoint2D

        /// <summary>
        /// The native angle comes back in radians and is wrapped in Angle; it is read fresh on each
        /// access.
        /// </summary>
        public Angle JointAngle { get => Angle.FromRadians(GetJointAngle_private()); }

        /// <summary>
        /// Read from native on each access and converted from radians.
        /// </summary>
        public Angle ReferenceAngle { get => Angle.FromRadians(GetReferenceAngle_private()); }

        #endregion

        #region P/Invoke

        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void HingeJoint2D_Destruct(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr HingeJoint2D_Construct();
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool HingeJoint2D_GetUseMotor(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void HingeJoint2D_SetUseMotor(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);
        /// <summary>
        /// JointMotor2D is returned by value, which relies on its two-float layout matching the
        /// native struct.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern JointMotor2D HingeJoint2D_GetMotor(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void HingeJoint2D_SetMotor(IntPtr self, JointMotor2D value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool HingeJoint2D_GetUseLimits(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void HingeJoint2D_SetUseLimits(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);
        /// <summary>
        /// Returned by value as two radian floats in LowerAngle, UpperAngle order.
        /// </summary>
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern JointAngleLimits2D HingeJoint2D_GetLimits(IntPtr self); 
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void HingeJoint2D_SetLimits(IntPtr self, JointAngleLimits2D value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float HingeJoint2D_GetReferenceAngle_private(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float HingeJoint2D_GetMotorTorque(IntPtr self, float timeStep);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float HingeJoint2D_GetJointAngle_private(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float HingeJoint2D_GetJointSpeed(IntPtr self);

        #endregion

        #region NATIVE wrapper
        protected float GetReferenceAngle_private()
        {
            var zSelf = ((INativeReference)this).Self;
            return HingeJoint2D_GetReferenceAngle_private(zSelf);
        }
        public float GetMotorTorque(float timeStep)
        {
            var zSelf = ((INativeReference)this).Self;
            // timeStep is forwarded unchanged to the native computation.
            return HingeJoint2D_GetMotorTorque(zSelf, timeStep);
        }
        protected float GetJointAngle_private()
        {
            var zSelf = ((INativeReference)this).Self;
            return HingeJoint2D_GetJointAngle_private(zSelf);
        }
        public float GetJointSpeed()
        {
            var zSelf = ((INativeReference)this).Self;
            // Returned as the raw native float with no unit conversion.
            return HingeJoint2D_GetJointSpeed(zSelf);
        }
        /// <summary>
        /// Each get or set is a separate native call; nothing is cached on the managed side.
        /// </summary>
        public bool UseMotor { get { var zSelf = ((INativeReference)this).Self; return HingeJoint2D_GetUseMotor(zSelf); } set { var zSelf = ((INativeReference)this).Self; HingeJoint2D_SetUseMotor(zSelf, value); } }
        [VisibleIf(nameof(UseMotor))]
        public JointMotor2D Motor { get { var zSelf = ((INativeReference)this).Self; return HingeJoint2D_GetMotor(zSelf); } set { var zSelf = ((INativeReference)this).Self; HingeJoint2D_SetMotor(zSelf, value); } }
        public bool UseLimits { get { var zSelf = ((INativeReference)this).Self; return HingeJoint2D_GetUseLimits(zSelf); } set { var zSelf = ((INativeReference)this).Self; HingeJoint2D_SetUseLimits(zSelf, value); } }
        [VisibleIf(nameof(UseLimits))]
        public JointAngleLimits2D Limits { get { var zSelf = ((INativeReference)this).Self; return HingeJoint2D_GetLimits(zSelf); } set { var zSelf = ((INativeReference)this).Self; HingeJoint2D_SetLimits(zSelf, value); } }
        #endregion
    }
}
