/*
 * Lets Actions and Funcs run on a SynchronizationContext. Post and Send adapt them to the
 * context's callback signature and ignore the state argument. The Async variants wrap the call in
 * a TaskCompletionSource, so the caller gets a Task for its result.
 */
using System.Threading;
using System;
using System.Threading.Tasks;

namespace Game.Utils
{
    public static class SynchronizationContextExtension
    {
        public static void Post(this SynchronizationContext context, Action task)
        {
            context.Post(x => task.Invoke(), null);
        }

        public static void Send(this SynchronizationContext context, Action task)
        {
            context.Send(x => task.Invoke(), null);
        }

        /// <summary>
        /// The result is completed inside the posted delegate. If the delegate throws, the task
        /// is faulted with that exception.
        /// </summary>
        public static Task<T> PostAsync<T>(this SynchronizationContext context, Func<T>task)
        {
            // RunContinuationsAsynchronously stops code awaiting the task from running inline
            // inside the posted delegate, on the context's thread, when SetResult is called.
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Calls the Action overload of Post defined above, so the lambda goes through the same
            // adapter.
            context.Post(() =>
            {
                try
                {
                    var res = task();
                    tcs.SetResult(res);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }

        public static Task PostAsync(this SynchronizationContext context, Action task)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            context.Post(() =>
            {
                try
                {
                    task();
                    // The true value is never exposed, because the method returns the task as a
                    // plain Task.
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }

        public static Task<T> SendAsync<T>(this SynchronizationContext context, Func<T> task)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Send returns only after the delegate has run, so the task is normally already
            // complete when returned. There is no try/catch here, so an exception from task
            // escapes the delegate instead of faulting the task.
            context.Send(() =>
            {
                var res = task();
                tcs.SetResult(res);
            });
            return tcs.Task;
        }

        public static Task SendAsync(this SynchronizationContext context, Action task)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            context.Send(() =>
            {
                task();
                tcs.SetResult(true);
            });
            return tcs.Task;
        }
    }
}
