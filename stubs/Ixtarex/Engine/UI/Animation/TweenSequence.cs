// Stand-in for the Ixtarex engine's tween group: added tweens run together, chained ones after the previous step ends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine.UI.Animation
{
	public class TweenSequence : IEnumerable<Tween>
	{
		private readonly List<List<Tween>> steps = new List<List<Tween>> { new List<Tween>() };
		private TweenCancellationToken cancellationToken;
		private int current = -1;
		private int pending;
		private bool killed;

		public TweenSequence(params Tween[] tweens) : this(tweens, null) { }

		public TweenSequence(IEnumerable<Tween> tweens) : this(tweens, null) { }

		/// <summary>tweens: one tween or a list of them.</summary>
		public TweenSequence(object tweens, TweenCancellationToken cancellationToken)
		{
			CancellationToken = cancellationToken;
			if (tweens is Tween tween) Add(tween);
			else if (tweens is IEnumerable<Tween> list) Add(list);
		}

		public Action<object> OnComplete { get; set; }

		public TweenCancellationToken CancellationToken
		{
			get { return cancellationToken; }
			set
			{
				if (cancellationToken != null) cancellationToken.CancellationEvent -= OnCancelled;
				cancellationToken = value;
				if (cancellationToken != null) cancellationToken.CancellationEvent += OnCancelled;
			}
		}

		public TweenSequence Add(Tween tween)
		{
			if (tween == null) return this;
			int last = steps.Count - 1;
			steps[last].Add(tween);
			if (current == last && !killed)
			{
				pending++;
				StartTween(tween, last);
			}
			return this;
		}

		public TweenSequence Add(IEnumerable<Tween> tweens)
		{
			foreach (var t in tweens.ToArray()) Add(t);
			return this;
		}

		public TweenSequence Chain(Tween tween)
		{
			if (steps[steps.Count - 1].Count > 0) steps.Add(new List<Tween>());
			return Add(tween);
		}

		public TweenSequence Play(float delay = 0f)
		{
			if (current >= 0 || killed) return this;
			if (cancellationToken != null && cancellationToken.HasBeenInvoked) return this;
			if (delay > 0)
			{
				Tween.DelayedCall(delay, _ => Play(), null, cancellationToken);
				return this;
			}
			RunStep(0);
			return this;
		}

		public TweenSequence Start() { return Play(); }

		public void Kill(bool complete = false)
		{
			if (killed) return;
			killed = true;
			CancellationToken = null;
			foreach (var t in steps.SelectMany(s => s).ToArray()) t.Kill(complete);
		}

		public IEnumerator<Tween> GetEnumerator() { return steps.SelectMany(s => s).ToList().GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

		private void OnCancelled(object sender, TweenCancellationEventArgs e) { Kill(e.Complete); }

		private void RunStep(int index)
		{
			while (!killed)
			{
				current = index;
				if (index >= steps.Count)
				{
					if (cancellationToken != null) cancellationToken.CancellationEvent -= OnCancelled;
					OnComplete?.Invoke(this);
					return;
				}
				var step = steps[index];
				if (step.Count > 0)
				{
					pending = step.Count;
					foreach (var t in step.ToArray()) StartTween(t, index);
					return;
				}
				index++;
			}
		}

		private void StartTween(Tween tween, int step)
		{
			Action<Tween> done = null;
			done = t =>
			{
				t.Finished -= done;
				if (killed || current != step) return;
				if (--pending <= 0) RunStep(step + 1);
			};
			tween.Finished += done;
			tween.Play();
		}
	}
}
