/*
 * Lets handlers add tasks to a collection supplied by whoever raises the event; with no
 * collection, AddReaction silently drops the task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Game.Scripts.Events
{
    public class ReactEventArgs : EventArgs
    {
        protected readonly ICollection<Task> reactions;

        public ReactEventArgs(ICollection<Task> reactions = null)
        {
            this.reactions = reactions;
        }

        public void AddReaction(Task reaction)
        {
            reactions?.Add(reaction);
        }
    }
}
