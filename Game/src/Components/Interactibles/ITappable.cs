/*
 * Anything that responds to being tapped through Tap.
 */
namespace Game.Components.Interactibles
{
    public interface ITappable
    {
        void Tap();
    }
}
