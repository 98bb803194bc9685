/*
 * Grows, turns and shrinks a trail object over a flyer's lifetime. OnInit shrinks the trail to
 * zero and starts the timer at minus the intro delay. OnUpdate leaves the trail untouched until
 * the timer reaches zero. After that, each frame it points the trail along the start-to-target
 * direction and scales it by CalculateScale. OnReset restores the timer, a one-second fly time and
 * full max scale.
 */
using Game.Scripts.Events;
using Game.Scripts.Shuffling;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.CharacterSkills.Flyer
{
	[ComponentAttribute("Scripts/Flyer/ScaledRotateTowardsTargetFlyer", false)]
	public class ScaledRotateTowardsTargetFlyer : FlyerLogic
	{
		public GameObject ScaledTrail { get; set; }
		public float ScaleRampTimePercentage { get; set; } = 80;
		public float ScaleOutTimePercentage { get; set; } = 80;

		private float trailMaxScale = 1;
		private Time flyTimer;
		private bool isFlying = false;

		protected override void OnInit()
		{
			ScaledTrail.LocalScale = new Vector3(Vector2.Zero, 0);
			StartFlying();
		}

		public override void OnUpdate()
		{
			if (isFlying && ScaledTrail != null)
			{
				if (flyTimer >= Time.Zero)
				{
					// The direction is taken in VFX space. A zero-length direction, where start
					// and target project to the same point, leaves the previous rotation in place.
					Vector2 trailDirection = (worldToVFXLocal(flyerParams.TargetPosition) - worldToVFXLocal(flyerParams.StartPosition)).GetNormalized();
					if (trailDirection.Length > 0)
					{
						// Atan2 gets X before Y here, and the result is turned by a half circle.
						Angle angle = GameMath.Atan2(trailDirection.X, trailDirection.Y) + Angle.FromDegrees(180);
						ScaledTrail.WorldRotation = Quaternion.FromAngleAxis(angle, Vector3.Front);
					}

					var scale = CalculateScale();
					ScaledTrail.LocalScale = new Vector3(Vector2.One * scale, 0);
				}

				flyTimer += World.DeltaTime;
			}
		}

		private float CalculateScale()
		{
			var currentFillPercentage = GameMath.Clamp01(flyTimer / totalFlyTime);
			var scaleInTimePart = GetScaleInTimePart();
			var scaleOutTimePart = GetScaleOutTimePart();
			float scaleFactor;

			// The var pattern always matches, even null. A null part makes the lifted < false, so
			// a disabled ramp falls through. With the default 80/80 both parts are 0.8, and fill
			// 0.4 gives 0.4 / 0.8 = 0.5.
			if (scaleInTimePart is var inTimePart && currentFillPercentage < inTimePart)
			{
				scaleFactor = currentFillPercentage / scaleInTimePart.Value;
			}
			else if (scaleOutTimePart is var outTimePart && currentFillPercentage > scaleOutTimePart)
			{
				// Past the out point, fill 0.9 gives 1 - (0.9 - 0.8) / (1 - 0.8) = 0.5; at fill 1
				// the factor drops to the 0.001 floor.
				if (currentFillPercentage < 1)
				{
					scaleFactor = 1 - (currentFillPercentage - outTimePart.Value) / (1f - outTimePart.Value);
				}
				else
				{
					scaleFactor = 0.001f;
				}
			}
			else
			{
				scaleFactor = 1;
			}

			// The result stays within 0.001 to 1, so the trail is never scaled to exactly zero
			// here.
			return GameMath.Clamp(0.001f, 1, scaleFactor * trailMaxScale);
		}

		private float? GetScaleInTimePart()
		{
			// A ramp of 0 or less disables scale-in; 80 becomes the fraction 0.8.
			return ScaleRampTimePercentage > 0 ? ScaleRampTimePercentage / 100 : (float?) null;
		}

		private float? GetScaleOutTimePart()
		{
			// 100 or more disables scale-out, which keeps full scale up to the end.
			return ScaleOutTimePercentage < 100 ? ScaleOutTimePercentage / 100 : (float?)null;
		}

		private void StartFlying()
		{
			isFlying = true;
			// Clamp with both bounds set to IntroDelay yields IntroDelay itself; the timer starts at its negative.
			flyTimer = Time.Zero - Time.Clamp(flyerParams.IntroDelay, Time.Zero, flyerParams.IntroDelay);
		}

		protected override void OnReset()
		{
			flyTimer = Time.Zero;
			totalFlyTime = Time.FromSeconds(1);
			isFlying = false;
			trailMaxScale = 1;
		}
	}
}
