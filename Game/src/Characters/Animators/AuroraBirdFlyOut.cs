/*
 * Launches a follow-up flyer from where an Aurora flyer landed. It flies to a fixed horizontal
 * position on the same side of the world's X origin, using a template picked at random from the
 * controller's list.
 */
using Game.Characters.Utils;
using Game.Scripts;

using Ixtarex.Engine;

using System;

namespace Game.Characters.Animators
{
    public class AuroraBirdFlyOut
    {
        readonly AuroraAnimationController auroraAnimationController;
        public AuroraBirdFlyOut(AuroraAnimationController auroraAnimationController) => this.auroraAnimationController = auroraAnimationController;

        public void StartFlyerFxBirdFlyOut(Vector3 startWorldPosition, Action OnClipEnd)
        {
            Vector3 birdFlyOutEndWorldPosition = CalculateBirdFlyOutEndWorldPosition(startWorldPosition);

            string flyerTemplateName = RandomizeFlyerTemplateName();
            auroraAnimationController.StartFlyerFX(flyerTemplateName, startWorldPosition, birdFlyOutEndWorldPosition, OnClipEnd);
        }

        private Vector3 CalculateBirdFlyOutEndWorldPosition(Vector3 startWorldPosition)
        {
            // A start at negative X flies to minus BirdFlyOutWorldPositionX, and any other start,
            // including 0, flies to plus that value. For example, a value of 500 with start X -20
            // ends at X -500, keeping Y and Z.
            var sideFactor = (startWorldPosition.X < 0.0f) ? -1 : 1;
            float birdFlyOutEndWorldPositionX = (auroraAnimationController.BirdFlyOutWorldPositionX * sideFactor);

            var endWorldPosition = startWorldPosition.WithX(birdFlyOutEndWorldPositionX);
            return endWorldPosition;
        }

        private string RandomizeFlyerTemplateName()
        {
            // A null template list yields a null template name.
            string flyerTemplateName = auroraAnimationController.BirdFlyOutFlyerFxTemplateNames?.RandomElement();
            return flyerTemplateName;
        }
    }
}
