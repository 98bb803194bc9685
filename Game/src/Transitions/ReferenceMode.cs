/*
 * Coordinate frame for a transition: Local (the default), World or Global.
 */
namespace Game.Transitions
{
    public enum ReferenceMode
    {
        Local,
        World,
        Global
    }
}
