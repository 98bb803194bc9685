/*
 * Plays the clips in Sequence one after another, advancing on each "clipEnd" event. Playback
 * starts on start, and again on activate when ResetOnActivate is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Characters.Animators
{
	[Component("Animations/SequenceAnimator")]
	public class SequenceAnimatorComponent : BaseAnimatorComponent
	{
		public List<string> Sequence { get; set; }
		public bool LoopOnEnd { get; set; }
		public bool ResetOnActivate { get; set; } = false;

		private int nextClipIdx = 0;

		public override void OnActivate()
		{
			if (ResetOnActivate)
			{
				Reset();
			}
		}

		protected override void SetUpOnStart() => Reset();

		protected override void TearDownOnStop()
		{
		}

		public void Reset()
		{
			nextClipIdx = 0;

			TryPlayNext();
		}

		protected override void HandleEvent(AnimatorEventArgs e)
		{
			if (e.Name == "clipEnd")
			{
				TryPlayNext();
			}
		}

		private void TryPlayNext()
		{
			if (nextClipIdx < Sequence.Count)
			{
				SetClipName(Sequence[nextClipIdx]);
				++nextClipIdx;
			}
			// Looping turns on only once the last clip is playing. With three clips and LoopOnEnd,
			// the third clip loops, and later clipEnd events only set the same loop flag again.
			SetLoop(LoopOnEnd && !(nextClipIdx < Sequence.Count));
		}
	}
}
