/*
 * Queues callbacks and runs them on whichever thread calls ExecuteItems, so background work can
 * hand code back to the game loop. Post enqueues and returns. Send runs inline on the executing
 * thread; from any other thread it enqueues and blocks until a pump has run the callback, then
 * rethrows its exception. A static registry keyed by thread ID backs Currents, which Join uses to
 * keep pumping the caller's contexts while it waits on a task. Scopes make this the Current
 * context and restore the previous one from a per-thread stack, so they must be disposed in
 * reverse order on the thread that opened them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class GameSynchronizationContext : SynchronizationContext, IDisposable
    {
        private readonly ConcurrentQueue<WorkItem> workItems = new ConcurrentQueue<WorkItem>();
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Thread ID of the thread that last pumped, at first the creator; Send compares against it
        /// to choose between inline and queued.
        /// </summary>
        private int executionThread;
        internal bool HasWorkItems => !workItems.IsEmpty;
        public bool IsOnExecutingThread => executionThread == Thread.CurrentThread.ManagedThreadId;
        /// <summary>
        /// Per-thread stack of contexts displaced by Enter, so nested scopes restore in reverse
        /// order.
        /// </summary>
        private static ThreadLocal<Stack<SynchronizationContext>> capturedContexts
            = new ThreadLocal<Stack<SynchronizationContext>>(() => new Stack<SynchronizationContext>());
        /// <summary>
        /// Maps a thread ID to the contexts registered there; access locks the dictionary itself.
        /// </summary>
        private static Dictionary<int, List<GameSynchronizationContext>> allContexts = new Dictionary<int, List<GameSynchronizationContext>>();

        public GameSynchronizationContext()
        {
            executionThread = Thread.CurrentThread.ManagedThreadId;
            RegisterTo(executionThread);
        }

        public void Dispose() => UnregisterFrom(executionThread);

        private void RegisterTo(int thread)
        {
            lock (allContexts)
            {
                if (allContexts.TryGetValue(thread, out List<GameSynchronizationContext> contexts))
                    contexts.Add(this);
                else
                    allContexts[thread] = new List<GameSynchronizationContext>() { this };
            }
        }

        private void UnregisterFrom(int thread)
        {
            lock (allContexts)
            {
                if (allContexts.TryGetValue(thread, out List<GameSynchronizationContext> contexts))
                    contexts.Remove(this);
            }
        }

        public static IEnumerable<GameSynchronizationContext> Currents
        {
            get
            {
                lock (allContexts)
                {
                    // Returns a copy so callers can enumerate without the lock; empty when the
                    // thread has none.
                    return allContexts.TryGetValue(Thread.CurrentThread.ManagedThreadId, out var contexts)
                        ? contexts.ToList() : Enumerable.Empty<GameSynchronizationContext>();
                }
            }
        }

        private void Enter()
        {
            capturedContexts.Value.Push(Current);
            SetSynchronizationContext(this);
        }

        private void Leave() => SetSynchronizationContext(capturedContexts.Value.Pop());

        public ContextScope Scope() => new ContextScope(this);

        private void ExecuteNextWorkItem()
        {
            if (workItems.TryDequeue(out var workItem))
                workItem.Execute();
        }

        public void Reset()
        {
            while(HasWorkItems)
                workItems.TryDequeue(out var _);
        }

        /// <summary>
        /// Returns at once when disabled and leaves items queued. Pumping from a new thread
        /// re-registers the context under that thread ID, so Currents and Send follow it. The loop
        /// repeats until the queue is empty, including items enqueued by the callbacks themselves.
        /// </summary>
        public void ExecuteItems()
        {
            try
            {
                if(!Enabled)
                    return;
                int thread = Thread.CurrentThread.ManagedThreadId;
                if (executionThread != thread)
                {
                    UnregisterFrom(executionThread);
                    executionThread = thread;
                    RegisterTo(executionThread);
                }
                using (Scope())
                {
                    while (HasWorkItems)
                        ExecuteNextWorkItem();
                }
            }
            catch (Exception) { throw; }
        }

        public struct ContextScope : IDisposable
        {
            GameSynchronizationContext Context;
            public ContextScope(GameSynchronizationContext context)
            {
                Context = context;
                Context.Enter();
            }
            public void Dispose()
            {
                Context.Leave();
            }
        }

        /// <summary>
        /// Returning the same instance keeps captured copies feeding this queue.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        sealed class WorkItem
        {
            internal readonly SendOrPostCallback callback;
            internal readonly object state;
            internal readonly ManualResetEventSlim reset;
            internal Exception exception;
            public WorkItem(SendOrPostCallback callback, object state, ManualResetEventSlim reset)
            {
                if (callback == null)
                    throw new ArgumentNullException(nameof(callback));
                this.callback = callback;
                this.state = state;
                this.reset = reset;
            }

            public void Execute()
            {
                try
                {
                    callback.Invoke(state);
                }
                catch (Exception ex) when (reset != null)
                {
                    exception = ex;
                }
                finally
                {
                    // Runs after the callback returns or throws, so the waiting Send caller is
                    // always released.
                    reset?.Set();
                }
            }
        }

        public event Action WorkItemAdded;

        public override void Post(SendOrPostCallback callback, object state)
        {
            workItems.Enqueue(new WorkItem(callback, state, null));
            WorkItemAdded?.Invoke();
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            using (Scope())
            {
                if (IsOnExecutingThread)
                {
                    callback(state);
                    return;
                }

                using (var resetEvent = new ManualResetEventSlim())
                {
                    var workItem = new WorkItem(callback, state, resetEvent);
                    workItems.Enqueue(workItem);
                    WorkItemAdded?.Invoke();
                    // Blocks until the pumping thread runs the item; ExceptionDispatchInfo
                    // rethrows with the callback's original stack trace.
                    resetEvent.Wait();
                    if (workItem.exception != null)
                        ExceptionDispatchInfo.Capture(workItem.exception).Throw();
                }
            }
        }

        public static void Join(Task task, Action idle = null)
        {
            // A snapshot taken once, so contexts registered later are not pumped during this wait.
            // With no contexts and no idle callback it falls back to a plain Wait.
            var contexts = Currents;
            if (contexts.Any() || idle != null)
            {
                task.BusyWait(() =>
                {
                    foreach (var ctx in contexts)
                        ctx.ExecuteItems();
                    idle?.Invoke();
                });
            }
            else
                task.Wait();
        }
    }

    public static class SynchronizationContextExtension
    {
        public static Task Run(this GameSynchronizationContext context, Action function, SynchronizationContextRunOption option = SynchronizationContextRunOption.Send)
            => context.Run(() =>
            {
                function();
                return true;
            }, option);

        public static Task<TResult> Run<TResult>(this GameSynchronizationContext context, Func<TResult> function, SynchronizationContextRunOption option = SynchronizationContextRunOption.Send)
        {
            // A Send from the executing thread runs function at once and returns a completed task.
            if (option == SynchronizationContextRunOption.Send && context.IsOnExecutingThread)
                return Task.FromResult<TResult>(function());
            // Task.Yield awaited while this context is Current posts the continuation here.
            // function then runs on a later ExecuteItems, and its result or exception completes
            // the returned task. The scope only covers starting the lambda, up to that first
            // await.
            using (var scope = context.Scope())
                return new Func<Task<TResult>>(async () =>
                {
                    await Task.Yield();
                    return function();
                })();
        }
    }
}
