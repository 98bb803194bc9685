/*
 * Enumerates two collision detection choices, with implicit values Discrete 0 and Continuous 1.
 */
namespace Ixtarex.Engine
{
    public enum CollisionDetectionMode2D
    {
        Discrete,
        Continuous
    }
}
