/*
 * Drives a background radial-fade object's material, animating either its opacity or its erosion
 * factor. OnCreate hides the object, and OnStart looks up three material parameters and sets them
 * to their base values. Each Darken method starts a linear transition from the current value,
 * records which parameter it drives and enables the object. Each Restore method transitions back
 * to that parameter's base value. OnUpdate advances the single shared transition and writes it on
 * the render context to the parameter chosen by the last Darken call. It hides the object once a
 * transition ending at zero finishes.
 */
using Game.Utils;
using Game.Utils.Transitioning;
using Ixtarex.Engine;

namespace Game.BoardEffects
{
	internal class RadialFader : Component
	{
		private float backgroundFadeTarget;
		private ITransitioning<float> radialFading;
		private IMaterialParameter radialErosionFactor;
		private IMaterialParameter radialSoftness;
		private IMaterialParameter radialOpacity;

		private const string kErosionFactorParameterName = "ErosionFactor";
		private const string kSoftnessParameterName = "Softness";
		private const string kOpacityParameterName = "Opacity";

		public GameObject BackgroundRadialFade { get; set; }
		public float BaseErosionFactor { get; set; } = 0.95f;
		public float BaseOpacity { get; set; } = 0.0f;
		public float BaseSoftness { get; set; } = 1.0f;

		protected override void OnCreate()
		{
			if (BackgroundRadialFade != null)
			{
				BackgroundRadialFade.Enabled = false;
			}
		}

		public override void OnStart()
		{
			radialErosionFactor = BackgroundRadialFade?.GetComponent<MaterialComponent>()?.Material.GetParameter(kErosionFactorParameterName);
			radialSoftness = BackgroundRadialFade?.GetComponent<MaterialComponent>()?.Material.GetParameter(kSoftnessParameterName);
			radialOpacity = BackgroundRadialFade?.GetComponent<MaterialComponent>()?.Material.GetParameter(kOpacityParameterName);

			// Every lookup above can be null when BackgroundRadialFade or its material component
			// is absent; these calls skip any that are missing.
			radialErosionFactor?.SetValue(BaseErosionFactor);
			radialSoftness?.SetValue(BaseSoftness);
			radialOpacity?.SetValue(BaseOpacity);
		}

		/// <summary>
		/// Selects which material parameter OnUpdate writes. The Restore methods leave it
		/// unchanged, so a restore drives whichever parameter the last Darken call chose.
		/// </summary>
		private bool erosionDarkening = false;

		public void DarkenRadialWithOpacity(float transitionTime, float backgroundFadeTarget)
		{
			// Darken Radial With Opacity
			erosionDarkening = false;

			if (BackgroundRadialFade != null)
			{
				// Starting from a running transition's current value lets a new darken continue
				// smoothly. That value comes from the shared transition even if it was last
				// driving erosion.
				float previousOpacity = radialFading?.Current ?? BaseOpacity;
				radialFading = new LinearFloatTransitioning(previousOpacity, backgroundFadeTarget, Time.FromSeconds(transitionTime));
				this.backgroundFadeTarget = backgroundFadeTarget;
				BackgroundRadialFade.Enabled = true;

				// Writes the starting value at once, so it is in place before the first OnUpdate.
				radialOpacity?.SetValue(radialFading.Current);
			}
		}

		public void RestoreRadialWithOpacity(float transitionLength)
		{
			// Restore Radial with Opacity
			if (BackgroundRadialFade != null)
			{
				// With no transition yet, the restore starts from the stored darken target.
				float currentFade = radialFading?.Current ?? backgroundFadeTarget;
				backgroundFadeTarget = BaseOpacity;
				radialFading = new LinearFloatTransitioning(currentFade, backgroundFadeTarget, Time.FromSeconds(transitionLength));
			}
		}

		public void DarkenRadialWithErosion(float transitionTime, float backgroundFadeTarget)
		{
			//Darken Radial With Erosion
			erosionDarkening = true;
			if (BackgroundRadialFade != null)
			{
				// Same start rule as the opacity darken: the shared transition's current value, or
				// the base erosion factor when none exists.
				float previousErosion = radialFading?.Current ?? BaseErosionFactor;
				radialFading = new LinearFloatTransitioning(previousErosion, backgroundFadeTarget, Time.FromSeconds(transitionTime));
				this.backgroundFadeTarget = backgroundFadeTarget;
				BackgroundRadialFade.Enabled = true;

				radialErosionFactor?.SetValue(radialFading.Current);
			}
		}

		public void RestoreRadialWithErosion(float transitionLength)
		{
			// Restore Radial with Erosion
			if (BackgroundRadialFade != null)
			{
				float currentFade = radialFading?.Current ?? backgroundFadeTarget;
				backgroundFadeTarget = BaseErosionFactor;
				radialFading = new LinearFloatTransitioning(currentFade, backgroundFadeTarget, Time.FromSeconds(transitionLength));
			}
		}

		public override void OnUpdate()
		{
			if (radialFading != null)
			{
				radialFading.Update(World.DeltaTime);

				// Runs every frame while any transition exists, even after it has finished, so the
				// parameter keeps being rewritten with the final value.
				World.RenderContext.Send(() =>
				{
					if (erosionDarkening)
					{
						radialErosionFactor?.SetValue(radialFading.Current);
					}
					else
					{
						radialOpacity?.SetValue(radialFading.Current);
					}
				});

				bool isFadingFinished = !radialFading.IsTransitioning;

				if (isFadingFinished)
				{
					// Only a target of exactly 0 hides the object. With the defaults, restoring
					// opacity to 0.0 hides it, while restoring erosion to 0.95 leaves it enabled.
					if (radialFading.Target == 0.0f)
					{
						BackgroundRadialFade.Enabled = false;
					}
				}
			}
		}
	}
}
