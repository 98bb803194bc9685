/*
 * After a delay from a skill cluster activation, launches one flyer toward the controller's target
 * destination, with no end callback.
 */
using Game.Scripts.TapLogic;
using Game.Scripts;
using Ixtarex.Engine;
namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/TargetDestinationFlyerHandler", false)]
    public class TargetDestinationFlyerHandler : Decorator
    {
        public Time StartFlyerDelay { get; set; }

        /// <summary>
        /// The destination is read when the delayed call runs, not when the cluster activates.
        /// </summary>
        private Vector3 FlyerEndWorldPosition => CharacterAnimationController.TargetDestinationAbsolute;

        public override void OnSkillClusterActivated(Cluster cluster) => DelayedAction.AddComponent(GameObject, StartFlyerDelay, StartFlyerFx);

        void StartFlyerFx() => CharacterAnimationController.StartFlyerFX(FlyerEndWorldPosition, null);
    }
}
