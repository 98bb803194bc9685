// Stand-in for the Ixtarex engine's UI timer: raises Tick every interval, counted on the UI ticker's frames.
using System;
using Ixtarex.Engine.UI.Animation;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class Timer
	{
		private double elapsed;

		public Timer(long intervalMilliseconds) { Interval = intervalMilliseconds; }

		public event EventHandler Tick;

		public long Interval { get; set; }
		public bool Running { get; private set; }

		public void Start()
		{
			if (Running) return;
			Running = true;
			elapsed = 0;
			Ticker.Instance.Tick += OnTick;
		}

		public void Stop()
		{
			Running = false;
			Ticker.Instance.Tick -= OnTick;
		}

		private void OnTick(object sender, EventArgs e)
		{
			elapsed += Ticker.Instance.Dt;
			if (Interval <= 0 || elapsed < Interval) return;
			elapsed -= Interval;
			Tick?.Invoke(this, EventArgs.Empty);
		}
	}
}
