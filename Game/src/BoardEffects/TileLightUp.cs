/*
 * Fades a tile's highlight mesh in and out by driving the "Fade" property of its highlight
 * material. LightUp and BackToNormal only set targets. OnUpdate waits out the initial delay and
 * steps the fade linearly toward the target. After reaching a lit state with auto-reset on, it
 * holds for the stay time, then fades back out.
 */
using Ixtarex.Aspects;
using System.Linq;
using Ixtarex.Engine;
using Game.Scripts;

namespace Game.BoardEffects
{
	public class TileLightUpSettings
	{
		public float TransitionTime { get; set; } = 0.2f;
		public float TargetFade { get; set; } = 0.6f;
	}

	public class TileLightUp : Component, IFastAccess
	{
		private MaterialComponent highlightMaterial;
		private GameObject highlightMeshObj;
		private bool isAnimating = false;
		private bool isLitUp = false;

		private float currentFadeValue = 0f;
		private float currentFadeTarget = 0f;
		private float currentFadeTransitionTime = 0f;

		private bool autoReset = false;
		private float stayLitUpTimer = 0f;
		private float stayLitUpTime = 0f;
		private float autoResetTransitionTime = 0f;

		private float initialDelay = 0f;
		private float initialDelayTimer = 0f;

		protected override void OnCreate()
		{
			Init();
		}

		public override void OnStart()
		{
			isLitUp = false;
			isAnimating = false;

			if (highlightMeshObj != null)
			{
				SetFade(0f);
				highlightMeshObj.Enabled = false;
			}
		}

		public void Init()
		{
			Scripts.Tile tile = GetComponent<Scripts.Tile>();
			// Both are found by the "_hl" name suffix. If the tile has no mesh, the mesh stays
			// null and every light-up or reset call does nothing.
			highlightMaterial = tile?.MeshObj?.AllComponents.OfType<MaterialComponent>().FirstOrDefault(x => x.Name.EndsWith("_hl"));
			highlightMeshObj = tile?.MeshObj?.AllChildren.FirstOrDefault(x => x.Name.EndsWith("_hl"));
		}

		public void LightUp(float transitionTime, float targetFade, bool autoReset = false, float stayLitUp = 0f, float resetTransitionTime = 0f, float initialDelay = 0f)
		{
			if (highlightMeshObj != null)
			{
				this.autoReset = autoReset;

				isAnimating = true;
				currentFadeTarget = targetFade;
				currentFadeTransitionTime = transitionTime;

				stayLitUpTime = stayLitUp;
				autoResetTransitionTime = resetTransitionTime;

				this.initialDelay = initialDelay;
				initialDelayTimer = 0f;
			}
		}

		public void BackToNormal(float transitionTime, float initialDelay = 0f)
		{
			if (highlightMeshObj != null)
			{
				isAnimating = true;
				currentFadeTarget = 0f;
				currentFadeTransitionTime = transitionTime;

				this.initialDelay = initialDelay;
				initialDelayTimer = 0f;
			}
		}

		public override void OnUpdate()
		{
			if (isAnimating)
			{
				initialDelayTimer += World.DeltaTime.Seconds;
				if (initialDelay <= initialDelayTimer)
				{
					// The transition time is the time to move one unit of fade. For example, with
					// 0.2 s and 0.02 s frames each step is 0.1, so fading from 0 to 0.6 takes six
					// frames.
					float delta = World.DeltaTime.Seconds / currentFadeTransitionTime * (currentFadeTarget - currentFadeValue > 0f ? 1f : -1f);
					// Snaps to the target when the next step would reach or pass it. It resets the
					// stay timer so that auto-reset counts from the moment the target is reached.
					if (GameMath.Abs(currentFadeTarget - currentFadeValue) <= GameMath.Abs(delta))
					{
						currentFadeValue = currentFadeTarget;
						stayLitUpTimer = 0f;
						isLitUp = currentFadeTarget > 0f;
						isAnimating = false;
					}
					else
					{
						currentFadeValue += delta;
					}

					highlightMeshObj.Enabled = currentFadeValue >= 0f;
					SetFade(currentFadeValue);
				}
			}
			else if (isLitUp && autoReset)
			{
				stayLitUpTimer += World.DeltaTime.Seconds;
				if(stayLitUpTimer >= stayLitUpTime)
				{
					// Cleared before fading out so that the hold triggers only once per LightUp.
					autoReset = false;
					BackToNormal(autoResetTransitionTime);
				}
			}
		}

		public override void OnDeactivate()
		{
			isAnimating = false;
		}

		private void SetFade(float fade)
		{
			highlightMaterial?.SetPropertyValue("Fade", fade);
		}
	}
}
