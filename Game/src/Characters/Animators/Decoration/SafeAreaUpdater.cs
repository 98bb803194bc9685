/*
 * When a named animator event fires, copies the level's safe area into the controller's min and
 * max safe bounds. The min edge is shifted by MagicOffsetBottom and the max edge by
 * MagicOffsetTop.
 */
using Game.Scripts;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/SafeAreaUpdater", false)]
    public class SafeAreaUpdater : Decorator
    {
        public string TriggerEventName { get; set; }

        public Vector3 MagicOffsetTop { get; set; } = Vector3.Zero;
        public Vector3 MagicOffsetBottom { get; set; } = Vector3.Zero;

        public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
        {
            if (eventArgs.Name == TriggerEventName)
            {
                UpdateSafeAreas();
            }
        }

        void UpdateSafeAreas()
        {
            // The level is looked up on every trigger, so a change to its safe area is picked up
            // on the next event.
            AxisBox3 levelSafeArea = World.GetGlobalComponent<Level>().SafeArea;
            CharacterAnimationController.SafeAreaMin = levelSafeArea.MinEdge + MagicOffsetBottom;
            CharacterAnimationController.SafeAreaMax = levelSafeArea.MaxEdge + MagicOffsetTop;
        }
    }
}
