/*
 * An IPausable that also exposes explicit Pause and Resume calls.
 */
namespace Game
{
    public interface ICustomPausable : IPausable
    {
        void Pause();
        void Resume();
    }
}
