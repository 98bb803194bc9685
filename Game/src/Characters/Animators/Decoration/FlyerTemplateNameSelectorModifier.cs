/*
 * On start, replaces the controller's flyer template name selector with one that SelectorFactory
 * builds for SelectorType, then disables itself so this happens once. Calling
 * UpdateFlyerTemplarteNameSelector rebuilds the selector.
 */
using Game.Utils.Selectors;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/FlyerTemplateNameSelectorModifier")]
	public class FlyerTemplateNameSelectorModifier : Decorator
	{
		public SelectorFactory.SelectorType SelectorType { get; set; }

		public override void OnStart()
		{
			UpdateFlyerTemplarteNameSelector();
			Enabled = false;
		}

		public void UpdateFlyerTemplarteNameSelector() =>
			CharacterAnimationController.FlyerTemplateNameProvider.Selector = SelectorFactory.CreateSelector<string>(SelectorType);
	}
}
