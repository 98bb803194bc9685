/*
 * Anything that can be skipped through Skip.
 */
namespace Game
{
    public interface ISkippable
    {
        void Skip();
    }
}
