/*
 * On start, installs a callback on the animation controller that adjusts every set of flyer
 * parameters by this component's FlyerParamatersOffset. Start position, fly duration, apex offset
 * and outro time are added. OnClipEnd and FlyerModifier are combined with the offset's values
 * rather than replaced. The template name, fallback interpolation and path-direction container are
 * replaced only when the offset supplies them. UseCurve is always overwritten.
 */
using Game.Animation;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/FlyerParamatersOffsetModifier")]
	public class FlyerParamatersOffsetModifier : Decorator
	{
		public Game.Animation.FlyerAnimator.FlyerParameters FlyerParamatersOffset { get; set; }

		public override void OnStart()
		{
			// This is a plain assignment, so it replaces any modifier set earlier on the
			// controller.
			CharacterAnimationController.FlyerParametersModifier = FlyerParametersModifier;
		}

		private void FlyerParametersModifier(Game.Animation.FlyerAnimator.FlyerParameters flyerParamaters)
		{
			if (!string.IsNullOrEmpty(FlyerParamatersOffset.FlyerTemplateName))
			{
				flyerParamaters.FlyerTemplateName = FlyerParamatersOffset.FlyerTemplateName;
			}

			flyerParamaters.StartWorldPosition += FlyerParamatersOffset.StartWorldPosition;
			flyerParamaters.FlyDuration += FlyerParamatersOffset.FlyDuration;
			flyerParamaters.OnClipEnd += FlyerParamatersOffset.OnClipEnd;
			flyerParamaters.FlyerModifier += FlyerParamatersOffset.FlyerModifier;
			if (FlyerParamatersOffset.EndWorldPosition != null)
			{
				// The end positions are summed as vectors; for example, an offset of (0,1,0) on an
				// end of (2,0,0) gives (2,1,0).
				flyerParamaters.EndWorldPosition =
					new Flyer.FlyerPosition((Vector3)FlyerParamatersOffset.EndWorldPosition + (Vector3)flyerParamaters.EndWorldPosition);
			}

			if (FlyerParamatersOffset.FallbackInterpolate != null)
			{
				flyerParamaters.FallbackInterpolate = FlyerParamatersOffset.FallbackInterpolate;
			}

			if (FlyerParamatersOffset.AnimationPathDirectionByNameContainer != null)
			{
				flyerParamaters.AnimationPathDirectionByNameContainer = FlyerParamatersOffset.AnimationPathDirectionByNameContainer;
			}

			flyerParamaters.UseCurve = FlyerParamatersOffset.UseCurve;

			flyerParamaters.ApexPositionOffset += FlyerParamatersOffset.ApexPositionOffset;
			flyerParamaters.OutroTime += FlyerParamatersOffset.OutroTime;

		}
	}
}
