/*
 * Declares the native entry points of the animation binder in the "nativeengine" library and wraps
 * each one in a managed member. Every wrapper passes this component's native handle, read from
 * INativeReference.Self, as the first argument. ConstructNative creates the native object and
 * registers its pointer through InitSelf, so every other wrapper depends on that having run first.
 * String arguments are copied into UTF-8 native buffers by UTF8StringMarshaler and released once
 * the native call returns, and returned strings are converted back to managed text. The protected
 * _private members are the low-level calls that the hand-written part of the class in
 * AnimationBinderComponent.cs builds its public behaviour on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using glitch.collada;
namespace Ixtarex.Engine
{
[ComponentAttribute("Animation/Animation Binder", false)]
public partial class AnimationBinderComponent : BaseAnimatorComponent, IAnimator, IBakeable, ICinematicPlayable
{
    /// <summary>
    /// Returns the pointer to a newly created native binder. ConstructNative hands it to InitSelf,
    /// and every other import receives it back as self.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_Construct", CallingConvention=CallingConvention.Cdecl)]
    private static extern IntPtr AnimationBinderComponent_Construct();

    /// <summary>
    /// The UID string arrives as a UTF-8 pointer produced by the wrapper, and isAnimPackage is sent
    /// as a single byte. The managed caller sets isAnimPackage to true only when the animator was
    /// built from a baked animation package.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_BindAnimationToNode_private", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_BindAnimationToNode_private(IntPtr self, [In] IntPtr gameObject, [In] IntPtr animatorSet, [In, MarshalAs(UnmanagedType.U1)] bool isAnimPackage, [In] IntPtr UID);

    /// <summary>
    /// Receives the native handle of an AnimationDictionary. Load calls this before it creates the
    /// animator from the compiled AnimationSet.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetAnimationDictionary_private", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_SetAnimationDictionary_private(IntPtr self, [In] IntPtr animationDictionary);

    /// <summary>
    /// Takes four booleans, each marshaled as one byte. The parameterless SetAnimationFilter in the
    /// other part of the class sets either the position flag or the rotation flag for each track
    /// and passes false for both enable flags.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetAnimationFilter", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_SetAnimationFilter(IntPtr self, [In] IntPtr trackUID, [In, MarshalAs(UnmanagedType.U1)] bool filterPosition, [In, MarshalAs(UnmanagedType.U1)] bool filterRotation, [In, MarshalAs(UnmanagedType.U1)] bool enablePosition, [In, MarshalAs(UnmanagedType.U1)] bool enableRotation);

    /// <summary>
    /// Enable, disable and reset take only the handle. The managed side calls enable only after at
    /// least one track filter has been registered.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_EnableAnimationFilter", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_EnableAnimationFilter(IntPtr self);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_DisableAnimationFilter", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_DisableAnimationFilter(IntPtr self);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_ResetAnimationFilter", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_ResetAnimationFilter(IntPtr self);

    /// <summary>
    /// Returns a native string pointer, which the GetClipName wrapper converts to a managed string.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipName", CallingConvention=CallingConvention.Cdecl)]
    private static extern IntPtr AnimationBinderComponent_GetClipName(IntPtr self, int idx);

    /// <summary>
    /// The CurrentClipName setter range-checks the index returned here and ignores anything outside
    /// 0 to ClipCount minus one.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipIndex", CallingConvention=CallingConvention.Cdecl)]
    private static extern int AnimationBinderComponent_GetClipIndex(IntPtr self, [In] IntPtr name);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipCount", CallingConvention=CallingConvention.Cdecl)]
    private static extern int AnimationBinderComponent_GetClipCount(IntPtr self);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetCurrentClip_private", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_SetCurrentClip_private(IntPtr self, int value);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetCurrentClip_private", CallingConvention=CallingConvention.Cdecl)]
    private static extern int AnimationBinderComponent_GetCurrentClip_private(IntPtr self);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetCurrentClipLength", CallingConvention=CallingConvention.Cdecl)]
    private static extern float AnimationBinderComponent_GetCurrentClipLength(IntPtr self);

    /// <summary>
    /// The SChannel.Type enum value is passed directly as its underlying integer.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_HasAnimationTrackOfType", CallingConvention=CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool AnimationBinderComponent_HasAnimationTrackOfType(IntPtr self, SChannel.Type type);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipStartTime", CallingConvention=CallingConvention.Cdecl)]
    private static extern float AnimationBinderComponent_GetClipStartTime(IntPtr self, int idx);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipEndTime", CallingConvention=CallingConvention.Cdecl)]
    private static extern float AnimationBinderComponent_GetClipEndTime(IntPtr self, int idx);

    /// <summary>
    /// Answers with a one-byte boolean, matching the U1 marshaling used for every bool in this
    /// file.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_WillReachEndAnimation", CallingConvention=CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool AnimationBinderComponent_WillReachEndAnimation(IntPtr self, float deltaMs);

    /// <summary>
    /// TimeMS and Time each have their own native getter and setter. ICinematicPlayable.Play writes
    /// TimeMS as seconds times 1000.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetTimeMS", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_SetTimeMS(IntPtr self, float value);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetTimeMS", CallingConvention=CallingConvention.Cdecl)]
    private static extern float AnimationBinderComponent_GetTimeMS(IntPtr self);

    /// <summary>
    /// Supplies the lower bound for TimeMS, which the Range attribute on the TimeMS property names
    /// together with CurrentClipLength.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetTimeMSMin", CallingConvention=CallingConvention.Cdecl)]
    private static extern float AnimationBinderComponent_GetTimeMSMin(IntPtr self);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetTime", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_SetTime(IntPtr self, float value);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetTime", CallingConvention=CallingConvention.Cdecl)]
    private static extern float AnimationBinderComponent_GetTime(IntPtr self);

    /// <summary>
    /// This is the native side of Loop. The public Loop property caches its value in a managed
    /// field and forwards every write here.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetLoop_private", CallingConvention=CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool AnimationBinderComponent_GetLoop_private(IntPtr self);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetLoop_private", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_SetLoop_private(IntPtr self, [In, MarshalAs(UnmanagedType.U1)] bool loop);

    /// <summary>
    /// ICinematicPlayable.BeginPlay sets the time scale to 0, and OnUpdate treats a scale of 0 on a
    /// non-looping clip as stopped.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetTimeScale", CallingConvention=CallingConvention.Cdecl)]
    private static extern float AnimationBinderComponent_GetTimeScale(IntPtr self);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetTimeScale", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_SetTimeScale(IntPtr self, float timeScale);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipLength", CallingConvention=CallingConvention.Cdecl)]
    private static extern float AnimationBinderComponent_GetClipLength(IntPtr self, int clip);

    /// <summary>
    /// OnActivate and OnDeactivate drive activate and deactivate.
    /// </summary>
    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_Activate_private", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_Activate_private(IntPtr self);

    [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_Deactivate_private", CallingConvention=CallingConvention.Cdecl)]
    private static extern void AnimationBinderComponent_Deactivate_private(IntPtr self);

    /// <summary>
    /// This must run before any other wrapper, because they all read Self, which InitSelf sets from
    /// the pointer the native constructor returns.
    /// </summary>
    protected override void ConstructNative()
    {
        this.InitSelf(AnimationBinderComponent.AnimationBinderComponent_Construct(), true);
    }

    /// <summary>
    /// UID is null when the game object was already a COLLADA root or node. The native side gets a
    /// buffer that is released as soon as this call returns.
    /// </summary>
    protected void BindAnimationToNode_private(IntPtr gameObject, IntPtr animatorSet, [MarshalAs(UnmanagedType.U1)] bool isAnimPackage, string UID)
    {
        IntPtr self = ((INativeReference)this).Self;
        IntPtr inPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(UID);
        AnimationBinderComponent.AnimationBinderComponent_BindAnimationToNode_private(self, gameObject, animatorSet, isAnimPackage, inPtr);
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(inPtr);
    }

    protected void SetAnimationDictionary_private(IntPtr animationDictionary)
    {
        AnimationBinderComponent.AnimationBinderComponent_SetAnimationDictionary_private(((INativeReference)this).Self, animationDictionary);
    }

    /// <summary>
    /// Follows the same marshal, call and clean-up order as BindAnimationToNode_private, so the
    /// UTF-8 copy of trackUID exists only for the duration of the native call.
    /// </summary>
    public void SetAnimationFilter(string trackUID, [MarshalAs(UnmanagedType.U1)] bool filterPosition, [MarshalAs(UnmanagedType.U1)] bool filterRotation, [MarshalAs(UnmanagedType.U1)] bool enablePosition, [MarshalAs(UnmanagedType.U1)] bool enableRotation)
    {
        IntPtr self = ((INativeReference)this).Self;
        IntPtr inPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(trackUID);
        AnimationBinderComponent.AnimationBinderComponent_SetAnimationFilter(self, inPtr, filterPosition, filterRotation, enablePosition, enableRotation);
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(inPtr);
    }

    public void EnableAnimationFilter()
    {
        AnimationBinderComponent.AnimationBinderComponent_EnableAnimationFilter(((INativeReference)this).Self);
    }

    public void DisableAnimationFilter()
    {
        AnimationBinderComponent.AnimationBinderComponent_DisableAnimationFilter(((INativeReference)this).Self);
    }

    public void ResetAnimationFilter()
    {
        AnimationBinderComponent.AnimationBinderComponent_ResetAnimationFilter(((INativeReference)this).Self);
    }

    /// <summary>
    /// Converts the native name of clip idx to a managed string. CurrentClipName and
    /// CurrentClipName_Values both build on this.
    /// </summary>
    public string GetClipName(int idx)
    {
        IntPtr self = ((INativeReference)this).Self;
        string result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(AnimationBinderComponent.AnimationBinderComponent_GetClipName(self, idx));
        return result;
    }

    /// <summary>
    /// Marshals name to UTF-8, looks up its index natively, and frees the buffer before returning
    /// the index.
    /// </summary>
    public int GetClipIndex(string name)
    {
        IntPtr self = ((INativeReference)this).Self;
        IntPtr inPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
        int result = AnimationBinderComponent.AnimationBinderComponent_GetClipIndex(self, inPtr);
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(inPtr);
        return result;
    }

    /// <summary>
    /// The count is not cached, so each read crosses into native code. CurrentClipName_Values reads
    /// it once per loop iteration.
    /// </summary>
    public int ClipCount
    {
        get
        {
            int result = AnimationBinderComponent.AnimationBinderComponent_GetClipCount(((INativeReference)this).Self);
            return result;
        }
    }

    /// <summary>
    /// Holds the index of the active clip. The public CurrentClipName property translates names to
    /// this index and back.
    /// </summary>
    protected int CurrentClip_private
    {
        get
        {
            int result = AnimationBinderComponent.AnimationBinderComponent_GetCurrentClip_private(((INativeReference)this).Self);
            return result;
        }
        set
        {
            AnimationBinderComponent.AnimationBinderComponent_SetCurrentClip_private(((INativeReference)this).Self, value);
        }
    }

    /// <summary>
    /// Serves as the upper bound in the Range attribute on TimeMS. OnStart also scales the random
    /// start offset by this length, and OnUpdate compares TimeMS against it.
    /// </summary>
    [Ixtarex.Sequences.Scriptable]
    public float CurrentClipLength
    {
        get
        {
            float result = AnimationBinderComponent.AnimationBinderComponent_GetCurrentClipLength(((INativeReference)this).Self);
            return result;
        }
    }

    public bool HasAnimationTrackOfType(SChannel.Type type)
    {
        bool result = AnimationBinderComponent.AnimationBinderComponent_HasAnimationTrackOfType(((INativeReference)this).Self, type);
        return result;
    }

    public float GetClipStartTime(int idx)
    {
        float result = AnimationBinderComponent.AnimationBinderComponent_GetClipStartTime(((INativeReference)this).Self, idx);
        return result;
    }

    public float GetClipEndTime(int idx)
    {
        float result = AnimationBinderComponent.AnimationBinderComponent_GetClipEndTime(((INativeReference)this).Self, idx);
        return result;
    }

    public bool WillReachEndAnimation(float deltaMs)
    {
        bool result = AnimationBinderComponent.AnimationBinderComponent_WillReachEndAnimation(((INativeReference)this).Self, deltaMs);
        return result;
    }

    /// <summary>
    /// The Range attribute names its bounds by property name strings, so renaming TimeMSMin or
    /// CurrentClipLength breaks the reference without a compile error.
    /// </summary>
    [Ixtarex.Util.Range("TimeMSMin", "CurrentClipLength")]
    public float TimeMS
    {
        get
        {
            float result = AnimationBinderComponent.AnimationBinderComponent_GetTimeMS(((INativeReference)this).Self);
            return result;
        }
        set
        {
            AnimationBinderComponent.AnimationBinderComponent_SetTimeMS(((INativeReference)this).Self, value);
        }
    }

    public float TimeMSMin
    {
        get
        {
            float result = AnimationBinderComponent.AnimationBinderComponent_GetTimeMSMin(((INativeReference)this).Self);
            return result;
        }
    }

    public float Time
    {
        get
        {
            float result = AnimationBinderComponent.AnimationBinderComponent_GetTime(((INativeReference)this).Self);
            return result;
        }
        set
        {
            AnimationBinderComponent.AnimationBinderComponent_SetTime(((INativeReference)this).Self, value);
        }
    }

    /// <summary>
    /// Reads and writes go straight to native code. After each load, Initialize in the other part
    /// of the class re-sends the cached managed Loop value through this setter.
    /// </summary>
    protected bool Loop_private
    {
        get
        {
            bool result = AnimationBinderComponent.AnimationBinderComponent_GetLoop_private(((INativeReference)this).Self);
            return result;
        }
        set
        {
            AnimationBinderComponent.AnimationBinderComponent_SetLoop_private(((INativeReference)this).Self, value);
        }
    }

    /// <summary>
    /// Read and written natively on every access. Initialize writes the native value back after a
    /// load.
    /// </summary>
    public float TimeScale
    {
        get
        {
            float result = AnimationBinderComponent.AnimationBinderComponent_GetTimeScale(((INativeReference)this).Self);
            return result;
        }
        set
        {
            AnimationBinderComponent.AnimationBinderComponent_SetTimeScale(((INativeReference)this).Self, value);
        }
    }

    /// <summary>
    /// Takes a clip index, unlike CurrentClipLength, which reports the length of the active clip.
    /// </summary>
    public float GetClipLength(int clip)
    {
        float result = AnimationBinderComponent.AnimationBinderComponent_GetClipLength(((INativeReference)this).Self, clip);
        return result;
    }

    /// <summary>
    /// OnActivate and OnDeactivate forward here without calling a base implementation.
    /// </summary>
    protected void Activate_private()
    {
        AnimationBinderComponent.AnimationBinderComponent_Activate_private(((INativeReference)this).Self);
    }

    protected void Deactivate_private()
    {
        AnimationBinderComponent.AnimationBinderComponent_Deactivate_private(((INativeReference)this).Self);
    }
}
}
