// Stand-in for the Ixtarex engine's MovieClip: timeline frames, labels and frame scripts kept for real (native engine library absent).
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public delegate void FrameScript(MovieClip movieClip);

	public class MovieClip : Sprite
	{
		private readonly List<string> frameLabels = new List<string> { null };
		private readonly Dictionary<int, FrameScript> frameScripts = new Dictionary<int, FrameScript>();
		private TimeSpan frameTime;
		private bool frameEntered;

		public MovieClip()
		{
			NeedsAdvance = true;
		}

		public static float FrameRate { get; set; } = 30f;

		public int CurrentFrame { get; private set; }
		public int TotalFrames { get { return frameLabels.Count; } }
		public bool IsPlaying { get; private set; } = true;

		public string CurrentFrameLabel { get { return frameLabels[CurrentFrame]; } }

		public string CurrentLabel
		{
			get
			{
				for (int i = CurrentFrame; i >= 0; i--) if (frameLabels[i] != null) return frameLabels[i];
				return null;
			}
		}

		public static void StopScript(MovieClip movieClip) { movieClip.Stop(); }

		/// <summary>Finds a label's frame; a label not yet known gets a new frame at the end of the timeline.</summary>
		public int GetLabelFrame(string label)
		{
			int index = frameLabels.IndexOf(label);
			if (index >= 0) return index;
			if (frameLabels.Count == 1 && frameLabels[0] == null)
			{
				frameLabels[0] = label;
				return 0;
			}
			frameLabels.Add(label);
			return frameLabels.Count - 1;
		}

		public bool HasLabel(string label) { return frameLabels.Contains(label); }

		public void AddFrameScript(int frame, FrameScript script)
		{
			while (frameLabels.Count <= frame) frameLabels.Add(null);
			if (script == null) frameScripts.Remove(frame);
			else frameScripts[frame] = script;
		}

		public void AddFrameScript(string label, FrameScript script) { AddFrameScript(GetLabelFrame(label), script); }

		public void Play() { IsPlaying = true; }
		public void Stop() { IsPlaying = false; }

		public void GotoAndStop(int frame) { IsPlaying = false; Enter(frame); }
		public void GotoAndStop(string label) { GotoAndStop(GetLabelFrame(label)); }
		public void GotoAndPlay(int frame) { IsPlaying = true; Enter(frame); }
		public void GotoAndPlay(string label) { GotoAndPlay(GetLabelFrame(label)); }
		public void NextFrame() { GotoAndStop(System.Math.Min(CurrentFrame + 1, TotalFrames - 1)); }
		public void PrevFrame() { GotoAndStop(System.Math.Max(CurrentFrame - 1, 0)); }

		// Another frame holds the movie's children as it places them: shown, whatever the code did to them on the last one.
		private void Enter(int frame)
		{
			if (frame != CurrentFrame)
				foreach (var child in Children)
					if (child.OnTimeline) child.Visible = true;
			GoTo(frame);
		}

		private void GoTo(int frame)
		{
			while (frameLabels.Count <= frame) frameLabels.Add(null);
			frame = System.Math.Max(0, frame);
			frameTime = TimeSpan.Zero;
			frameEntered = true;
			CurrentFrame = frame;
			if (frameScripts.TryGetValue(frame, out var script)) script(this);
		}

		public override void Advance(ref TimeSpan dt)
		{
			// As in Flash, the first frame's script runs when the clip first enters it.
			if (!frameEntered)
			{
				frameEntered = true;
				if (frameScripts.TryGetValue(CurrentFrame, out var first)) first(this);
			}
			if (!IsPlaying || TotalFrames <= 1) return;
			frameTime += dt;
			var step = TimeSpan.FromSeconds(1.0 / FrameRate);
			while (IsPlaying && frameTime >= step)
			{
				frameTime -= step;
				int next = CurrentFrame + 1 >= TotalFrames ? 0 : CurrentFrame + 1;
				var keep = frameTime;
				GoTo(next);
				frameTime = keep;
			}
		}

		protected static int __ne3d4c169e652bd281002979e(FastTokenKey fastTokenKey, int level) { return -1; }
	}
}
