/*
 * Event data for a level end state change: the new state, plus a list that handlers can fill with
 * tasks for their reactions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Game.LevelEnd
{
    public class LevelEndStateChangedEventArgs : ILevelEndStateChangedEventArgs
    {
        public LevelEndState State { get; set; }

        public List<Task> Reactions { get; } = new List<Task>();
    }
}
