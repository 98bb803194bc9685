// Stand-in for the Ixtarex engine's drag/throw/swipe detector, driven by the target's touch events.
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Input
{
	public class GestureDetector
	{
		public class TapConfiguration { public float DisplacementMax { get; set; } = 10f; }
		public class SwipeConfiguration { public float DisplacementMin { get; set; } = 80f; public float DurationMax { get; set; } = 300f; }
		public class Configuration
		{
			public TapConfiguration Tap { get; } = new TapConfiguration();
			public SwipeConfiguration Swipe { get; } = new SwipeConfiguration();
		}

		private InteractiveObject target;
		private Stage stage;
		private Vector2 startPos, lastPos, velocity;
		private long startTime, lastTime;

		public GestureDetector(InteractiveObject target = null) { Target = target; }

		public Configuration GestureConfiguration { get; } = new Configuration();
		public float Friction { get; set; } = 0.95f;
		public float Smoothing { get; set; } = 0.85f;
		public bool StopTouchEventsPropagation { get; set; }
		public bool LockXAxis { get; set; }
		public bool LockYAxis { get; set; }
		public int UsedTouchsCount { get; private set; }
		public float Dx { get; private set; }
		public float Dy { get; private set; }

		public event EventHandler<TransformInputEventArgs> Begin;
		public event EventHandler<TransformInputEventArgs> Update;
		public event EventHandler<TransformInputEventArgs> Throw;
		public event EventHandler<TransformInputEventArgs> End;
		public event EventHandler<GestureEventArgs> Swipe;

		public InteractiveObject Target
		{
			get { return target; }
			set
			{
				if (target == value) return;
				if (target != null) target.TouchBegin -= OnTouchBegin;
				Detach();
				target = value;
				if (target != null) target.TouchBegin += OnTouchBegin;
			}
		}

		private static long Now() { return Environment.TickCount64; }

		private void OnTouchBegin(object sender, TouchEventArgs e)
		{
			if (UsedTouchsCount > 0) return;
			UsedTouchsCount = 1;
			startPos = lastPos = e.StagePos;
			startTime = lastTime = Now();
			Dx = Dy = 0;
			velocity = Vector2.Zero;
			stage = target?.Stage;
			if (stage != null)
			{
				stage.TouchMove += OnTouchMove;
				stage.TouchEnd += OnTouchEnd;
			}
			Begin?.Invoke(this, new TransformInputEventArgs(Local(e.StagePos)));
		}

		private void OnTouchMove(object sender, TouchEventArgs e)
		{
			if (UsedTouchsCount == 0) return;
			Dx = LockXAxis ? 0 : e.StagePos.X - lastPos.X;
			Dy = LockYAxis ? 0 : e.StagePos.Y - lastPos.Y;
			long now = Now();
			float dt = System.Math.Max(1, now - lastTime);
			velocity = new Vector2(velocity.X * (1 - Smoothing) + Dx / dt * Smoothing, velocity.Y * (1 - Smoothing) + Dy / dt * Smoothing);
			lastPos = e.StagePos;
			lastTime = now;
			if (StopTouchEventsPropagation) e.StopPropagation();
			Update?.Invoke(this, new TransformInputEventArgs(Local(e.StagePos)));
		}

		private void OnTouchEnd(object sender, TouchEventArgs e)
		{
			if (UsedTouchsCount == 0) return;
			Detach();
			var local = new TransformInputEventArgs(Local(e.StagePos));
			float dx = e.StagePos.X - startPos.X, dy = e.StagePos.Y - startPos.Y;
			if (Now() - startTime <= GestureConfiguration.Swipe.DurationMax && System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy)) >= GestureConfiguration.Swipe.DisplacementMin)
			{
				var dir = System.Math.Abs(dx) > System.Math.Abs(dy) ? (dx < 0 ? GestureEventArgs.SwipeDirection.Left : GestureEventArgs.SwipeDirection.Right)
					: (dy < 0 ? GestureEventArgs.SwipeDirection.Up : GestureEventArgs.SwipeDirection.Down);
				Swipe?.Invoke(this, new GestureEventArgs(dir));
			}
			Throw?.Invoke(this, local);
			End?.Invoke(this, local);
		}

		private Vector2 Local(Vector2 stagePos)
		{
			return target != null && stage != null ? target.GlobalToLocal(stage.LocalToGlobal(stagePos)) : stagePos;
		}

		private void Detach()
		{
			UsedTouchsCount = 0;
			if (stage != null)
			{
				stage.TouchMove -= OnTouchMove;
				stage.TouchEnd -= OnTouchEnd;
				stage = null;
			}
		}

		public void Stop()
		{
			Detach();
			velocity = Vector2.Zero;
		}

		public Vector2 GetTranslationPosition(DisplayObject scope = null)
		{
			var s = stage ?? target?.Stage;
			if (s == null) return lastPos;
			var global = s.LocalToGlobal(lastPos);
			return scope != null ? scope.GlobalToLocal(global) : global;
		}

		/// <summary>Where a throw would come to rest under the friction, and how long (ms) it would take.</summary>
		public Vector2 GetPredictedEndPosition(DisplayObject scope, out float duration)
		{
			var pos = GetTranslationPosition(scope);
			float speed = (float)System.Math.Sqrt(velocity.X * velocity.X + velocity.Y * velocity.Y);
			if (speed < 0.05f || Friction <= 0 || Friction >= 1)
			{
				duration = 0;
				return pos;
			}
			float frames = (float)(System.Math.Log(0.05 / speed) / System.Math.Log(Friction));
			float frameMs = 1000f / 60f;
			float distanceScale = frameMs * (1 - (float)System.Math.Pow(Friction, frames)) / (1 - Friction);
			duration = frames * frameMs;
			return new Vector2(pos.X + velocity.X * distanceScale, pos.Y + velocity.Y * distanceScale);
		}
	}
}
