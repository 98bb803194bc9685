/*
 * Post-progress states; Unknown aliases None, so both equal zero, the default.
 */
namespace Game.PostProgress
{
    public enum PostProgressState
    {
        None,
        Unknown = None,
        Started,
        Learned
    }
}
