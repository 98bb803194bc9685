// Stand-in for the Ixtarex engine's tween cancellation token.
using System;

namespace Ixtarex.Engine.UI.Animation
{
	public class TweenCancellationEventArgs : EventArgs
	{
		public TweenCancellationEventArgs(bool complete = false) { Complete = complete; }

		/// <summary>True when the cancelled tweens jump to their end values instead of stopping where they are.</summary>
		public bool Complete { get; }
	}

	public class TweenCancellationToken
	{
		public event EventHandler<TweenCancellationEventArgs> CancellationEvent;

		public bool HasBeenInvoked { get; private set; }

		public void Invoke(bool complete = false)
		{
			HasBeenInvoked = true;
			CancellationEvent?.Invoke(this, new TweenCancellationEventArgs(complete));
		}

		public void Reset()
		{
			HasBeenInvoked = false;
		}
	}
}
