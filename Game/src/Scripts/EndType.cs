/*
 * Two end states, Opened (zero, the default) and Closed.
 */
namespace Game.Scripts
{
    public enum EndType
    {
        Opened,
        Closed
    }
}
