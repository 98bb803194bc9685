/*
 * Turns the end of a tween sequence into a Task. The task completes when OnComplete fires and is
 * cancelled when the sequence's cancellation token fires; in the cancelled case, await throws
 * TaskCanceledException.
 */
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Animation;

namespace UserInterface.Utils
{
    public static class TweenSequenceExtension
    {
        public static Task WhenCompleteOrCancelled(this TweenSequence tweenSequence)
        {
            var promise = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            tweenSequence.OnComplete += Handler;

            // With no token, only completion can finish the task.
            if(tweenSequence.CancellationToken != null)
                tweenSequence.CancellationToken.CancellationEvent += OnCancelled;

            return promise.Task;

            void Handler(object param) => TaskCompletion(true);
            void OnCancelled(object sender, TweenCancellationEventArgs e) => TaskCompletion(false);

            // Both handlers are removed before the task is resolved, so the event that arrives
            // second cannot try to set the task a second time.
            void TaskCompletion(bool completed)
            {
                if(tweenSequence.CancellationToken != null)
                    tweenSequence.CancellationToken.CancellationEvent -= OnCancelled;

                tweenSequence.OnComplete -= Handler;
                if (completed)
                    promise.SetResult(true);
                else promise.SetCanceled();
            }
        }
    }
}
