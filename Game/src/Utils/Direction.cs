/*
 * Eight compass directions clockwise from Up (0) to UpLeft (7).
 */
namespace Game.Utils
{
    public enum Direction
    {
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft
    }
}
