// Stand-in for the Ixtarex engine's BaseAnimatorComponent (native engine library absent).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public class AnimatorEventArgs : EventArgs
	{
		public AnimatorEventArgs(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public delegate void AnimatorEventHandler(object sender, AnimatorEventArgs e);

	public class BaseAnimatorComponent : SceneNodeComponent
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void NativeEventHandler(IntPtr self, IntPtr name);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void BaseAnimatorComponent_SetEventHandler_private(NativeEventHandler handler);

		private static readonly NativeEventHandler nativeEventHandler = RaiseNativeEvent;
		private static readonly Dictionary<IntPtr, WeakReference<BaseAnimatorComponent>> byHandle = new Dictionary<IntPtr, WeakReference<BaseAnimatorComponent>>();

		static BaseAnimatorComponent()
		{
			BaseAnimatorComponent_SetEventHandler_private(nativeEventHandler);
		}

		public BaseAnimatorComponent()
		{
			lock (byHandle)
				byHandle[Handle] = new WeakReference<BaseAnimatorComponent>(this);
		}

		public event AnimatorEventHandler EventHandlers;

		// The native animator raises its clip's events (a blank clip's where the art is missing) from its update.
		private static void RaiseNativeEvent(IntPtr self, IntPtr name)
		{
			BaseAnimatorComponent animator;
			lock (byHandle)
				if (!byHandle.TryGetValue(self, out var reference) || !reference.TryGetTarget(out animator))
					return;
			try
			{
				animator.EventHandlers?.Invoke(animator.GameObject, new AnimatorEventArgs(Marshal.PtrToStringUTF8(name)));
			}
			catch (Exception e) when (ExceptionUtil.CanHandleException(e))
			{
			}
		}

		protected static int als(FastTokenKey key, int level) => LookupFastToken(key, level);

		public static float GetEventTimeByName(GameObject colladaRoot, string eventName) => 0f;
	}

	public interface IAnimator
	{
		bool Loop { get; }
		float CurrentClipLength { get; }
		int GetClipIndex(string name);
		float GetClipLength(int clip);
	}

	public interface ICinematicPlayable
	{
		bool Active { get; }
		void BeginPlay();
		void Play(float absoluteTime, float relativeTime);
		void EndPlay();
	}

	public interface IColladaNodeComponent
	{
		void BindToNode(IntPtr animatorNode);
	}
}
