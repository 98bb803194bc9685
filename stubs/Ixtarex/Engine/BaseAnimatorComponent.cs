// Stand-in for the Ixtarex engine's BaseAnimatorComponent (native engine library absent).
using System;
using Ixtarex.Aspects;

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
		public event AnimatorEventHandler EventHandlers;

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
