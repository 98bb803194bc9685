/*
 * Triggers a named animation event, with time defaulting to zero.
 */
namespace Game.Scripts
{
    public interface ITileCollectingAnimationActivator
    {
        void TriggerEvent(string eventName, float time = 0.0f);
    }
}
