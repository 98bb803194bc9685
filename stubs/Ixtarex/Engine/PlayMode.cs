// Stand-in for the Ixtarex engine's PlayMode (native engine library absent).
using System;

namespace Ixtarex.Engine
{
	public enum PlayMode
	{
		NotPlaying = 0,
		Stopped = NotPlaying,
		StopPlay = NotPlaying,
		EditMode = NotPlaying,
		Editor = NotPlaying,
		Playing = 1,
		Play = Playing,
		Game = 11, // a level's play, which the stand-in world does not enter
		Running = Playing,
		Online = Playing,
		kLevel = Playing,
		PlayingPaused = 2,
		kPause = PlayingPaused,
		PlayingStep = 3,
		Loading = 4,
		PlayInEditor = 5,
		RestartingLevel = 6,
		WalkThrough = 7,
		RenderAllSkeletonBonesAndStatic = 8,
		RenderLastSkeletonBonesAndStatic = 9,
		Offline = 10,
	}

	public class PlayModeChangedEventArgs : EventArgs
	{
		public PlayModeChangedEventArgs(PlayMode playMode)
		{
			PlayMode = playMode;
		}

		public PlayMode PlayMode { get; }
	}
}
