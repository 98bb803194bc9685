/*
 * Collectable item contract: a tag string and its integer collect value.
 */
namespace Game.Scripts
{
    public interface ICollectable
    {
        string Tag { get; }
        int CollectValue { get; }
    }
}
