/*
 * Contract for releasing held content as a tile, with a force flag.
 */
namespace Game.Scripts
{
    public interface IReleaseable
    {
        bool ForceReleaseContentEnabled { get; }
        Tile ReleaseContent();
    }
}
