// Stand-in for the Ixtarex engine's video display object: no decoder, so a video plays as zero-length (START then PAUSE).
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash.Media
{
	public class VideoPlaybackEventArgs : EventArgs
	{
		public enum StatusCode { START, PAUSE, STOP, END }

		public VideoPlaybackEventArgs(StatusCode code) { Code = code; }

		public StatusCode Code { get; }
	}

	public class VideoErrorEventArgs : EventArgs
	{
		public VideoErrorEventArgs(string message) { Message = message; }

		public string Message { get; }
	}

	public class Video : DisplayObjectContainer
	{
		private string file;
		private int step;

		public Video(int width, int height)
		{
			SetContentSize(new Vector2(width, height));
			NeedsAdvance = true;
		}

		public event EventHandler<VideoPlaybackEventArgs> PlaybackChanged;
		public event EventHandler<VideoErrorEventArgs> InitializationError;

		public string File
		{
			get { return file; }
			set { file = value; step = 0; }
		}

		public bool IsPaused { get; private set; }

		public void Pause()
		{
			if (IsPaused) return;
			IsPaused = true;
			PlaybackChanged?.Invoke(this, new VideoPlaybackEventArgs(VideoPlaybackEventArgs.StatusCode.PAUSE));
		}

		public void Resume() { IsPaused = false; }

		public override void Advance(ref TimeSpan dt)
		{
			if (IsPaused || !NeedsAdvance || file == null || step >= 2) return;
			PlaybackChanged?.Invoke(this, new VideoPlaybackEventArgs(step++ == 0 ? VideoPlaybackEventArgs.StatusCode.START : VideoPlaybackEventArgs.StatusCode.PAUSE));
		}
	}
}
