/*
 * Extends every flyer launched through the position-based StartFlyerFX. When that flyer's clip
 * ends, the caller's callback runs first, and then a bird fly-out flyer departs from the same end
 * position toward the X distance set in BirdFlyOutWorldPositionX.
 */
using Game.Characters.Animators.Decoration;
using Game.Characters.Utils;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using System;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Auarora")]
    public class AuroraAnimationController : DecorableCharacterAnimationController
    {
        public float BirdFlyOutWorldPositionX { get; set; }
        public string[] BirdFlyOutFlyerFxTemplateNames { get; set; }
        public float ImpactFxWorldPositionZ { get; set; }

        public override void StartFlyerFX(Vector3 endWorldPosition, Action OnClipEnd = null, Action<GameObject> flyerModifier = null)
        {
            base.StartFlyerFX(endWorldPosition, () =>
            {
                OnClipEnd?.Invoke();

                var birdFlyOut = new AuroraBirdFlyOut(this);
                // A null callback is passed, so nothing runs when the bird flyer finishes.
                birdFlyOut.StartFlyerFxBirdFlyOut(endWorldPosition, null);

            }, flyerModifier);
        }
    }
}
