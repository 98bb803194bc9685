/*
 * Pointcut kinds; WELCOMESCREEN is an alias equal to ANNOUNCEMENT's value.
 */
namespace Game.Online
{
    public enum PointcutType
    {
        COMPENSATION,
        ANNOUNCEMENT,
        WELCOMESCREEN = ANNOUNCEMENT
    }
}
