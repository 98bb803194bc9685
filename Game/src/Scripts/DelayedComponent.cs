/*
 * Once initialized, counts Delay down by the world's frame time and calls OnDelayEnded a single
 * time when it reaches zero or below.
 */
using Ixtarex.Engine;

namespace Game.Scripts
{
	public abstract class DelayedComponent : Component
	{
		bool isDelayEnded;

		public bool IsInitialized { get; set; }
		public Time Delay { get; set; }

		public void Init() => this.IsInitialized = true;

		public void Init(Time delay)
		{
			this.Delay = delay;
			this.Init();
		}

		public override void OnUpdate()
		{
			if (this.isDelayEnded || this.IsInitialized == false)
			{
				return;
			}

			// Delay is reduced in place, so it holds the remaining time.
			this.Delay -= this.World.DeltaTime;

			if (this.Delay <= Time.Zero)
			{
				this.isDelayEnded = true;
				this.OnDelayEnded();
			}
		}

		protected abstract void OnDelayEnded();
	}
}
