/*
 * Wraps a native 2D physics library behind an engine component. Static methods forward world
 * settings, stepping, contact reads, raycasts and collider queries to native entry points.
 * Instance properties call those static methods, so every instance reads and writes the same
 * native state. Each step, UpdatePhysics advances the native world according to
 * PhysicsUpdateState, then reads the native lists of ended and begun contacts and turns them into
 * trigger or collision callbacks on the colliders. Query results return native collider handles,
 * which are mapped back through Collider2D.colliderHandles, and the collision matrix is copied to
 * the native side at creation and on every change.
 */
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The attribute registers the class under a component path. As BasePhysics it overrides
    /// UpdatePhysics, and as ICollisionHandler it answers the line and collider queries implemented
    /// near the end of the class.
    /// </summary>
    [Component("Physics/PhysicsBox2D")]
    public class PhysicsBox2D : BasePhysics, ICollisionHandler
    {
        #region Dll Imports

        /// <summary>
        /// Every import uses the Cdecl calling convention, so the native exports must use it too.
        /// The gravity pair passes a pointer to a Vector2 that the native side reads from or writes
        /// into, while the other settings are exchanged as plain values.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetGravity", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetGravity(IntPtr gravity);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetGravity", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_GetGravity(IntPtr ret);

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetVelocityIterations", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetVelocityIterations(Int32 iterations);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetVelocityIterations", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PhysicsBox2D_GetVelocityIterations();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetPositionIterations", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetPositionIterations(Int32 iterations);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetPositionIterations", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PhysicsBox2D_GetPositionIterations();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetLinearSlop", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetLinearSlop(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetLinearSlop", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetLinearSlop();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetAngularSlop", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetAngularSlop(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetAngularSlop", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetAngularSlop();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetVelocityThreshold", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetVelocityThreshold(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetVelocityThreshold", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetVelocityThreshold();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetMaxLinearCorrection", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetMaxLinearCorrection(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetMaxLinearCorrection", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetMaxLinearCorrection();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetMaxAngularCorrection", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetMaxAngularCorrection(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetMaxAngularCorrection", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetMaxAngularCorrection();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetBaumgarteScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetBaumgarteScale(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetBaumgarteScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetBaumgarteScale();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetBaumgarteTimeOfImpactScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetBaumgarteTimeOfImpactScale(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetBaumgarteTimeOfImpactScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetBaumgarteTimeOfImpactScale();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetTimeToSleep", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetTimeToSleep(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetTimeToSleep", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetTimeToSleep();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetLinearSleepTolerance", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetLinearSleepTolerance(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetLinearSleepTolerance", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetLinearSleepTolerance();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetAngularSleepTolerance", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetAngularSleepTolerance(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetAngularSleepTolerance", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetAngularSleepTolerance();

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetPhysicsWorldScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetPhysicsWorldScale(float value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetPhysicsWorldScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern float PhysicsBox2D_GetPhysicsWorldScale();

        /// <summary>
        /// Booleans are marshalled as a single byte (U1) in both directions instead of the default
        /// four-byte Win32 BOOL, so the native signatures must use a one-byte bool.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetAllowSleeping", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetAllowSleeping([MarshalAs(UnmanagedType.U1)] bool flag);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetAllowSleeping", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PhysicsBox2D_GetAllowSleeping();

        /// <summary>
        /// Update advances the simulation by dt. UpdateContactsOnly takes no time step and backs
        /// the ContactsOnly update state.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_Update", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_Update(float dt);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_UpdateContactsOnly", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_UpdateContactsOnly();

        /// <summary>
        /// Begin and end contacts are each read as a count, then one call per index that copies a
        /// ContactData2D into memory supplied by the caller.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetContactsBeginCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PhysicsBox2D_GetContactsBeginCount();
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetContactsBeginData", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_GetContactsBeginData(int idx, IntPtr ret);

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetContactsEndCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PhysicsBox2D_GetContactsEndCount();
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetContactsEndData", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_GetContactsEndData(int idx, IntPtr ret);

        /// <summary>
        /// The native side fills a whole ProfilerData record through the pointer in one call.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetProfilerData", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_GetProfilerData(IntPtr ret);

        /// <summary>
        /// Active impulses follow the same count-then-index pattern as contacts, with a contact
        /// point and a normal impulse written through a Vector2 pointer for each index.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetCollectingActiveImpulses", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetCollectingActiveImpulses([MarshalAs(UnmanagedType.U1)] bool value);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetActiveImpulseCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PhysicsBox2D_GetActiveImpulseCount();
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetActiveImpulseContactPoint", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_GetActiveImpulseContactPoint(int idx, IntPtr ret);
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_GetActiveImpulseNormalImpulse", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_GetActiveImpulseNormalImpulse(int idx, IntPtr ret);

        /// <summary>
        /// The segment end points go in by pointer along with an integer layer mask. On a hit,
        /// point, normal and collider handle are written through the three out pointers, and the
        /// bool reports whether anything was hit.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_RaycastClosest", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PhysicsBox2D_RaycastClosest(IntPtr p1, IntPtr p2, int layerMask, IntPtr o_collisionPointPtr, IntPtr o_collisionNormalPtr, IntPtr o_colliderPtr);

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_RaycastAny", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PhysicsBox2D_RaycastAny(IntPtr p1, IntPtr p2, int layerMask);

        /// <summary>
        /// The caller's three arrays receive up to maxCount entries each. The int result is used
        /// below as the number of filled slots.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_RaycastAll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PhysicsBox2D_RaycastAll(IntPtr p1, IntPtr p2, int layerMask, IntPtr o_collisionPoints, IntPtr o_collisionNormals, IntPtr o_colliders, int maxCount);

        /// <summary>
        /// These queries take a native collider pointer instead of a managed object and fill a
        /// handle buffer of up to maxCount entries. The returned count bounds how many handles are
        /// read.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_CollideWithCollider_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PhysicsBox2D_CollideWithCollider_private(IntPtr collider, IntPtr o_colliders, int maxCount);

        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_CollideClosestWithCollider_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PhysicsBox2D_CollideClosestWithCollider_private(IntPtr collider, IntPtr o_collisionPointPtr, IntPtr o_collisionNormalPtr, IntPtr o_colliderPtr);

        /// <summary>
        /// Receives a pointer to the collision matrix's int array together with its element count.
        /// </summary>
        [DllImport("NativeBox2D", EntryPoint = "PhysicsBox2D_SetCollisionMasks_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PhysicsBox2D_SetCollisionMasks_private(IntPtr masks, int count);

        #endregion

        #region Structs

        /// <summary>
        /// Selects what UpdatePhysics does each step. Enabled advances the world and dispatches
        /// contact events, ContactsOnly refreshes contacts without advancing time and still
        /// dispatches, and Disabled does neither.
        /// </summary>
        public enum UpdateState
        {
            Enabled,
            Disabled,
            ContactsOnly
        }

        /// <summary>
        /// The native contact getters write this struct through a raw pointer, so field order and
        /// types must stay in step with the native record. colliderA and colliderB are native
        /// handles that CollisionData2D is built from.
        /// </summary>
        public struct ContactData2D
        {
            public IntPtr colliderA;
            public IntPtr colliderB;

            public Vector2 normal;

            public int pointCount;
            public Vector2 point1;
            public Vector2 point2;
        }

        /// <summary>
        /// Also written through a raw pointer, so these eight floats must keep the order and size
        /// of the native profiler record.
        /// </summary>
        public struct ProfilerData
        {
            public float step;
            public float collide;
            public float solve;
            public float solveInit;
            public float solveVelocity;
            public float solvePosition;
            public float broadphase;
            public float solveTOI;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Value parameters and locals are fixed variables, so their address can be taken in an
        /// unsafe context without a fixed block. The pointer is used only for the duration of the
        /// native call.
        /// </summary>
        public static unsafe void SetGravity(Vector2 gravity) { PhysicsBox2D_SetGravity(new IntPtr(&gravity)); }
        public static unsafe Vector2 GetGravity() { Vector2 ret = new Vector2(); PhysicsBox2D_GetGravity(new IntPtr(&ret)); return ret; }

        /// <summary>
        /// No range checking happens in these forwarders. Any int or float, including zero or a
        /// negative value, is passed through unchanged.
        /// </summary>
        public static void SetVelocityIterations(int iterations) { PhysicsBox2D_SetVelocityIterations(iterations); }
        public static int GetVelocityIterations() { return PhysicsBox2D_GetVelocityIterations(); }

        public static void SetPositionIterations(int iterations) { PhysicsBox2D_SetPositionIterations(iterations); }
        public static int GetPositionIterations() { return PhysicsBox2D_GetPositionIterations(); }

        public static void SetLinearSlop(float value) { PhysicsBox2D_SetLinearSlop(value); }
        public static float GetLinearSlop() { return PhysicsBox2D_GetLinearSlop(); }

        public static void SetAngularSlop(float value) { PhysicsBox2D_SetAngularSlop(value); }
        public static float GetAngularSlop() { return PhysicsBox2D_GetAngularSlop(); }

        public static void SetVelocityThreshold(float value) { PhysicsBox2D_SetVelocityThreshold(value); }
        public static float GetVelocityThreshold() { return PhysicsBox2D_GetVelocityThreshold(); }

        public static void SetMaxLinearCorrection(float value) { PhysicsBox2D_SetMaxLinearCorrection(value); }
        public static float GetMaxLinearCorrection() { return PhysicsBox2D_GetMaxLinearCorrection(); }

        public static void SetMaxAngularCorrection(float value) { PhysicsBox2D_SetMaxAngularCorrection(value); }
        public static float GetMaxAngularCorrection() { return PhysicsBox2D_GetMaxAngularCorrection(); }

        public static void SetBaumgarteScale(float value) { PhysicsBox2D_SetBaumgarteScale(value); }
        public static float GetBaumgarteScale() { return PhysicsBox2D_GetBaumgarteScale(); }

        public static void SetBaumgarteTimeOfImpactScale(float value) { PhysicsBox2D_SetBaumgarteTimeOfImpactScale(value); }
        public static float GetBaumgarteTimeOfImpactScale() { return PhysicsBox2D_GetBaumgarteTimeOfImpactScale(); }

        public static void SetTimeToSleep(float value) { PhysicsBox2D_SetTimeToSleep(value); }
        public static float GetTimeToSleep() { return PhysicsBox2D_GetTimeToSleep(); }

        public static void SetLinearSleepTolerance(float value) { PhysicsBox2D_SetLinearSleepTolerance(value); }
        public static float GetLinearSleepTolerance() { return PhysicsBox2D_GetLinearSleepTolerance(); }

        public static void SetAngularSleepTolerance(float value) { PhysicsBox2D_SetAngularSleepTolerance(value); }
        public static float GetAngularSleepTolerance() { return PhysicsBox2D_GetAngularSleepTolerance(); }

        public static void SetPhysicsWorldScale(float value) { PhysicsBox2D_SetPhysicsWorldScale(value); }
        public static float GetPhysicsWorldScale() { return PhysicsBox2D_GetPhysicsWorldScale(); }

        public static void SetAllowSleeping([MarshalAs(UnmanagedType.U1)] bool flag) { PhysicsBox2D_SetAllowSleeping(flag); }
        public static bool GetAllowSleeping() { return PhysicsBox2D_GetAllowSleeping(); }

        public static void Update(float dt)
        {
            PhysicsBox2D_Update(dt);
        }
        public static void UpdateContactsOnly() { PhysicsBox2D_UpdateContactsOnly(); }

        public static int GetContactsBeginCount()
        {
            return PhysicsBox2D_GetContactsBeginCount();
        }
        /// <summary>
        /// ret starts zero-initialised, so any field the native call does not write comes back as
        /// zero. idx is expected to be below GetContactsBeginCount(), as HandleCollisionBegins
        /// keeps it.
        /// </summary>
        public static unsafe ContactData2D GetContactsBeginData(int idx)
        {
            ContactData2D ret = new ContactData2D();
            PhysicsBox2D_GetContactsBeginData(idx, new IntPtr(&ret));
            return ret;
        }

        public static int GetContactsEndCount()
        {
            return PhysicsBox2D_GetContactsEndCount();
        }
        /// <summary>
        /// Same pattern as GetContactsBeginData, reading from the end-contact list. idx is kept
        /// below GetContactsEndCount() by HandleCollisionEnds.
        /// </summary>
        public static unsafe ContactData2D GetContactsEndData(int idx)
        {
            ContactData2D ret = new ContactData2D();
            PhysicsBox2D_GetContactsEndData(idx, new IntPtr(&ret));
            return ret;
        }

        /// <summary>
        /// Returns a copy of the timings, so later native steps do not change a snapshot already
        /// taken.
        /// </summary>
        public static unsafe ProfilerData GetProfilerData()
        {
            ProfilerData ret = new ProfilerData();
            PhysicsBox2D_GetProfilerData(new IntPtr(&ret));
            return ret;
        }

        public static void SetCollectingActiveImpulses([MarshalAs(UnmanagedType.U1)] bool value)
        {
            PhysicsBox2D_SetCollectingActiveImpulses(value);
        }
        public static int GetActiveImpulseCount() { return PhysicsBox2D_GetActiveImpulseCount(); }
        /// <summary>
        /// Indexed like the contact getters, from 0 to GetActiveImpulseCount() minus one. Each call
        /// returns a fresh Vector2 that is zero where the native side writes nothing.
        /// </summary>
        public static unsafe Vector2 GetActiveImpulseContactPoint(int idx)
        {
            Vector2 ret = new Vector2();
            PhysicsBox2D_GetActiveImpulseContactPoint(idx, new IntPtr(&ret));
            return ret;
        }
        public static unsafe Vector2 GetActiveImpulseNormalImpulse(int idx)
        {
            Vector2 ret = new Vector2();
            PhysicsBox2D_GetActiveImpulseNormalImpulse(idx, new IntPtr(&ret));
            return ret;
        }

        /// <summary>
        /// Each out pointer must address writable storage of the matching type (Vector2, Vector2
        /// and IntPtr), as CollideClosestWithLine supplies through addresses of its locals. p1 and
        /// p2 are copies, so their addresses refer to this frame.
        /// </summary>
        public static unsafe bool RaycastClosest(Vector2 p1, Vector2 p2, int layerMask, IntPtr o_collisionPointPtr, IntPtr o_collisionNormalPtr, IntPtr o_colliderPtr)
        {
            return PhysicsBox2D_RaycastClosest(new IntPtr(&p1), new IntPtr(&p2), layerMask, o_collisionPointPtr, o_collisionNormalPtr, o_colliderPtr);
        }

        public static unsafe bool RaycastAny(Vector2 p1, Vector2 p2, int layerMask)
        {
            return PhysicsBox2D_RaycastAny(new IntPtr(&p1), new IntPtr(&p2), layerMask);   
        }

        /// <summary>
        /// Each output buffer must hold at least maxCount elements. CollideAllWithLine pins three
        /// arrays sized CollisionResultMaxCount and passes that same number.
        /// </summary>
        public static unsafe int RaycastAll(Vector2 p1, Vector2 p2, int layerMask, IntPtr o_collisionPoints, IntPtr o_collisionNormals, IntPtr o_colliders, int maxCount)
        {
            return PhysicsBox2D_RaycastAll(new IntPtr(&p1), new IntPtr(&p2), layerMask, o_collisionPoints, o_collisionNormals, o_colliders, maxCount);
        }

        /// <summary>
        /// These take raw handles and buffers. The ICollisionHandler implementations below supply a
        /// collider's native Self pointer and pinned arrays.
        /// </summary>
        protected static int CollideWithCollider_private(IntPtr collider, IntPtr o_colliders, int maxCount)
        {
            return PhysicsBox2D_CollideWithCollider_private(collider, o_colliders, maxCount);
        }

        protected static bool CollideClosestWithCollider_private(IntPtr collider, IntPtr o_collisionPointPtr, IntPtr o_collisionNormalPtr, IntPtr o_colliderPtr)
        {
            return PhysicsBox2D_CollideClosestWithCollider_private(collider, o_collisionPointPtr, o_collisionNormalPtr, o_colliderPtr);
        }

        /// <summary>
        /// Called from CollisionMatrix_Changed while the matrix array is pinned, so the pointer is
        /// valid only during this call.
        /// </summary>
        protected static void SetCollisionMasks_private(IntPtr masks, int count)
        {
            PhysicsBox2D_SetCollisionMasks_private(masks, count);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Unlike the world settings, this value is stored per instance. UpdatePhysics checks it on
        /// every step, and it defaults to Enabled.
        /// </summary>
        public UpdateState PhysicsUpdateState { get; set; } = UpdateState.Enabled;

        /// <summary>
        /// Every getter and setter here makes a native call and nothing is cached. Two PhysicsBox2D
        /// instances therefore see the same values, and a read after a write returns whatever the
        /// native side holds.
        /// </summary>
        public Vector2 Gravity
        {
            get { return GetGravity(); }
            set { SetGravity(value); }
        }

        [Description("The number of iterations of the physics solver when considering objects' velocities.")]
        public int VelocityIterations
        {
            get { return GetVelocityIterations(); }
            set { SetVelocityIterations(value); }
        }

        [Description("The number of iterations of the physics solver when considering objects' positions.")]
        public int PositionIterations
        {
            get { return GetPositionIterations(); }
            set { SetPositionIterations(value); }
        }

        [Description("A small length used as a collision and constraint tolerance. Usually it is chosen to be numerically significant, but visually insignificant.")]
        public float LinearSlop
        {
            get { return GetLinearSlop(); }
            set { SetLinearSlop(value); }
        }

        [Description("A small angle used as a collision and constraint tolerance. Usually it is chosen to be numerically significant, but visually insignificant.")]
        public float AngularSlop
        {
            get { return GetAngularSlop(); }
            set { SetAngularSlop(value); }
        }

        [Description("Any collision with a relative linear velocity below this threshold will be treated as inelastic.")]
        public float VelocityThreshold
        {
            get { return GetVelocityThreshold(); }
            set { SetVelocityThreshold(value); }
        }

        [Description("The maximum linear position correction used when solving constraints. This helps to prevent overshoot.")]
        public float MaxLinearCorrection
        {
            get { return GetMaxLinearCorrection(); }
            set { SetMaxLinearCorrection(value); }
        }

        [Description("The maximum angular position correction used when solving constraints. This helps to prevent overshoot.")]
        public float MaxAngularCorrection
        {
            get { return GetMaxAngularCorrection(); }
            set { SetMaxAngularCorrection(value); }
        }

        [Description("This scale factor controls how fast overlap is resolved. Ideally this would be 1 so that overlap is removed in one time step. However using values close to 1 often lead to overshoot.")]
        public float BaumgarteScale
        {
            get { return GetBaumgarteScale(); }
            set { SetBaumgarteScale(value); }
        }

        [Description("This scale factor controls how fast TOI overlap is resolved. Ideally this would be 1 so that overlap is removed in one time step. However using values close to 1 often lead to overshoot.")]
        public float BaumgarteTimeOfImpactScale
        {
            get { return GetBaumgarteTimeOfImpactScale(); }
            set { SetBaumgarteTimeOfImpactScale(value); }
        }

        [Description("The time in seconds that a body must be still before it will go to sleep.")]
        public float TimeToSleep
        {
            get { return GetTimeToSleep(); }
            set { SetTimeToSleep(value); }
        }

        [Description("A rigidbody cannot sleep if its linear velocity is above this tolerance.")]
        public float LinearSleepTolerance
        {
            get { return GetLinearSleepTolerance(); }
            set { SetLinearSleepTolerance(value); }
        }

        [Description("A rigidbody cannot sleep if its angular velocity is above this tolerance.")]
        public float AngularSleepTolerance
        {
            get { return GetAngularSleepTolerance(); }
            set { SetAngularSleepTolerance(value); }
        }

        /// <summary>
        /// Like the other settings, this is a global native value, so changing it on one instance
        /// affects the world that every instance forwards to.
        /// </summary>
        [Description("Multiply the physics world's scale, to manipulate the feel and behaviour of the objects. USE IT RESPONSIBLY!")]
        public float PhysicsWorldScale
        {
            get { return GetPhysicsWorldScale(); }
            set { SetPhysicsWorldScale(value); }
        }

        [Description("Enable/disable sleep.")]
        public bool AllowSleeping
        {
            get { return GetAllowSleeping(); }
            set { SetAllowSleeping(value); }
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// The current matrix is pushed before subscribing, so native masks and collider filters
        /// match the matrix even if it never changes later.
        /// </summary>
        protected override void OnCreate()
        {
            CollisionMatrix_Changed();
            CollisionMatrix.Changed += CollisionMatrix_Changed;
        }

        /// <summary>
        /// Removing the handler means a later matrix change no longer calls into this destroyed
        /// component, and the event's delegate no longer refers to it.
        /// </summary>
        protected override void OnDestroy()
        {
            CollisionMatrix.Changed -= CollisionMatrix_Changed;
        }

        /// <summary>
        /// Ends are handled before begins, so within one step every exit callback fires before any
        /// enter callback. In Disabled no case matches, so the world is not advanced and no contact
        /// callbacks fire.
        /// </summary>
        public override void UpdatePhysics(float dt)
        {
            switch (PhysicsUpdateState)
            {
                case UpdateState.Enabled:
                    Update(dt);
                    HandleCollisionEnds();
                    HandleCollisionBegins();
                    break;
                // The contact lists are refreshed without a time step, so bodies stay where they
                // are while begin and end events are still dispatched.
                case UpdateState.ContactsOnly:
                    UpdateContactsOnly();
                    HandleCollisionEnds();
                    HandleCollisionBegins();
                    break;
            }
        }

        /// <summary>
        /// fixed pins CollisionMatrix.Data so the garbage collector cannot move it while the native
        /// side reads it, and the pointer is valid only inside the block. Taking the address of
        /// element 0 requires Data to have at least one element.
        /// </summary>
        private unsafe void CollisionMatrix_Changed()
        {
            fixed (int* masks = &CollisionMatrix.Data[0])
            {
                SetCollisionMasks_private(new IntPtr(masks), CollisionMatrix.Data.Length);
            }

            // Update all collider filter data
            foreach (var collider in World.EnumerateActiveComponents<Collider2D>())
            {
                // This runs after the native masks are replaced, so any filter data a collider
                // derives from them is computed from the new matrix. Only active Collider2D
                // components are visited.
                collider.UpdateFilterData();
            }

        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Each begun contact becomes a CollisionData2D built from the native record. If either
        /// side is a trigger, only trigger callbacks fire, and each trigger side receives the other
        /// collider. For example, trigger A touching solid B calls A.InvokeTriggerEnter2D(B) and
        /// nothing on B. Two triggers each receive the other, and two solids each receive
        /// CollisionEnter2D.
        /// </summary>
        private void HandleCollisionBegins()
        {
            var cnt = GetContactsBeginCount();
            for (int i = 0; i < cnt; i++)
            {
                CollisionData2D cd = new CollisionData2D(GetContactsBeginData(i));

                if (cd.collider.IsTrigger || cd.incomingCollider.IsTrigger)
                {
                    if (cd.collider.IsTrigger)
                    {
                        cd.collider.InvokeTriggerEnter2D(cd.incomingCollider);
                    }

                    if (cd.incomingCollider.IsTrigger)
                    {
                        cd.incomingCollider.InvokeTriggerEnter2D(cd.collider);
                    }
                }
                else
                {
                    // The first call delivers the data with collider as the receiver.
                    // SwapComponents then exchanges the two sides, so the second call gives the
                    // former incomingCollider the same contact from its own point of view.
                    cd.collider.InvokeCollisionEnter2D(cd);
                    cd.SwapComponents();
                    cd.collider.InvokeCollisionEnter2D(cd);
                }
            }
        }

        /// <summary>
        /// Mirrors HandleCollisionBegins with exit callbacks, reading the native end list. Trigger
        /// and swap rules should change in both methods together so enter and exit stay paired for
        /// the same collider pair.
        /// </summary>
        private void HandleCollisionEnds()
        {
            var cnt = GetContactsEndCount();
            for (int i = 0; i < cnt; i++)
            {
                CollisionData2D cd = new CollisionData2D(GetContactsEndData(i));

                if (cd.collider.IsTrigger || cd.incomingCollider.IsTrigger)
                {
                    if (cd.collider.IsTrigger)
                    {
                        cd.collider.InvokeTriggerExit2D(cd.incomingCollider);
                    }

                    if (cd.incomingCollider.IsTrigger)
                    {
                        cd.incomingCollider.InvokeTriggerExit2D(cd.collider);
                    }
                }
                else
                {
                    cd.collider.InvokeCollisionExit2D(cd);
                    cd.SwapComponents();
                    cd.collider.InvokeCollisionExit2D(cd);
                }
            }
        }

        /// <summary>
        /// The 3D line's end points are converted to Vector2, the mask is cast to int, and point,
        /// normal and handle arrive through the addresses of the three locals.
        /// </summary>
        CollisionResult ICollisionHandler.CollideClosestWithLine(Line3 line, CollisionMask layerMask)
        {
            var collided = false;
            Vector2 collisionPoint = Vector2.Zero;
            Vector2 collisionNormal = Vector2.Zero;
            IntPtr colliderPtr = IntPtr.Zero;

            unsafe
            {
                collided = RaycastClosest(new Vector2(line.Start), new Vector2(line.End), ((int)layerMask), new IntPtr(&collisionPoint), new IntPtr(&collisionNormal), new IntPtr(&colliderPtr));
            }

            // On a miss the outputs are not read and CollisionResult.False is returned. On a hit
            // the handle is looked up in Collider2D.colliderHandles, so every native collider a
            // ray can hit must be registered there.
            if (collided)
            {
                return new CollisionResult
                {
                    Collided = collided,
                    CollisionPoint = new Vector3(collisionPoint),
                    CollisionNormal = new Vector3(collisionNormal),
                    Collider = Collider2D.colliderHandles[colliderPtr]
                };
            }

            return CollisionResult.False;
        }

        /// <summary>
        /// Only a yes/no answer is needed, so no output buffers or handle lookups are involved.
        /// </summary>
        bool ICollisionHandler.CollideAnyWithLine(Line3 line, CollisionMask layerMask)
        {
            return RaycastAny(new Vector2(line.Start), new Vector2(line.End), ((int)layerMask));
        }

        /// <summary>
        /// Three buffers of CollisionResultMaxCount slots are allocated on every call, and at most
        /// that many hits are requested from the native side.
        /// </summary>
        IEnumerable<CollisionResult> ICollisionHandler.CollideAllWithLine(Line3 line, CollisionMask layerMask)
        {
            var cnt = 0;
            var cps = new Vector2[CollisionResultMaxCount];
            var cns = new Vector2[CollisionResultMaxCount];
            var cls = new IntPtr[CollisionResultMaxCount];

            unsafe
            {
                // The arrays are pinned in nested blocks so all three pointers stay valid across
                // the single RaycastAll call. Taking &cps[0] requires CollisionResultMaxCount to
                // be at least 1.
                fixed (Vector2* cpsP = &cps[0])
                {
                    fixed (Vector2* cnsP = &cns[0])
                    {
                        fixed (IntPtr* clsP = &cls[0])
                        {
                            cnt = RaycastAll(new Vector2(line.Start), new Vector2(line.End), ((int)layerMask), new IntPtr(cpsP), new IntPtr(cnsP), new IntPtr(clsP), CollisionResultMaxCount);
                        }
                    }
                }
            }

            // The sequence is lazy: handle lookups run only as the caller enumerates, and
            // enumerating twice repeats them over the same arrays.
            return GenerateCollisionResults(cps, cns, cls, cnt);
        }

        /// <summary>
        /// The collider is cast to INativeReference to reach its native Self pointer. A collider
        /// that does not implement that interface makes the cast return null, and reading Self then
        /// throws.
        /// </summary>
        IEnumerable<ICollider> ICollisionHandler.CollideWithCollider(ICollider collider)
        {
            var cnt = 0;
            var cls = new IntPtr[CollisionResultMaxCount];

            unsafe
            {
                fixed (IntPtr* clsP = &cls[0])
                {
                    // The buffer capacity is passed alongside the pinned pointer, so the native
                    // side knows how many handle slots it may fill.
                    cnt = CollideWithCollider_private((collider as INativeReference).Self, new IntPtr(clsP), CollisionResultMaxCount);
                }
            }

            return GenerateCollisionResults(cls, cnt);
        }

        /// <summary>
        /// Same flow as CollideClosestWithLine, but the query starts from the collider's native
        /// pointer instead of a segment. A hit maps the returned handle through
        /// Collider2D.colliderHandles.
        /// </summary>
        CollisionResult ICollisionHandler.CollideClosestWithCollider(ICollider collider, Vector3 displacement)
        {
            bool collided = false;
            Vector2 collisionPoint = Vector2.Zero;
            Vector2 collisionNormal = Vector2.Zero;
            IntPtr colliderPtr = IntPtr.Zero;

            unsafe
            {
                collided = CollideClosestWithCollider_private((collider as INativeReference).Self, new IntPtr(&collisionPoint), new IntPtr(&collisionNormal), new IntPtr(&colliderPtr));
            }

            if (collided)
            {
                return new CollisionResult
                {
                    Collided = collided,
                    CollisionPoint = new Vector3(collisionPoint),
                    CollisionNormal = new Vector3(collisionNormal),
                    Collider = Collider2D.colliderHandles[colliderPtr]
                };
            }

            return CollisionResult.False;
        }

        /// <summary>
        /// As an iterator this does nothing until enumerated. It keeps the three arrays alive for
        /// as long as the sequence is referenced. count bounds the loop, so slots past the native
        /// return value are never read. For example, with count 2 and 128 slots, only indices 0 and
        /// 1 become results.
        /// </summary>
        private IEnumerable<CollisionResult> GenerateCollisionResults(Vector2[] collisionPoints, Vector2[] collisionNormals, IntPtr[] colliderHandles, int count)
        {
            for (var i = 0; i < count; ++i)
            {
                yield return new CollisionResult
                {
                    Collided = true,
                    CollisionPoint = new Vector3(collisionPoints[i]),
                    CollisionNormal = new Vector3(collisionNormals[i]),
                    Collider = Collider2D.colliderHandles[colliderHandles[i]]
                };
            };
        }

        /// <summary>
        /// The collider-only overload yields the managed collider for each of the first count
        /// handles, resolved lazily through the same handle table.
        /// </summary>
        private IEnumerable<ICollider> GenerateCollisionResults(IntPtr[] colliderHandles, int count)
        {
            for (var i = 0; i < count; ++i)
            {
                yield return Collider2D.colliderHandles[colliderHandles[i]];
            };
        }

        /// <summary>
        /// Capacity for every buffered query. It is read each time CollideAllWithLine or
        /// CollideWithCollider runs, so a change takes effect on the next query, and it defaults to
        /// 128.
        /// </summary>
        public int CollisionResultMaxCount { get; set; } = 128;

        #endregion
    }
}
