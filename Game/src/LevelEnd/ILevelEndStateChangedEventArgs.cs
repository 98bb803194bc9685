/*
 * Event data for a level-end state change: new state plus a mutable Task list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Game.LevelEnd
{
    public interface ILevelEndStateChangedEventArgs
    {
        LevelEndState State { get; }
        List<Task> Reactions { get; }
    }
}
