/*
 * Adds WithCancellation to Task and Task<TResult>. Both pass the task, the token and a fixed true
 * flag to MoreAsync.WithCancellation, so callers never choose that flag.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace Game.Utils
{
    public static class TaskExtensions
    {
        public static Task WithCancellation(this Task task, CancellationToken cancellationToken)
        {
            return MoreAsync.WithCancellation(task, true, cancellationToken);
        }

        public static Task<TResult> WithCancellation<TResult>(this Task<TResult> task, CancellationToken cancellationToken)
        {
            return MoreAsync.WithCancellation<TResult>(task, true, cancellationToken);
        }
    }
}
