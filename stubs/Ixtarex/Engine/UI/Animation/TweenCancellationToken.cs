// Stand-in for the Ixtarex engine's tween cancellation token.
using System;

namespace Ixtarex.Engine.UI.Animation
{
	public class TweenCancellationEventArgs : EventArgs
	{
	}

	public class TweenCancellationToken
	{
		public event EventHandler<TweenCancellationEventArgs> CancellationEvent;

		public bool HasBeenInvoked { get; private set; }

		public void Invoke()
		{
			HasBeenInvoked = true;
			CancellationEvent?.Invoke(this, new TweenCancellationEventArgs());
		}

		public void Reset()
		{
			HasBeenInvoked = false;
		}
	}
}
