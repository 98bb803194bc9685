/*
 * Event lifecycle states, None being zero and the default, through Expired at nine.
 */
namespace Game.SideProgress
{
    public enum EventState
    {
        None,
        NotStarted,
        Configured,
        Started,
        StartScreenShown,
        Completed,
        EventClaimingRewards,
        End,
        Ended,
        Expired
    }
}
