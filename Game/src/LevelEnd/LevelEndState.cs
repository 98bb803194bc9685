/*
 * Level-end phases Waiting, Success, Failure, Resumed and Finished, valued zero to four.
 */
namespace Game.LevelEnd
{
    public enum LevelEndState
    {
        Waiting,
        Success,
        Failure,
        Resumed,
        Finished
    }
}
