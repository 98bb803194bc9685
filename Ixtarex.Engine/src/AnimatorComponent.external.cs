/*
 * Binds the animator component to its native counterpart in the nativeengine library and gives the
 * class token-based member access. Each instance wrapper reads the native handle through
 * INativeReference.Self. Strings become UTF-8 buffers that live for one extern call only, and
 * structs travel by pointer to a stack local. The component's database loading, root context
 * building, dictionary and filter updates and variable access reach native code through these
 * wrappers. For fast access, ala turns a member key into an integer token with the level in its
 * upper bits, and SetFastValue and GetFastValue switch on that token.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ixtarex.Collections;
using Ixtarex.ComponentModel;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    public partial class AnimatorComponent
    {
        /// <summary>
        /// Values from 0 to 9 must match the native enum, because this type is marshalled directly
        /// as the return of AnimatorComponent_GetVariableType.
        /// </summary>
        public enum VariableType
        {
            /// <summary>
            /// Void is 0, the enum's default value. GetPropertyType has no case for it and leaves
            /// typeof(void), and GetPropertyValue returns null for it.
            /// </summary>
            Void,
            Bool,
            Int,
            Uint,
            Float,
            Color,
            Vector2,
            Vector3,
            Quaternion,
            String,
            /// <summary>
            /// Unknown is -1, outside the 0 to 9 range. The property-provider switches fall to
            /// their default for it: the type stays void, the value stays null, and a set does
            /// nothing.
            /// </summary>
            Unknown = -1
        }

        #region automatically generated

#pragma warning disable 0169, 0414, 0219

        /// <summary>
        /// This maps member keys to fast-access tokens. It is built lazily, once, inside ala.
        /// </summary>
        private static Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        #region NativeWrapper

        /// <summary>
        /// Returns the pointer to a new native animator. ConstructNative hands it to InitSelf, and
        /// every instance wrapper below reads it back through INativeReference.Self.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_Construct();

        /// <summary>
        /// Takes the index produced by AnimatorComponent_GetVariableIndex. The managed
        /// GetVariableType passes any index through without checking it first.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern AnimatorComponent.VariableType AnimatorComponent_GetVariableType(IntPtr self, int idx);

        /// <summary>
        /// The argument order is self, database path, game object, character name and animation
        /// package. All but self and the game object are UTF-8 buffers that
        /// CreateRootContext_private frees after the call.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_CreateRootContext_private(IntPtr self, IntPtr databasePath, IntPtr gameObject, IntPtr actor, IntPtr animPackRef);

        /// <summary>
        /// Called when the component deactivates, and when UpdateRootContext lacks a database path
        /// or a character.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_ResetRootContext_private(IntPtr self);

        /// <summary>
        /// Takes a UTF-8 database path and returns an int index. GetRootContextIdx frees the path
        /// buffer once the call returns.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int AnimatorComponent_GetRootContextIdx(IntPtr self, IntPtr databasePath);

        /// <summary>
        /// Needs an existing root context. UpdateRootContext calls it right after
        /// CreateRootContext_private when a state machine name is stored.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetStateMachine_private(IntPtr self, IntPtr stateMachine);

        /// <summary>
        /// Receives the name chosen through EventToRaise. TriggerEvent calls it only for a
        /// non-empty name.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_RaiseEvent(IntPtr self, IntPtr eventName);

        /// <summary>
        /// The property-provider code treats a result of -1 as "no such variable in the current
        /// context".
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int AnimatorComponent_GetVariableIndex(IntPtr self, IntPtr variableName);

        /// <summary>
        /// Variable count of the current context, returned as an int like the indexes themselves.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int AnimatorComponent_GetVariableCount(IntPtr self);

        /// <summary>
        /// U1 makes the bool a one-byte value on the native side. Without it, the default
        /// marshalling as a 4-byte BOOL would not match.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetBoolValue(IntPtr self, int idx, [MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// Int, uint and float values cross the boundary by value, so no buffer or pointer is
        /// needed.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetIntValue(IntPtr self, int idx, int value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetUIntValue(IntPtr self, int idx, uint value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetFloatValue(IntPtr self, int idx, float value);

        /// <summary>
        /// Vector, quaternion and colour values are passed by pointer to a stack copy, valid only
        /// for the duration of the call.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetVector2Value(IntPtr self, int idx, IntPtr value);

        /// <summary>
        /// Follows the same pointer-to-stack-copy convention as the Vector2 setter.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetVector3Value(IntPtr self, int idx, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetQuaternionValue(IntPtr self, int idx, IntPtr value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetColorValue(IntPtr self, int idx, IntPtr value);

        /// <summary>
        /// The string arrives as a UTF-8 buffer that SetStringValue frees after the call. To keep
        /// the value, the native side has to copy it.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetStringValue(IntPtr self, int idx, IntPtr value);

        /// <summary>
        /// The U1 return reads a one-byte native bool, matching the setter's parameter marshalling.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool AnimatorComponent_GetBoolValue(IntPtr self, int idx);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern int AnimatorComponent_GetIntValue(IntPtr self, int idx);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern uint AnimatorComponent_GetUIntValue(IntPtr self, int idx);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern float AnimatorComponent_GetFloatValue(IntPtr self, int idx);

        /// <summary>
        /// The getters for vectors, quaternions and colours do not return the struct. They write it
        /// through ret, which points at a local in the managed wrapper.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_GetVector2Value(IntPtr self, int idx, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_GetVector3Value(IntPtr self, int idx, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_GetQuaternionValue(IntPtr self, int idx, IntPtr ret);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_GetColorValue(IntPtr self, int idx, IntPtr ret);

        /// <summary>
        /// The returned pointer is marshalled to a managed string. Unlike the
        /// AnimationVariables-style getters, no DestroyNativeString call follows.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetStringValue(IntPtr self, int idx);

        /// <summary>
        /// Called from the RetargetingDatabasePath setter, and again after each root context
        /// rebuild in UpdateRootContext.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetRetargetingReference(IntPtr self, IntPtr databasePath);

        /// <summary>
        /// Called from Game_DataChanged with the stored database path when the native side reports
        /// no file watching.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_Reload(IntPtr self, IntPtr databasePath);

        /// <summary>
        /// Clears clip overrides. UpdateDictionary calls it first so that dictionaries removed from
        /// the list stop applying.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_RestoreClips_private(IntPtr self);

        /// <summary>
        /// Called once for each non-null name in the Dictionaries list, in list order.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_OverrideClips_private(IntPtr self, IntPtr dictionaryName);

        /// <summary>
        /// Called once after all overrides, closing the restore, override and resolve sequence in
        /// UpdateDictionary.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_ResolveDictionaryClips_private(IntPtr self);

        /// <summary>
        /// The names it receives carry the -node suffix that UpdateAnimationFilter appends to each
        /// ignored target.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_IgnoreTarget_private(IntPtr self, IntPtr name);

        /// <summary>
        /// Clears every ignored target before UpdateAnimationFilter reapplies the list.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_ResetAnimationFilter_private(IntPtr self);

        /// <summary>
        /// Receives the handle from World.GetAnimSystemHandle, which is set before a database is
        /// loaded or a root context is created.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetAnimSystem_private(IntPtr self, IntPtr animSystem);

        /// <summary>
        /// Delta time is a float in milliseconds. OnUpdate passes the Milliseconds part of
        /// World.DeltaTime, and UpdateRootContext passes 0 to settle the pose.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_Update_private(IntPtr self, float dtMs);

        /// <summary>
        /// Loads the database named by the UTF-8 path into the anim system that was set beforehand
        /// through AnimSystem_private.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_LoadDatabase_private(IntPtr self, IntPtr databasePath);

        /// <summary>
        /// Characters are counted per database path. Packages, state machines and dictionaries are
        /// counted from the current native state instead.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern uint AnimatorComponent_GetCharacterCount(IntPtr self, IntPtr databasePath);

        /// <summary>
        /// The index runs from 0 to the count minus one, and CharacterNames walks that whole range.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetCharacterName(IntPtr self, IntPtr databasePath, uint index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern uint AnimatorComponent_GetAnimationPackageCount(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetAnimationPackageName(IntPtr self, uint index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern uint AnimatorComponent_GetAnimationStateMachineCount(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetAnimationStateMachineName(IntPtr self, uint index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern uint AnimatorComponent_GetAnimationDictionaryCount(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetAnimationDictionaryName(IntPtr self, uint index);

        /// <summary>
        /// Get and set pair behind GlobalTimeScale_private. OnDatabasePathChanged writes 1.0 here
        /// after each database load.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern float AnimatorComponent_GetGlobalTimeScale_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_SetGlobalTimeScale_private(IntPtr self, float newTimeScale);

        /// <summary>
        /// These getters return a fresh native string pointer on each call. The public string
        /// properties copy it and then pass it to DestroyNativeString.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetCurrentStates_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetAnimationVariables_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetAnimationTrackWeightTables_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetAnimationEvents_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AnimatorComponent_GetCurrentClips_private(IntPtr self);

        /// <summary>
        /// Static with no self pointer, so the answer does not depend on any component instance.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool AnimatorComponent_IsDatabaseWatcherSupported();

        /// <summary>
        /// Static with no component pointer; the path is its only argument.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_OpenGlitchAGE(IntPtr databasePath);

        /// <summary>
        /// Overload of the call above with an extra UTF-8 arguments string. The 0 suffix keeps the
        /// two entry point names apart.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_OpenGlitchAGE0(IntPtr databasePath, IntPtr arguments);

        /// <summary>
        /// Static query paired with EnableRetargetingFeature. Neither call takes a component
        /// pointer.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool AnimatorComponent_IsRetargetingFeatureAvailable();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void AnimatorComponent_EnableRetargetingFeature([MarshalAs(UnmanagedType.U1)]bool enable);

        #endregion

        #region Constructors

        // <summary> Creates a new instance, allocating unmanaged memory for the native counterpart </summary>
        protected override void ConstructNative()
        {
            // The second argument marks the native object as owned by this instance.
            InitSelf(AnimatorComponent_Construct(), true);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Callers pass the index from GetVariableIndex. GetPropertyType and GetPropertyValue reach
        /// here only after checking it is not -1. The result decides which typed getter or setter
        /// runs.
        /// </summary>
        public AnimatorComponent.VariableType GetVariableType(int idx)
        {
            return AnimatorComponent_GetVariableType(((INativeReference)this).Self, idx);
        }

        /// <summary>
        /// Write-only, since there is no native getter; GetFastValue rejects its token 36.
        /// </summary>
        protected IntPtr AnimSystem_private { set { AnimatorComponent_SetAnimSystem_private(((INativeReference)this).Self, value); } }

        /// <summary>
        /// Every read and write goes straight to native code, and no managed copy is kept.
        /// </summary>
        protected float GlobalTimeScale_private { get { return AnimatorComponent_GetGlobalTimeScale_private(((INativeReference)this).Self); } set { AnimatorComponent_SetGlobalTimeScale_private(((INativeReference)this).Self, value); } }

        /// <summary>
        /// Each read allocates a new native string that the caller must free. CurrentStates copies
        /// it and then frees it.
        /// </summary>
        protected IntPtr CurrentStates_private { get { return AnimatorComponent_GetCurrentStates_private(((INativeReference)this).Self); } }

        /// <summary>
        /// Raw pointer behind AnimationVariables, which passes it to ConvertToString to be copied
        /// and freed.
        /// </summary>
        [TemplateIgnore(true)]
        protected IntPtr AnimationVariables_private { get { return AnimatorComponent_GetAnimationVariables_private(((INativeReference)this).Self); } }

        /// <summary>
        /// Same pattern as AnimationVariables_private, feeding AnimationTrackWeightTables.
        /// </summary>
        [TemplateIgnore(true)]
        protected IntPtr AnimationTrackWeightTables_private { get { return AnimatorComponent_GetAnimationTrackWeightTables_private(((INativeReference)this).Self); } }

        /// <summary>
        /// Feeds AnimationEvents, whose text AnimationEventList splits into event names.
        /// </summary>
        [TemplateIgnore(true)]
        protected IntPtr AnimationEvents_private { get { return AnimatorComponent_GetAnimationEvents_private(((INativeReference)this).Self); } }

        /// <summary>
        /// Feeds CurrentClips through ConvertToString.
        /// </summary>
        [TemplateIgnore(true)]
        protected IntPtr CurrentClips_private { get { return AnimatorComponent_GetCurrentClips_private(((INativeReference)this).Self); } }

        #endregion

        #region Methods
        /// <summary>
        /// Each string is converted to a native UTF-8 buffer and freed after the call. The native
        /// side must copy any string it keeps. The buffers are not freed if the native call throws.
        /// </summary>
        protected void CreateRootContext_private(string databasePath, IntPtr gameObject, string actor, string animPackRef)
        {
            // Native handle of this component, read once and reused for the call.
            var t1 = ((INativeReference)this).Self;
            // Three separate UTF-8 buffers are made, one per string argument, in argument order.
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            var t3 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(actor);
            var t4 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(animPackRef);
            // gameObject is already a native pointer, taken from the GameObject's Self in
            // UpdateRootContext, so it is passed through without conversion.
            AnimatorComponent_CreateRootContext_private(t1, t2, gameObject, t3, t4);
            // The buffers are freed only after the native call returns, so each stays valid for
            // the whole call.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t3);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t4);
        }

        /// <summary>
        /// Drops only the native root context. The managed names stay stored, so OnActivate can
        /// rebuild from them.
        /// </summary>
        protected void ResetRootContext_private()
        {
            AnimatorComponent_ResetRootContext_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Returns the native index for the given database path and frees the path buffer before
        /// returning.
        /// </summary>
        public int GetRootContextIdx(string databasePath)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            int ret = AnimatorComponent_GetRootContextIdx(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
            return ret;
        }

        /// <summary>
        /// Marshals, calls and frees: the same three steps that every string-taking wrapper here
        /// follows.
        /// </summary>
        protected void SetStateMachine_private(string stateMachine)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(stateMachine);
            AnimatorComponent_SetStateMachine_private(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        /// <summary>
        /// Called by TriggerEvent, but also callable directly. No check on the name is made here.
        /// </summary>
        public void RaiseEvent(string eventName)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(eventName);
            AnimatorComponent_RaiseEvent(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        /// <summary>
        /// Resolves a variable name to its native index. The property getters check the result for
        /// -1.
        /// </summary>
        public int GetVariableIndex(string variableName)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(variableName);
            int ret = AnimatorComponent_GetVariableIndex(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
            return ret;
        }

        public int GetVariableCount()
        {
            return AnimatorComponent_GetVariableCount(((INativeReference)this).Self);
        }

        /// <summary>
        /// SetPropertyValue reaches this only for a variable whose native type is Bool, after
        /// unboxing the value.
        /// </summary>
        public void SetBoolValue(int idx, [MarshalAs(UnmanagedType.U1)]bool value)
        {
            AnimatorComponent_SetBoolValue(((INativeReference)this).Self, idx, value);
        }

        /// <summary>
        /// Reached from SetPropertyValue only for an Int variable, so the boxed value there must be
        /// an int.
        /// </summary>
        public void SetIntValue(int idx, int value)
        {
            AnimatorComponent_SetIntValue(((INativeReference)this).Self, idx, value);
        }

        public void SetUIntValue(int idx, uint value)
        {
            AnimatorComponent_SetUIntValue(((INativeReference)this).Self, idx, value);
        }

        /// <summary>
        /// SetPropertyValue needs a boxed float to get here. A boxed double or int throws during
        /// the unboxing, before this call.
        /// </summary>
        public void SetFloatValue(int idx, float value)
        {
            AnimatorComponent_SetFloatValue(((INativeReference)this).Self, idx, value);
        }

        public unsafe void SetVector2Value(int idx, Vector2 value)
        {
            var t1 = ((INativeReference)this).Self;
            // `value` is a by-value parameter on the stack, so its address is fixed and needs no
            // pinning. The pointer must not be kept after the call.
            var t2 = (IntPtr)(&value);
            AnimatorComponent_SetVector2Value(t1, idx, t2);
        }

        /// <summary>
        /// Same stack-pointer pattern as SetVector2Value, for a three-component vector.
        /// </summary>
        public unsafe void SetVector3Value(int idx, Vector3 value)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = (IntPtr)(&value);
            AnimatorComponent_SetVector3Value(t1, idx, t2);
        }

        public unsafe void SetQuaternionValue(int idx, Quaternion value)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = (IntPtr)(&value);
            AnimatorComponent_SetQuaternionValue(t1, idx, t2);
        }

        public unsafe void SetColorValue(int idx, Color value)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = (IntPtr)(&value);
            AnimatorComponent_SetColorValue(t1, idx, t2);
        }

        /// <summary>
        /// The string is copied to a UTF-8 buffer that lives only for the call, so the native
        /// variable must store its own copy.
        /// </summary>
        public void SetStringValue(int idx, string value)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
            AnimatorComponent_SetStringValue(t1, idx, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        public bool GetBoolValue(int idx)
        {
            return AnimatorComponent_GetBoolValue(((INativeReference)this).Self, idx);
        }

        public int GetIntValue(int idx)
        {
            return AnimatorComponent_GetIntValue(((INativeReference)this).Self, idx);
        }

        /// <summary>
        /// GetPropertyValue boxes this uint when the variable's type is Uint.
        /// </summary>
        public uint GetUIntValue(int idx)
        {
            return AnimatorComponent_GetUIntValue(((INativeReference)this).Self, idx);
        }

        public float GetFloatValue(int idx)
        {
            return AnimatorComponent_GetFloatValue(((INativeReference)this).Self, idx);
        }

        public unsafe Vector2 GetVector2Value(int idx)
        {
            var t1 = ((INativeReference)this).Self;
            // The native side writes the result into this local through the pointer. It stays
            // default-initialised if nothing is written.
            var t2 = default(Vector2);
            var t3 = (IntPtr)(&t2);
            AnimatorComponent_GetVector2Value(t1, idx, t3);
            return t2;
        }

        /// <summary>
        /// Same out-pointer pattern as GetVector2Value.
        /// </summary>
        public unsafe Vector3 GetVector3Value(int idx)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = default(Vector3);
            var t3 = (IntPtr)(&t2);
            AnimatorComponent_GetVector3Value(t1, idx, t3);
            return t2;
        }

        public unsafe Quaternion GetQuaternionValue(int idx)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = default(Quaternion);
            var t3 = (IntPtr)(&t2);
            AnimatorComponent_GetQuaternionValue(t1, idx, t3);
            return t2;
        }

        /// <summary>
        /// Same out-pointer pattern. GetPropertyValue returns the Color boxed.
        /// </summary>
        public unsafe Color GetColorValue(int idx)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = default(Color);
            var t3 = (IntPtr)(&t2);
            AnimatorComponent_GetColorValue(t1, idx, t3);
            return t2;
        }

        /// <summary>
        /// The returned native pointer is converted straight to a managed string in one expression.
        /// </summary>
        public string GetStringValue(int idx)
        {
            var t1 = ((INativeReference)this).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(AnimatorComponent_GetStringValue(t1, idx));
        }

        /// <summary>
        /// The setter sends whatever value it receives, including an empty path. UpdateRootContext
        /// calls this only when a path is stored.
        /// </summary>
        public void SetRetargetingReference(string databasePath)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            AnimatorComponent_SetRetargetingReference(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        /// <summary>
        /// Takes the database path as UTF-8 and frees it after the native reload call returns.
        /// </summary>
        public void Reload(string databasePath)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            AnimatorComponent_Reload(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        protected void RestoreClips_private()
        {
            AnimatorComponent_RestoreClips_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// The name comes from the Dictionaries list, where null entries are skipped before
        /// reaching here.
        /// </summary>
        protected void OverrideClips_private(string dictionaryName)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(dictionaryName);
            AnimatorComponent_OverrideClips_private(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        protected void ResolveDictionaryClips_private()
        {
            AnimatorComponent_ResolveDictionaryClips_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// The name is sent exactly as given; the -node suffix is added by the caller.
        /// </summary>
        protected void IgnoreTarget_private(string name)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            AnimatorComponent_IgnoreTarget_private(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        protected void ResetAnimationFilter_private()
        {
            AnimatorComponent_ResetAnimationFilter_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// dtMs is a float, so the int milliseconds from OnUpdate convert to it without loss.
        /// </summary>
        protected void Update_private(float dtMs)
        {
            AnimatorComponent_Update_private(((INativeReference)this).Self, dtMs);
        }

        /// <summary>
        /// The DatabasePath setter calls this with the new path, which may be empty.
        /// </summary>
        protected void LoadDatabase_private(string databasePath)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            AnimatorComponent_LoadDatabase_private(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        /// <summary>
        /// Counts the characters in the database at the given path. CharacterNames calls it only
        /// when a path is set.
        /// </summary>
        public uint GetCharacterCount(string databasePath)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            uint ret = AnimatorComponent_GetCharacterCount(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
            return ret;
        }

        /// <summary>
        /// The database path is marshalled on every call, so CharacterNames converts it once per
        /// character.
        /// </summary>
        public string GetCharacterName(string databasePath, uint index)
        {
            var t1 = ((INativeReference)this).Self;
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            // The managed copy is taken before the path buffer is freed. The returned native name
            // itself is not released here.
            var t3 = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(AnimatorComponent_GetCharacterName(t1, t2, index));
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
            return t3;
        }

        /// <summary>
        /// Counts packages in the current native state. AnimationPackageNames iterates from 0 to
        /// this count minus one.
        /// </summary>
        public uint GetAnimationPackageCount()
        {
            return AnimatorComponent_GetAnimationPackageCount(((INativeReference)this).Self);
        }

        /// <summary>
        /// Copies the native name to a managed string in one step. The index is not checked against
        /// the count here.
        /// </summary>
        public string GetAnimationPackageName(uint index)
        {
            var t1 = ((INativeReference)this).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(AnimatorComponent_GetAnimationPackageName(t1, index));
        }

        /// <summary>
        /// State machines are counted from the current native state, like packages.
        /// </summary>
        public uint GetAnimationStateMachineCount()
        {
            return AnimatorComponent_GetAnimationStateMachineCount(((INativeReference)this).Self);
        }

        public string GetAnimationStateMachineName(uint index)
        {
            var t1 = ((INativeReference)this).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(AnimatorComponent_GetAnimationStateMachineName(t1, index));
        }

        /// <summary>
        /// AnimationPackageDictionaries reads this count and then asks for each name in turn.
        /// </summary>
        public uint GetAnimationDictionaryCount()
        {
            return AnimatorComponent_GetAnimationDictionaryCount(((INativeReference)this).Self);
        }

        public string GetAnimationDictionaryName(uint index)
        {
            var t1 = ((INativeReference)this).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(AnimatorComponent_GetAnimationDictionaryName(t1, index));
        }

        /// <summary>
        /// Game_DataChanged checks this on every event before deciding to reload.
        /// </summary>
        public static bool IsDatabaseWatcherSupported()
        {
            return AnimatorComponent_IsDatabaseWatcherSupported();
        }

        /// <summary>
        /// Static: the path buffer is the only native allocation, and it is freed after the call.
        /// </summary>
        public static void OpenGlitchAGE(string databasePath)
        {
            var t1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            AnimatorComponent_OpenGlitchAGE(t1);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t1);
        }

        /// <summary>
        /// Two buffers, freed in creation order once the native call returns.
        /// </summary>
        public static void OpenGlitchAGE(string databasePath, string arguments)
        {
            var t1 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(databasePath);
            var t2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(arguments);
            AnimatorComponent_OpenGlitchAGE0(t1, t2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t1);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(t2);
        }

        /// <summary>
        /// Static query with no component pointer.
        /// </summary>
        public static bool IsRetargetingFeatureAvailable()
        {
            return AnimatorComponent_IsRetargetingFeatureAvailable();
        }

        /// <summary>
        /// Takes no component pointer, so it does not act on any particular instance.
        /// </summary>
        public static void EnableRetargetingFeature([MarshalAs(UnmanagedType.U1)]bool enable)
        {
            AnimatorComponent_EnableRetargetingFeature(enable);
        }

        #endregion

        #region Fast Access
        /// <summary>
        /// Writes a member by token. The level says how many classes up the hierarchy the member
        /// lives, the same level that ala packs into the token's upper bits.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A non-zero level belongs to a base class. It is forwarded with the level reduced by
            // one until it reaches the owner.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, (level - 1), value);
            else
            {
                // Every token from 1 to 42 has a case: writable members assign, and the rest
                // throw. Only values outside 1 to 42 reach default.
                switch (token)
                {
                    // These tokens are read-only members, computed or getter-only, so writing them
                    // throws.
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 24:
                    case 25:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                    case 30:
                    case 31:
                    // Token 34 is the event dictionary, and 38 to 42 are the native-pointer
                    // getters; all of them have getters only.
                    case 34:
                    case 38:
                    case 39:
                    case 40:
                    case 41:
                    case 42:
                        throw new Ixtarex.Aspects.FastAccessException(token);
                    case 1:
                        // Tokens 1 to 12 write backing fields directly, with no setter side
                        // effects such as reloads, dirty flags or context rebuilds.
                        databasePath = (string)value;
                        break;
                    case 2:
                        retargetingDatabasePath = (string)value;
                        break;
                    case 3:
                        character = (string)value;
                        break;
                    case 4:
                        animationPackage = (string)value;
                        break;
                    case 5:
                        rootStateMachine = (string)value;
                        break;
                    case 6:
                        // Writing true here makes the next OnUpdate reapply the dictionaries, just
                        // as the Dictionaries setter would.
                        dictionaryIsDirty = (bool)value;
                        break;
                    case 7:
                        // Unlike token 32, this leaves dictionaryIsDirty unchanged. The new list
                        // is not applied until something else marks the dictionaries dirty.
                        dictionaries = (List<string>)value;
                        break;
                    case 8:
                        animationFilterIsDirty = (bool)value;
                        break;
                    case 9:
                        ignoredTargets = (List<string>)value;
                        break;
                    case 10:
                        animEventToRaise = (string)value;
                        break;
                    case 11:
                        // Replaces the whole type cache that GetPropertyType reads and writes.
                        VariablesTypes = (Dictionary<string, Type>)value;
                        break;
                    case 12:
                        // Assigning the delegate replaces all current subscribers rather than
                        // adding one.
                        PropertyProviderChanged = (EventHandler)value;
                        break;
                    // Tokens 13 and up go through the property setters. DatabasePath, for example,
                    // loads the database and can throw FileNotFoundException.
                    case 13:
                        DatabasePath = (string)value;
                        break;
                    case 14:
                        // Goes through the setter, so the reference reaches native code at once,
                        // whether or not the component is Created.
                        RetargetingDatabasePath = (string)value;
                        break;
                    case 15:
                        // The setter rebuilds the root context on a real change, but only once the
                        // component is Created.
                        Character = (string)value;
                        break;
                    case 16:
                        AnimationPackage = (string)value;
                        break;
                    case 17:
                        RootStateMachine = (string)value;
                        break;
                    case 18:
                        // Same native write as token 37, made through the public property.
                        GlobalTimeScale = (float)value;
                        break;
                    case 23:
                        // Takes effect at the next root context rebuild.
                        ForceUpdateOnContextChange = (bool)value;
                        break;
                    case 32:
                        // The setter marks the dictionaries dirty, so the next OnUpdate reapplies
                        // them.
                        Dictionaries = (List<string>)value;
                        break;
                    case 33:
                        // Marks the filter dirty for the next OnUpdate, which raw token 9 does not
                        // do.
                        IgnoredTargets = (List<string>)value;
                        break;
                    case 35:
                        // `as` lets a non-string value become null instead of throwing. A later
                        // TriggerEvent would then throw on the null name.
                        EventToRaise = value as string;
                        break;
                    case 36:
                        // The value must be a boxed IntPtr. The handle goes straight to native
                        // code.
                        AnimSystem_private = (IntPtr)value;
                        break;
                    case 37:
                        GlobalTimeScale_private = (float)value;
                        break;
                    // Tokens outside 1 to 42, such as 0 or 43, end here.
                    default:
                        throw new Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Reads a member by token and mirrors SetFastValue: a level above zero is passed to the
        /// base class one level lower.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.__n7e112281d370f3d69a0cd4d1(token, (level - 1));
            else
            {
                // Every token from 1 to 42 except 36 returns a value, including the read-only
                // members that SetFastValue rejects.
                switch (token)
                {
                    // AnimSystem_private has only a setter, so it cannot be read.
                    case 36:
                        throw new Ixtarex.Aspects.FastAccessException(token);
                    // Tokens 1 to 12 return the backing fields as stored, with no getter logic.
                    case 1:
                        return databasePath;
                    case 2:
                        return retargetingDatabasePath;
                    case 3:
                        return character;
                    case 4:
                        return animationPackage;
                    case 5:
                        return rootStateMachine;
                    case 6:
                        return dictionaryIsDirty;
                    case 7:
                        return dictionaries;
                    case 8:
                        return animationFilterIsDirty;
                    case 9:
                        return ignoredTargets;
                    case 10:
                        return animEventToRaise;
                    case 11:
                        return VariablesTypes;
                    case 12:
                        return PropertyProviderChanged;
                    // Tokens 13 and up read through the properties, so their getters run, native
                    // calls included.
                    case 13:
                        return DatabasePath;
                    case 14:
                        return RetargetingDatabasePath;
                    case 15:
                        return Character;
                    case 16:
                        return AnimationPackage;
                    case 17:
                        return RootStateMachine;
                    case 18:
                        return GlobalTimeScale;
                    case 19:
                        // Tokens 19 to 22 each create and free a native string on every read.
                        return AnimationVariables;
                    case 20:
                        return AnimationTrackWeightTables;
                    case 21:
                        return AnimationEvents;
                    case 22:
                        return CurrentClips;
                    case 23:
                        return ForceUpdateOnContextChange;
                    case 24:
                        // Tokens 24 and 25 return new lists, parsed again from the native text on
                        // each read.
                        return AnimationEventList;
                    case 25:
                        return AnimationVariableList;
                    case 26:
                        // Reading 26, 27 or 31 can throw on a duplicate name, because those
                        // getters key ToDictionary without Distinct. Tokens 28 and 34 remove
                        // duplicates first.
                        return CharacterNames;
                    case 27:
                        return AnimationPackageNames;
                    case 28:
                        return AnimationStateMachineNames;
                    case 29:
                        return CurrentStates;
                    case 30:
                        return AnimationPackageDictionaries;
                    case 31:
                        return DictionariesDatabase;
                    case 32:
                        return Dictionaries;
                    case 33:
                        return IgnoredTargets;
                    case 34:
                        return AnimationEventDictionnary;
                    case 35:
                        return EventToRaise;
                    // These getters return raw native string pointers that the caller becomes
                    // responsible for freeing.
                    case 37:
                        // Token 37 returns the float time scale boxed, the same value as token 18.
                        return GlobalTimeScale_private;
                    case 38:
                        // Each read makes a new native call and a new allocation, so repeated
                        // reads allocate again every time.
                        return CurrentStates_private;
                    case 39:
                        return AnimationVariables_private;
                    case 40:
                        return AnimationTrackWeightTables_private;
                    case 41:
                        return AnimationEvents_private;
                    case 42:
                        return CurrentClips_private;
                    // Tokens outside 1 to 42 land here, as in SetFastValue.
                    default:
                        throw new Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Synchronized serialises the lazy map build. Without it, two threads could both see null
        /// and race on the map.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        protected static new int ala(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // The map is built on the first call only, and every later call reuses it.
            if (__FastAccessMap == null)
            {
                // 42 is the number of members in this class, tokens 1 to 42. It pre-sizes the map
                // so it never grows. New members need a new token here and in both switches.
                var map = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>(42);
                // Each key pairs the assembly and type text with a member name. Members whose
                // names differ only in case, like databasePath and DatabasePath, get separate
                // tokens (1 and 13).
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"databasePath")] = 1;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"retargetingDatabasePath")] = 2;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"character")] = 3;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"animationPackage")] = 4;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"rootStateMachine")] = 5;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"dictionaryIsDirty")] = 6;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"dictionaries")] = 7;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"animationFilterIsDirty")] = 8;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"ignoredTargets")] = 9;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"animEventToRaise")] = 10;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"VariablesTypes")] = 11;
                // The event's backing delegate counts as a member and gets token 12.
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"PropertyProviderChanged")] = 12;
                // Tokens 13 onward are the properties, numbered to match the cases in both
                // switches.
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"DatabasePath")] = 13;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"RetargetingDatabasePath")] = 14;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"Character")] = 15;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationPackage")] = 16;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"RootStateMachine")] = 17;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"GlobalTimeScale")] = 18;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationVariables")] = 19;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationTrackWeightTables")] = 20;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationEvents")] = 21;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"CurrentClips")] = 22;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"ForceUpdateOnContextChange")] = 23;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationEventList")] = 24;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationVariableList")] = 25;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"CharacterNames")] = 26;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationPackageNames")] = 27;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationStateMachineNames")] = 28;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"CurrentStates")] = 29;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationPackageDictionaries")] = 30;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"DictionariesDatabase")] = 31;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"Dictionaries")] = 32;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"IgnoredTargets")] = 33;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationEventDictionnary")] = 34;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"EventToRaise")] = 35;
                // Token 36 maps a write-only property, and GetFastValue throws for it.
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimSystem_private")] = 36;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"GlobalTimeScale_private")] = 37;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"CurrentStates_private")] = 38;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationVariables_private")] = 39;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationTrackWeightTables_private")] = 40;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"AnimationEvents_private")] = 41;
                map[new Ixtarex.Aspects.FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.AnimatorComponent", @"CurrentClips_private")] = 42;
                // The map is assigned only after all 42 entries are added, so later calls never
                // see a partly filled map.
                __FastAccessMap = map;
            }

            // Holds either the local token with its level bits or the result from the base class.
            int value;
            // An unknown key is passed to the base class with level plus one. A local hit stores
            // the level in bits 24 and up, so level 1 with token 5 gives 0x01000005.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
                value = BaseAnimatorComponent.als(fastTokenKey, level + 1);
            else
                value |= (level << 24);

            // For example, the key for Character at level 2 finds token 15 and returns 15 | (2 <<
            // 24) = 0x0200000F, which is 33554447.
            return value;
        }
        #endregion

#pragma warning restore 0169, 0414, 0219

        #endregion automatically generated
    }
}
