/*
 * Exposes a tween's completion as a Task that can be awaited.
 */
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Animation;

namespace UserInterface.Utils
{
    public static class TweenExtension
    {
        public static Task WhenComplete(this Tween tween)
        {
            // A tween that is not running gives an already completed task; otherwise the task
            // finishes only when OnComplete fires.
            if (!tween.IsRunning())
            {
                return Task.CompletedTask;
            }

            // RunContinuationsAsynchronously keeps the awaiting code from running inside the
            // OnComplete dispatch.
            var promise = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            tween.OnComplete += Handler;
            return promise.Task;

            void Handler(object param)
            {
                tween.OnComplete -= Handler;
                promise.SetResult(true);
            }
        }
    }
}
