/*
 * Lets subscribers add tasks to a fresh list during OnStarted or OnEnded, and returns a task that
 * completes when all of them do. With no subscribers or no tasks, that task completes at once.
 */
using Game.Scripts.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Game.Scripts
{
    public class EventReactor
    {
        public event Action<ReactEventArgs> OnStarted;
        public event Action<ReactEventArgs> OnEnded;

        public Task Started()
        {
            List<Task> tasks = new List<Task>();
            OnStarted?.Invoke(new ReactEventArgs(tasks));
            return Task.WhenAll(tasks);
        }

        public Task Ended()
        {
            List<Task> tasks = new List<Task>();
            OnEnded?.Invoke(new ReactEventArgs(tasks));
            return Task.WhenAll(tasks);
        }
    }
}
