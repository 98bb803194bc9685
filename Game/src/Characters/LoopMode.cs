/*
 * Four loop behaviors: do nothing, force true, force false, or copy.
 */
namespace Game.Characters
{
    public enum LoopMode
    {
        DoNothing,
        AlwaysTrue,
        AlwaysFalse,
        Copy,
    }
}
