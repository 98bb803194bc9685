// Stand-in for the Ixtarex engine's UI frame ticker, raised by Stage.DoAdvance.
using System;

namespace Ixtarex.Engine.UI.Animation
{
	public class Ticker
	{
		public delegate void TickEventHandler(object sender, EventArgs e);

		public static Ticker Instance { get; } = new Ticker();

		public event TickEventHandler Tick;

		/// <summary>Milliseconds of the last tick.</summary>
		public float Dt { get; private set; }

		private double elapsed;

		/// <summary>Milliseconds ticked since start.</summary>
		public long GetElapsedTime() { return (long)elapsed; }

		public void Advance(TimeSpan dt)
		{
			Dt = (float)dt.TotalMilliseconds;
			elapsed += Dt;
			Tween.UpdateAll(Dt);
			Tick?.Invoke(this, EventArgs.Empty);
		}
	}
}
