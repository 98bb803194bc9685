/*
 * Aspect priority levels; only AdminCommands, valued zero, is defined.
 */
namespace Game.Utilities
{
    public enum AspectPriority
    {
        AdminCommands
    }
}
