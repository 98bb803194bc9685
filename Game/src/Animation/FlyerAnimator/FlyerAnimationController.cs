/*
 * Spawns a flyer VFX through the event manager and moves it from its start position to its end
 * position. VfxModifier runs as the creation callback. It derives the fly duration from the clip
 * when none is set, stretches the animator to fit that duration, then picks curve, path or linear
 * movement. Each movement ends in FinalizeFlyer, which destroys animator-less flyers through the
 * VFX pool manager and fires OnClipEnd once.
 */
using Game.Scripts;
using Game.Scripts.Events;
using Game.VFX;
using Game.Animation.FlyerAnimator.Movement;
using Ixtarex.Engine;

namespace Game.Animation.FlyerAnimator
{
	public class FlyerAnimationController
	{
		private GameObject flyerGameObject;
		private EmbeddedAnimatorComponent flyerAnimator;
		public FlyerParameters Parameters { get; set; }

		public virtual void StartFlyerFX()
		{
			// With no template no flyer is made, but OnClipEnd still fires, so callers waiting for
			// the end are still notified.
			if (string.IsNullOrEmpty(Parameters.FlyerTemplateName))
			{
				Parameters.OnClipEnd?.Invoke();
				return;
			}
			
			// Init must run before creation so that the fallback curve and the direction container
			// are non-null when movement is set up.
			Parameters.Init();
			CreateFlyer();
		}

		private void CreateFlyer()
		{
			GetGlobalComponent<EventManager>().CreateVFX?.Invoke(Parameters.FlyerTemplateName, Parameters.StartWorldPosition, VfxModifier);
		}

		private void VfxModifier(GameObject gameObject)
		{
			flyerGameObject = gameObject;
			flyerAnimator = gameObject.GetComponent<EmbeddedAnimatorComponent>();

			// Time.Zero means no duration was given, and the clip length is read as milliseconds.
			if (Parameters.FlyDuration == Time.Zero && flyerAnimator != null)
			{
				Parameters.FlyDuration = Time.FromMilliseconds(flyerAnimator.CurrentClipLength);
			}
			UpdateAnimatorTimeScale();
			SetupFlyerForMovement();

			Parameters.FlyerModifier?.Invoke(gameObject);
		}

		private void SetupFlyerForMovement()
		{
			if (Parameters.UseCurve)
			{
				SetupFlyerForCurveMovement();
			}
			else
			{
				Vector3 originalDirection = Parameters.AnimationPathDirectionByNameContainer.GetDirectionByGameObject(flyerGameObject);
				if (originalDirection.IsZero)
				{
					SetupFlyerForLinearMovement();
				}
				else
				{
					SetupFlyerForPathMovement(originalDirection);
				}
			}
		}

		private void SetupFlyerForLinearMovement() => new LinearMovement()
		{
			GameObject = flyerGameObject,
			EndWorldPosition = Parameters.EndWorldPosition,
			Duration = Parameters.FlyDuration,
			OnFinishMovement = FinalizeFlyer,
			FallbackInterpolate = Parameters.FallbackInterpolate,
		}.SetupGameObjectForMovement();

		private void SetupFlyerForPathMovement(Vector3 originalDirection) => new PathMovement()
		{
			GameObject = flyerGameObject,
			StartWorldPosition = Parameters.StartWorldPosition,
			EndWorldPosition = Parameters.EndWorldPosition,
			OriginalDirection = originalDirection,
			Duration = Parameters.FlyDuration,
			OnFinishMovement = FinalizeFlyer,
		}.SetupGameObjectForMovement();

		private void SetupFlyerForCurveMovement() => new Movement.CurveMovement()
		{
			GameObject = flyerGameObject,
			StartWorldPosition = Parameters.StartWorldPosition,
			EndWorldPosition = Parameters.EndWorldPosition,
			Duration = Parameters.FlyDuration,
			OnFinishMovement = FinalizeFlyer,
			ApexPositionOffset = Parameters.ApexPositionOffset,
			OutroTime = Parameters.OutroTime,
		}.SetupGameObjectForMovement();

		private void FinalizeFlyer()
		{
			if (flyerAnimator == null)
			{
				GetGlobalComponent<VFXPoolManager>()?.DestroyVfxInstance(flyerGameObject);
			}
			if (Parameters.OnClipEnd != null)
			{
				Parameters.OnClipEnd();
				// Cleared after the call so that a repeated finish cannot invoke the callback a
				// second time.
				Parameters.OnClipEnd = null;
			}
		}

		private void UpdateAnimatorTimeScale()
		{
			if (flyerAnimator != null)
			{
				float currentClipLength = flyerAnimator.CurrentClipLength;
				float duration = Parameters.FlyDuration.Milliseconds;
				// For example, a 1000 ms clip and a 500 ms flight give a time scale of 2, so the
				// clip plays exactly once during the flight.
				flyerAnimator.TimeScale = currentClipLength / duration;
			}
		}

		private T GetGlobalComponent<T>() where T : Component
		{
			return GameApplication.Instance.World.GetGlobalComponent<T>();
		}
	}
}
