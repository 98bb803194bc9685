/*
 * Moves a target object to the controller's target destination plus an offset when one named
 * animator event fires, and moves it back when a second named event fires. The position saved at
 * trigger time is the only state shared between the two events.
 */
using Game.Characters;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/GameObjectPositionUpdaterByTargetDestionation", false)]
    public class GameObjectPositionUpdaterByTargetDestionation : Decorator
    {
        public GameObject TargetGameObject { get; set; }
        public string TriggerEventName { get; set; }
        public string ResetEventName { get; set; }
        public Vector3 PositionOffset { get; set; }

        public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
        {
            HandleEvent(eventArgs.Name);
        }
        void HandleEvent(string eventName)
        {
            if (eventName == TriggerEventName)
            {
                // Storing before moving lets the reset event restore the spot from before the
                // trigger. A second trigger without a reset in between stores the already moved
                // position instead.
                StoreOriginalPosition();
                UpdatePosition();
            }
            else if (eventName == ResetEventName)
            {
                ResetPosition();
            }
        }
        private Vector3 originalPosition;
        void StoreOriginalPosition()
        {
            originalPosition = TargetGameObject.WorldPosition;
        }
        void UpdatePosition()
        {
            Vector3 worldPosition = CharacterAnimationController.TargetDestinationAbsolute + PositionOffset;
            TargetGameObject.WorldPosition = worldPosition;
        }
        void ResetPosition()
        {
            TargetGameObject.WorldPosition = originalPosition;
        }
    }
}
