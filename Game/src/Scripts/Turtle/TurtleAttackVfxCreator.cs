/*
 * Spawns the turtle's attack effect at the turtle's world position plus an offset, either after
 * VfxSpawnDelay through a DelayedAction attached to the turtle object, or at once.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Utils;

namespace Game.Scripts.Turtle
{
    [Properties]
    public class TurtleAttackVfxCreator
    {
        public GameObject TurtleGameObject { get; set; }
        public string VfxTemplateName { get; set; }
        public Vector3 VfxPositionOffset { get; set; }
        public Time VfxSpawnDelay { get; set; }

        public void CreateVfx()
        {
            DelayedAction.AddComponent(TurtleGameObject, VfxSpawnDelay, CreateVfxImmediately);
        }

        public void CreateVfxImmediately()
        {
            // The class is not a component, so it reaches the world through the application
            // instance.
            var world = GameApplication.Instance.World;
            var eventManager = world.GetGlobalComponent<Scripts.Events.EventManager>();
            eventManager.CreateVFX.Invoke(VfxTemplateName, TurtleGameObject.WorldPosition + VfxPositionOffset, null);
        }
    }
}
