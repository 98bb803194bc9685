/*
 * Wraps a native embedded animator as an engine component: most properties and methods pass the
 * component's native Self pointer to a nativeengine export, so the current clip, time, loop and
 * time scale live on the native side. The constructor binds the native animator to a scene node
 * through the owning GameObject. The lifecycle overrides activate and deactivate it and advance
 * blending each frame. Cinematic playback takes over timing by zeroing the time scale and writing
 * TimeMS directly. A token table built in amo, paired with GetFastValue and SetFastValue, lets
 * callers read and write members by number, and any nonzero level is passed on to the base class.
 */
using Ixtarex.Sequences;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The IColladaNodeComponent, ICinematicPlayable and IFastAccess members are implemented
    /// explicitly, so callers reach them only through a reference of that interface type.
    /// </summary>
    [ComponentAttribute("Animation/Embedded Animator", false)]
    [KeepInHeadlessMode(false)]
    [Scriptable]
    public class EmbeddedAnimatorComponent : BaseAnimatorComponent, IColladaNodeComponent, IAnimator, ICinematicPlayable, IFastAccess
    {
        /// <summary>
        /// Shared by all instances and seeded with a fixed value, so the offsets drawn in OnStart
        /// repeat from run to run as long as components start in the same order.
        /// </summary>
        private static Random random = new Random(1);

        /// <summary>
        /// Maps a (type, member name) key to its token; it stays null until amo first runs, is
        /// filled once, and is reused by every later call.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Values cross into native code as plain numbers in both directions, so member order fixes
        /// their meaning there; reordering or inserting members changes what native code receives.
        /// </summary>
        public enum InterpolationModeType
        {
            // Use the default animation engine technique
            Default,
            // Snap transitions no matter what
            Step,
            // Linear interpolation between keyframes, when applicable
            Linear,
            // Snap transitions only for keyframed animation data (between track data in the same channel there will be no transition)
            KeySnap,
        }

        /// <summary>
        /// Read only in OnStart; when true, the starting time is drawn at random within the current
        /// clip.
        /// </summary>
        public bool RandomizeTimeOffset { get; set; }
        /// <summary>
        /// Play adds a culler only while this is null, and EndPlay removes it and sets this back to
        /// null, so repeated Play calls during one playback add at most one.
        /// </summary>
        public AnimationCullerComponent animCullerComp;

        /// <summary>
        /// Each import takes the native object pointer from INativeReference.Self as its first
        /// argument; bool results here and the bool argument of SetLoop are marshaled as a single
        /// byte.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool EmbeddedAnimatorComponent_GetLoop(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool EmbeddedAnimatorComponent_HasAnimationTrackOfType(/*this*/IntPtr self, glitch.collada.SChannel.Type type);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr EmbeddedAnimatorComponent_Construct();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_BindTo_private(/*this*/IntPtr self, /*GameObject*/IntPtr gameObject, /*IntPtr*/IntPtr animatorSet);

        /// <summary>
        /// Returns a pointer to a UTF-8 string, which GetClipName turns into a managed string.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr EmbeddedAnimatorComponent_GetClipName(/*this*/IntPtr self, int idx);

        /// <summary>
        /// Takes a native UTF-8 copy of the name that GetClipIndex allocates before the call and
        /// frees after it.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int EmbeddedAnimatorComponent_GetClipIndex(/*this*/IntPtr self, /*string*/IntPtr name);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int EmbeddedAnimatorComponent_GetClipCount(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_SetCurrentClip_private(/*this*/IntPtr self, int value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int EmbeddedAnimatorComponent_GetCurrentClip_private(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetCurrentClipLength(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_SetInterpolationMode(/*this*/IntPtr self, InterpolationModeType value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern InterpolationModeType EmbeddedAnimatorComponent_GetInterpolationMode(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetClipStartTime(/*this*/IntPtr self, int idx);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetClipEndTime(/*this*/IntPtr self, int idx);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_SetTimeMS(/*this*/IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetTimeMS(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetTimeMSMin(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_SetTime(/*this*/IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetTime(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_SetLoop(/*this*/IntPtr self, [MarshalAs(UnmanagedType.U1)] bool loop);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetTimeScale(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_SetTimeScale(/*this*/IntPtr self, float timeScale);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetClipLength(/*this*/IntPtr self, int clip);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_Activate_private(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_Deactivate_private(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_FakeUpdate(/*this*/IntPtr self, float deltaTime);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_SetTransitionLength(/*this*/IntPtr self, float length);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float EmbeddedAnimatorComponent_GetTransitionLength(/*this*/IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_UpdateBlending(/*this*/IntPtr self, float deltaTimeMs);

        /// <summary>
        /// Binding runs during construction and reads this.GameObject, so the base class must have
        /// a GameObject ready by the time this body runs.
        /// </summary>
        public EmbeddedAnimatorComponent(IntPtr animatorNode)
        {
            ((IColladaNodeComponent)this).BindToNode(animatorNode);
        }

        void IColladaNodeComponent.BindToNode(IntPtr animatorNode)
        {
            // Hands native code both the owning GameObject's native pointer and the scene node
            // pointer, which are joined in BindTo_private with this component's own Self.
            this.BindTo_private(((INativeReference)this.GameObject).Self, animatorNode);
        }

        /// <summary>
        /// Maps each clip name to itself, giving the editor choice list and ClipNames the same
        /// data.
        /// </summary>
        private Dictionary<string, string> CurrentClipName_Values
        {
            get
            {
                // Rebuilt from native data on every read; Dictionary.Add throws ArgumentException
                // if two clips report the same name and ArgumentNullException if a name comes back
                // null.
                Dictionary<string, string> ret = new Dictionary<string, string>();
                for (int i = 0; i < this.ClipCount; ++i)
                {
                    string cliName = this.GetClipName(i);
                    ret.Add(cliName, cliName);
                }

                return ret;
            }
        }

        /// <summary>
        /// Choice names its source property as a string, which the compiler does not check, so
        /// renaming CurrentClipName_Values must update this text and the matching key in amo.
        /// </summary>
        [Choice("CurrentClipName_Values"), AnimationClip]
        public string CurrentClipName
        {
            set
            {
                // Names native code cannot find are expected to yield an index outside
                // 0..ClipCount-1; such values and any other out-of-range index are dropped
                // silently, leaving the current clip unchanged.
                int clipId = this.GetClipIndex(value);
                if (clipId >= 0 && clipId < this.ClipCount)
                {
                    CurrentClip_private = clipId;
                }
            }
            get
            {
                // Reads the clip index from native code each time, then looks up its name.
                return GetClipName(CurrentClip_private);
            }
        }

        public IEnumerable<string> ClipNames
        {
            get
            {
                // Builds the whole name dictionary just to expose its keys, so each read calls
                // native code once for the count and once per clip.
                return CurrentClipName_Values.Keys;
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // Runs a zero-length native update after base creation has finished, so the base setup
            // is in place before native code is stepped.
            FakeUpdate(0);
        }

        public override void OnStart()
        {
            if(this.RandomizeTimeOffset)
            {
                // CurrentClipLength is the upper bound of TimeMS, so it is in milliseconds;
                // dividing by 1000 puts the offset in the units Time takes, e.g. a 2000 ms clip
                // gives an offset in [0, 2).
                this.Time = (float)random.NextDouble() * CurrentClipLength / 1000f;
            }

            // case of animator already deactivated from ToolChain
            if(!Active)
                OnDeactivate();
        }

        public override void OnActivate()
        {
            // Lifecycle hooks only forward to native activation; no managed state changes.
            Activate_private();
        }

        public override void OnDeactivate()
        {
            Deactivate_private();
        }

        public override void OnUpdate()
        {
            // The frame's DeltaTime is read through its Milliseconds member and passed as a float
            // to native blending.
            this.UpdateBlending((float)this.World.DeltaTime.Milliseconds);
        }

        void ICinematicPlayable.BeginPlay()
        {
            // Stops the animator from advancing on its own so that Play alone sets the time.
            this.TimeScale = 0;
        }

        void ICinematicPlayable.Play(float absoluteTime, float relativeTime)
        {
            // A culler is added only if none is held yet, culling is enabled, and the device is
            // not flagged as low end.
            if(this.animCullerComp == null && AnimationCullerComponent.AnimationCullerEnabled && !AnimationCullerComponent.AnimationCullerLowEndDevice)
            {
                this.animCullerComp = this.GameObject.AddComponent<AnimationCullerComponent>();
            }

            // relativeTime is in seconds and TimeMS in milliseconds, e.g. relativeTime 1.5 sets
            // TimeMS to 1500.
            this.TimeMS = relativeTime*1000;
        }

        void ICinematicPlayable.EndPlay()
        {
            if (this.animCullerComp != null)
            {
                // Clearing the field after removal lets the next playback add a fresh culler.
                this.GameObject.RemoveComponent(this.animCullerComp);
                this.animCullerComp = null;
            }
        }

        protected override void ConstructNative()
        {
            // Creates the native animator and stores its pointer as this component's Self, which
            // every later native call relies on.
            InitSelf(EmbeddedAnimatorComponent_Construct(), true);
        }

        protected void BindTo_private(IntPtr gameObject, IntPtr animatorSet)
        {
            EmbeddedAnimatorComponent_BindTo_private(((INativeReference)this).Self, gameObject, animatorSet);
        }

        public string GetClipName(int idx)
        {
            IntPtr self = ((INativeReference)this).Self;
            // Converts the returned native UTF-8 pointer to a managed string.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(EmbeddedAnimatorComponent_GetClipName(self, idx));
        }

        public int GetClipIndex(string name)
        {
            IntPtr self = ((INativeReference)this).Self;
            // The same marshaler allocates the native copy and frees it after the native call
            // returns; the index is kept in a local so it can be returned after the cleanup.
            IntPtr name_ = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            int result = EmbeddedAnimatorComponent_GetClipIndex(self, name_);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(name_);
            return result;
        }

        public bool HasAnimationTrackOfType(glitch.collada.SChannel.Type type)
        {
            return EmbeddedAnimatorComponent_HasAnimationTrackOfType(((INativeReference)this).Self, type);
        }

        public float GetClipStartTime(int idx)
        {
            return EmbeddedAnimatorComponent_GetClipStartTime(((INativeReference)this).Self, idx);
        }

        public float GetClipEndTime(int idx)
        {
            return EmbeddedAnimatorComponent_GetClipEndTime(((INativeReference)this).Self, idx);
        }

        public float GetClipLength(int clip)
        {
            return EmbeddedAnimatorComponent_GetClipLength(((INativeReference)this).Self, clip);
        }

        protected void Activate_private()
        {
            EmbeddedAnimatorComponent_Activate_private(((INativeReference)this).Self);
        }

        protected void Deactivate_private()
        {
            EmbeddedAnimatorComponent_Deactivate_private(((INativeReference)this).Self);
        }

        public void FakeUpdate(float deltaTime)
        {
            EmbeddedAnimatorComponent_FakeUpdate(((INativeReference)this).Self, deltaTime);
        }

        public void UpdateBlending(float deltaTimeMs)
        {
            EmbeddedAnimatorComponent_UpdateBlending(((INativeReference)this).Self, deltaTimeMs);
        }

        /// <summary>
        /// Queried from native code on every read, and CurrentClipName_Values reads it again on
        /// each loop pass.
        /// </summary>
        public int ClipCount
        {
            get
            {
                return EmbeddedAnimatorComponent_GetClipCount(((INativeReference)this).Self);
            }
        }

        /// <summary>
        /// Raw clip index with no range check; CurrentClipName checks the range first, but
        /// fast-access token 7 writes here directly.
        /// </summary>
        protected int CurrentClip_private
        {
            get
            {
                return EmbeddedAnimatorComponent_GetCurrentClip_private(((INativeReference)this).Self);
            }

            set
            {
                EmbeddedAnimatorComponent_SetCurrentClip_private(((INativeReference)this).Self, value);
            }
        }

        [Scriptable]
        public float CurrentClipLength
        {
            get
            {
                return EmbeddedAnimatorComponent_GetCurrentClipLength(((INativeReference)this).Self);
            }
        }

        public InterpolationModeType InterpolationMode
        {
            get
            {
                return EmbeddedAnimatorComponent_GetInterpolationMode(((INativeReference)this).Self);
            }

            set
            {
                EmbeddedAnimatorComponent_SetInterpolationMode(((INativeReference)this).Self, value);
            }
        }

        /// <summary>
        /// Range names its bounds as strings, so the editor limits TimeMS to
        /// TimeMSMin..CurrentClipLength, both read live from native code.
        /// </summary>
        [Range("TimeMSMin", "CurrentClipLength")]
        public float TimeMS
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTimeMS(((INativeReference)this).Self);
            }

            set
            {
                EmbeddedAnimatorComponent_SetTimeMS(((INativeReference)this).Self, value);
            }
        }

        public float TimeMSMin
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTimeMSMin(((INativeReference)this).Self);
            }
        }

        /// <summary>
        /// Set in seconds by OnStart when randomizing, whereas Play drives the millisecond TimeMS
        /// instead.
        /// </summary>
        public float Time
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTime(((INativeReference)this).Self);
            }

            set
            {
                EmbeddedAnimatorComponent_SetTime(((INativeReference)this).Self, value);
            }
        }

        public bool Loop
        {
            get
            {
                return EmbeddedAnimatorComponent_GetLoop(((INativeReference)this).Self);
            }

            set
            {
                EmbeddedAnimatorComponent_SetLoop(((INativeReference)this).Self, value);
            }
        }

        public float TimeScale
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTimeScale(((INativeReference)this).Self);
            }

            set
            {
                EmbeddedAnimatorComponent_SetTimeScale(((INativeReference)this).Self, value);
            }
        }

        public float TransitionLength
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTransitionLength(((INativeReference)this).Self);
            }
            set
            {
                EmbeddedAnimatorComponent_SetTransitionLength(((INativeReference)this).Self, value);
            }
        }

        /// <summary>
        /// Level 0 means a member of this class; any higher level is passed to the base with level
        /// reduced by one, matching the level packed into the token by amo.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else
            {
                switch (token)
                {
                    // Tokens 3, 4, 6, 8 and 11 are read-only members, so writes to them are
                    // ignored rather than rejected.
                    case 3: break;
                    case 4: break;
                    case 6: break;
                    case 8: break;
                    case 11: break;
                    case 1:
                        // Each cast throws InvalidCastException if value has the wrong boxed type,
                        // e.g. a double for a float member.
                        this.animCullerComp = ((AnimationCullerComponent)(value)); break;
                    case 2:
                        this.RandomizeTimeOffset = (bool)value; break;
                    case 5:
                        // Goes through the checked setter, so an unknown name is silently ignored.
                        this.CurrentClipName = (string)value; break;
                    case 7:
                        this.CurrentClip_private = (int)value; break;
                    case 9:
                        this.InterpolationMode = (Ixtarex.Engine.EmbeddedAnimatorComponent.InterpolationModeType)value; break;
                    case 10:
                        this.TimeMS = (float)value; break;
                    case 12:
                        this.Time = (float)value; break;
                    case 13:
                        this.Loop = (bool)value; break;
                    case 14:
                        this.TimeScale = (float)value; break;
                    case 15:
                        this.TransitionLength = (float)value; break;
                    // Tokens outside 1..15 at this level throw rather than fall through.
                    default: throw new FastAccessException(token);
                }
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            // Levels above zero belong to the base class, which receives level reduced by one.
            if (level != 0)
                return base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            // Token numbers must stay in step with the switch in SetFastValue and the table in
            // amo.
            switch (token)
            {
                case 1: return this.animCullerComp;

                case 2: return this.RandomizeTimeOffset;

                case 3: return this.CurrentClipName_Values;

                case 4: return this.ClipNames;

                case 5: return this.CurrentClipName;

                case 6: return this.ClipCount;

                case 7: return this.CurrentClip_private;

                case 8: return this.CurrentClipLength;

                case 9: return this.InterpolationMode;

                case 10: return this.TimeMS;

                case 11: return this.TimeMSMin;

                case 12: return this.Time;

                case 13: return this.Loop;

                case 14: return this.TimeScale;

                case 15: return this.TransitionLength;

                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so the lazy fill of __FastAccessMap
        /// happens at most once even with concurrent callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        static protected int amo(FastTokenKey fastTokenKey, int level)
        {
            // Each key pairs the assembly-qualified type name with the member name as written in
            // code, so renaming a member must update its string here.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(15) {
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"animCullerComp"), 1},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"RandomizeTimeOffset"), 2},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"CurrentClipName_Values"), 3},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"ClipNames"), 4},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"CurrentClipName"), 5},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"ClipCount"), 6},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"CurrentClip_private"), 7},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"CurrentClipLength"), 8},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"InterpolationMode"), 9},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"TimeMS"), 10},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"TimeMSMin"), 11},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"Time"), 12},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"Loop"), 13},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"TimeScale"), 14},
                    {new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent", @"TransitionLength"), 15},
                }
                ;
            int rez;
            // Keys not found here are sent to BaseAnimatorComponent.als with level plus one, so
            // the answer comes from one class further up.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out rez))
                rez = BaseAnimatorComponent.als(fastTokenKey, level + 1);
            else
                rez |= level << 24;
            return rez;
        }
    }
}
