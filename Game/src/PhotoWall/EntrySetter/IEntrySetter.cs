/*
 * Single-method contract for a photo wall entry's setup step.
 */
namespace Game.PhotoWall.EntrySetter
{
    public interface IEntrySetter
    {
        void Setup();
    }
}
