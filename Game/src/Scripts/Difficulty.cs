/*
 * Level difficulty grades, Normal being zero and thus the default.
 */
namespace Game.Scripts
{
    public enum Difficulty
    {
        Normal,
        HARD,
        EXTRA_HARD
    }
}
