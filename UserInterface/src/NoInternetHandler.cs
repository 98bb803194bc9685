/*
 * Runs a single shared, static retry flow for lost connectivity. It reports the outcome through
 * optional success, fail and retry callbacks. HandleNoInternet guards against overlapping runs and
 * awaits RetryConnection, which loops on a HandleNoInternetCommand until connectivity is fine, the
 * user stops retrying, or cancellation occurs. The two methods share the static isTaskCancelled
 * flag. Afterwards HandleNoInternet removes any PostProgressNoInternet menu and re-enables UI
 * input, then picks a callback.
 */
using Ixtarex.CaptainPlanet;
using Ixtarex.Collections;
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.MainMenuCommands;
using UserInterface.Screens;

namespace UserInterface
{
    public class NoInternetHandler
    {
        /// <summary>
        /// Set by RetryConnection on cancellation and read by HandleNoInternet afterwards. It is
        /// reset at the start of each run.
        /// </summary>
        static bool isTaskCancelled = false;

        public static async Task HandleNoInternet(Action onSuccess = null, Action onFail = null, Action onRetry = null, CancellationToken cancellationToken = default)
        {
            // A call made while another run is active returns immediately, and none of its
            // callbacks are invoked.
            if(HandlingInProgress)
            {
                return;
            }
            HandlingInProgress = true;
            isTaskCancelled = false;
            bool successConnection = await RetryConnection(onRetry, cancellationToken);

            if (Root.Instance.MenuStack.GetMenuByType<PostProgressNoInternet>() != null)
            {
                Root.Instance.MenuStack.Remove(typeof(PostProgressNoInternet));
            }
            // Input is re-enabled on every path that passes the guard, whether the run succeeded,
            // failed or was cancelled.
            FlashTools.DisableUiInput(false);

            // Cancellation always reports through onFail, never onSuccess.
            if (isTaskCancelled)
            {
                HandlingInProgress = false;
                isTaskCancelled = false;
                onFail?.Invoke();
                return;
            }

            if (successConnection)
            {
                onSuccess?.Invoke();
            }
            else
            {
                onFail?.Invoke();
            }
            HandlingInProgress = false;
        }

        private static async Task<bool> RetryConnection(Action onRetry, CancellationToken cancellationToken)
        {
            HandleNoInternetCommand noInternetHandlerCommand = new HandleNoInternetCommand(cancellationToken);

            // Leaving the loop because retry is no longer selected returns false, which leads to
            // onFail.
            while (noInternetHandlerCommand.IsRetrySelected && !isTaskCancelled)
            {
                // If the command reports nothing to do on the first pass, the method returns true
                // without invoking onRetry, and the caller runs onSuccess.
                bool isRetryNeeded = await noInternetHandlerCommand.CanExecuteAsync();
                if (!isRetryNeeded)
                    return true;

                try
                {
                    onRetry?.Invoke();
                    await noInternetHandlerCommand.ExecuteAsync();

                    // Turns a cancelled token into an OperationCanceledException so the catch
                    // below handles it the same way as a cancellation thrown by ExecuteAsync.
                    if (cancellationToken.IsCancellationRequested)
                        cancellationToken.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException _)
                {
                    isTaskCancelled = true;
                    return false;
                }
            }

            return false;
        }

        public static bool HandlingInProgress { get; private set; }
        public static bool IsExitAvailable { get; set; } = false;
    }
}
