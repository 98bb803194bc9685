/*
 * Empty marker interface; implementers add no members through it.
 */
namespace Game
{
    public interface IPausable
    {
    }
}
