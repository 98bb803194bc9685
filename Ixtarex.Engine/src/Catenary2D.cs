/*
 * Wraps a native chain collider whose two end anchors come from the first two entries of a managed
 * points list. Construction creates the native object; OnCreate hooks enable/active status changes
 * to the native Simulated flag and asks the native side to create its bodies. OnStart shifts the
 * stored points by the object's world position, resets that position to zero, and pushes the
 * shifted points as anchors, so anchors end up in world coordinates with the object at the origin.
 * Every setter that changes geometry, and every frame update, raises InvokeShapeChanged. Native
 * calls all go through INativeReference.Self, which throws once the handle is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Static chain composed of multiple connected RigidBody2D components.
    /// </summary>
    [Component("Physics/Catenary2D", false)]
    public class Catenary2D : Collider2D, IPointsHolder, IShape, IDisposable, INativeReference
    {
        // Pimpl
        [Ixtarex.Templates.TemplateIgnore(true)]
        private IntPtr self;

        /// <summary>
        /// Set by Dispose2 so a second disposal does nothing.
        /// </summary>
        private bool disposed;

        #region Native Common

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero handle means construction failed to set it or CloseHandle released it;
                // every wrapper below throws ObjectDisposedException instead of calling native
                // code with a null pointer.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Raised only on explicit Dispose, before the native handle is destroyed.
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
            // A handle that this object does not own is never destroyed here, so the finalizer
            // warning is suppressed for it.
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        #endregion Native Common

        #region Chain NATIVE wrappers

        // P/Invokes
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_Destruct(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Catenary2D_Construct();
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Catenary2D_GetSimulated(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SetSimulated(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Catenary2D_GetCollideConnected(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SetCollideConnected(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool collide);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Catenary2D_GetLinearDamping(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SetLinearDamping(IntPtr self, float value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Catenary2D_GetAngularDamping(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SetAngularDamping(IntPtr self, float value);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_GetShapeSize_private(IntPtr self, IntPtr ret);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SetShapeSize_private(IntPtr self, IntPtr newSize);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Catenary2D_GetLength_private(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SetLength_private(IntPtr self, float s);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Catenary2D_GetShapeOverlapPercentage_private(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SetShapeOverlapPercentage_private(IntPtr self, float s);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Catenary2D_GetSliceCount(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Catenary2D_GetSliceEnd(IntPtr self, int sliceIdx);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SetAnchors_private(IntPtr self, IntPtr anchorA, IntPtr anchorB);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_CreateBodies_private(IntPtr self);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_SliceAtNearest(IntPtr self, IntPtr position);
        [DllImport("NativeBox2D", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Catenary2D_AttachToNearest(IntPtr self, IntPtr position, IntPtr body);

        // Wrapper
        protected unsafe Vector2 GetShapeSize_private()
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            Vector2 value = new Vector2();
            // The native function fills this stack Vector2 through the pointer; it is then
            // returned by value.
            IntPtr retPtr = new IntPtr(&value);
            Catenary2D_GetShapeSize_private(zSelf, retPtr);
            return value;
        }
        protected unsafe void SetShapeSize_private(Vector2 newSize)
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            // Address of the parameter copy; it stays valid for the synchronous native call only.
            IntPtr ptnewSize = (IntPtr)(&newSize);
            Catenary2D_SetShapeSize_private(zSelf, ptnewSize);
        }
        protected float GetLength_private()
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            return Catenary2D_GetLength_private(zSelf);
        }
        protected void SetLength_private(float s)
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            Catenary2D_SetLength_private(zSelf, s);
        }
        protected float GetShapeOverlapPercentage_private()
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            return Catenary2D_GetShapeOverlapPercentage_private(zSelf);
        }
        protected void SetShapeOverlapPercentage_private(float s)
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            Catenary2D_SetShapeOverlapPercentage_private(zSelf, s);
        }
        public int GetSliceCount()
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            return Catenary2D_GetSliceCount(zSelf);
        }
        public int GetSliceEnd(int sliceIdx)
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            // sliceIdx is forwarded unchecked; its valid range is whatever the native side
            // accepts, presumably 0 to GetSliceCount() - 1.
            return Catenary2D_GetSliceEnd(zSelf, sliceIdx);
        }
        protected unsafe void SetAnchors_private(Vector2 anchorA, Vector2 anchorB)
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            IntPtr ptanchorA = (IntPtr)(&anchorA);
            IntPtr ptanchorB = (IntPtr)(&anchorB);
            // Both anchors are passed as pointers to the parameter copies in this frame.
            Catenary2D_SetAnchors_private(zSelf, ptanchorA, ptanchorB);
        }
        protected void CreateBodies_private()
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            Catenary2D_CreateBodies_private(zSelf);
        }
        public unsafe void SliceAtNearest(Vector2 position)
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            IntPtr ptposition = (IntPtr)(&position);
            // position is forwarded by pointer; the native side picks the nearest point of the
            // chain.
            Catenary2D_SliceAtNearest(zSelf, ptposition);
        }
        public unsafe void AttachToNearest(Vector2 position, IntPtr body)
        {
            IntPtr zSelf = ((INativeReference)this).Self;
            IntPtr ptposition = (IntPtr)(&position);
            // body is a raw native handle passed through unchanged, such as the
            // INativeReference.Self of a RigidBody2D.
            Catenary2D_AttachToNearest(zSelf, ptposition, body);
        }

        #endregion Chain NATIVE wrappers

        #region UnityEngine.PhysicsLayer2D

        public List<Vector2> Points
        {
            // Returns the live list, so edits through it only reach the native anchors after the
            // next CallSetPoints, which the setter and OnStart perform.
            get { return points; }
            set
            {
                if (value != null)
                {
                    // Keeps at most the first two points in a new list, so later changes to the
                    // caller's list do not affect this one; with three points only points 0 and 1
                    // are kept.
                    points = value.Take(2).ToList();
                }
                else
                {
                    // null clears the current list in place rather than replacing it, so both
                    // anchors then become Vector2.Zero.
                    points.Clear();
                }
                CallSetPoints();
            }
        }

        /// <summary>
        /// Read and written directly on the native object; Catenary2D_OnStatusChanged also sets it
        /// when enable or active state changes.
        /// </summary>
        public bool Simulated { get { return Catenary2D_GetSimulated(((INativeReference)this).Self); } set { Catenary2D_SetSimulated(((INativeReference)this).Self, value); } }

        public bool CollideConnected { get { return Catenary2D_GetCollideConnected(((INativeReference)this).Self); } set { Catenary2D_SetCollideConnected(((INativeReference)this).Self, value); } }

        public float LinearDamping { get { return Catenary2D_GetLinearDamping(((INativeReference)this).Self); } set { Catenary2D_SetLinearDamping(((INativeReference)this).Self, value); } }

        public float AngularDamping { get { return Catenary2D_GetAngularDamping(((INativeReference)this).Self); } set { Catenary2D_SetAngularDamping(((INativeReference)this).Self, value); } }

        #endregion

        #region UnityEngine.PolygonShape2D

        /// <summary>
        /// Each geometry setter writes to native first and then raises InvokeShapeChanged so
        /// listeners read the updated shape.
        /// </summary>
        public float Length { get { return GetLength_private(); } set { SetLength_private(value); InvokeShapeChanged(); } }
        public Vector2 ShapeSize { get { return GetShapeSize_private(); } set { SetShapeSize_private(value); InvokeShapeChanged(); } }
        /// <summary>
        /// The range attribute does not clamp here; the setter forwards any value to the native
        /// side as given.
        /// </summary>
        [Range(0d, 100d)]
        public float ShapeOverlapPercentage { get { return GetShapeOverlapPercentage_private(); } set { SetShapeOverlapPercentage_private(value); InvokeShapeChanged(); } }

        #endregion UnityEngine.PolygonShape2D


        #region Privates

        /// <summary>
        /// Managed copy of the anchor points; only indices 0 and 1 are ever sent to native code.
        /// </summary>
        private List<Vector2> points = new List<Vector2>();

        /// <summary>
        /// Owning flag: when false, CloseHandle leaves the native object undestroyed.
        /// </summary>
        private bool autoDestroy = true;

        #endregion Privates


        #region Ctors / Dtors

        public Catenary2D()
        {
            // ConstructNative is virtual, so an override in a subclass runs before that subclass's
            // constructor body.
            ConstructNative();
        }

        #endregion Ctors / Dtors

        #region Unity lifecycle

        protected override void OnCreate()
        {
            base.OnCreate();
            // Must be subscribed before the object can be toggled so Simulated follows
            // enable/active state; OnDestroy removes the same handler.
            OnStatusChanged += Catenary2D_OnStatusChanged;

            // The native bodies are created at OnCreate, before OnStart pushes the anchors.
            CreateBodies_private();
        }

        protected override void OnDestroy()
        {
            OnStatusChanged -= Catenary2D_OnStatusChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
        /// </summary>
        public override void OnStart()
        {
            // prevWorldPos is built from the object's world position before that position is
            // reset.
            Vector2 prevWorldPos = new Vector2(GameObject.WorldPosition);
            // Resetting the object to the origin means the shifted points below are used as
            // absolute world positions.
            GameObject.WorldPosition = Vector3.Zero;

            for (int i = 0; i < points.Count; i++)
            {
                // Example: if prevWorldPos is (5, 2) and a point is (1, 0), it becomes (6, 2),
                // turning offsets relative to the object into world coordinates.
                points[i] += prevWorldPos;
            }

            // Pushes the shifted points to native as the chain's two anchors.
            CallSetPoints();
        }

        /// <summary>
        /// Update is called once per frame.
        /// </summary>
        public override void OnUpdate()
        {
            // Raised every frame, so shape listeners are notified each update even if nothing
            // changed.
            InvokeShapeChanged();
        }

        #endregion Unity lifecycle

        private void Catenary2D_OnStatusChanged(object sender, StatusChangedArgs e)
        {
            // Only reacts when the enabled or active flag actually changed; other status changes
            // leave Simulated as it is.
            if (e.EnableChanged || e.ActiveChanged)
            {
                // Simulation runs only when the component is both enabled and active; either being
                // false turns it off.
                Simulated = e.IsEnabled && e.IsActive;
            }
        }

        private void CallSetPoints()
        {
            // Missing points fall back to Vector2.Zero; with a single point (3, 4) the anchors
            // become (3, 4) and (0, 0).
            Vector2 anchorA = points.Count > 0 ? points[0] : Vector2.Zero;
            Vector2 anchorB = points.Count > 1 ? points[1] : Vector2.Zero;

            // The native side always receives two anchors, even when the points list is empty.
            SetAnchors_private(anchorA, anchorB);

            InvokeShapeChanged();
        }

        #region Native Common
        void CloseHandle()
        {
            // Destroys only an owned, non-zero handle and clears it, so the native destruct runs
            // at most once.
            if (self != IntPtr.Zero && autoDestroy)
            {
                Catenary2D_Destruct(self);
                self = IntPtr.Zero;
            }
        }
        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Disposal is done, so the finalizer warning is suppressed.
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
                    // Handlers run while the native handle is still valid.
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }
        ~Catenary2D()
        {
            // Only logs a warning; without Dispose the native object is not destroyed by this
            // class.
            Console.WriteLine("WARNING: Object of type Catenary2D was not disposed");
        }
        protected virtual void ConstructNative()
        {
            // The owning handle from Catenary2D_Construct is stored with autoDestroy left at true.
            InitSelf(Catenary2D_Construct());
        }
        #endregion Native Common
    }
}
