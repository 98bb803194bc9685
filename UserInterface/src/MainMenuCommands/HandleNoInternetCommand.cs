/*
 * Tries to recover from a lost connection. It shows a connecting popup, reinitializes the online
 * service and checks for internet. With no internet, a retry popup is shown and its answer becomes
 * IsRetrySelected. With internet but no ONLINE status, the connect and online-switch commands run,
 * then it waits up to five seconds for ONLINE or Failed. The cancellation token is checked after
 * each await, and the connecting menu is removed from the stack on every path except no internet.
 */
using JetBrains.Annotations;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Game.Online;
using Ixtarex.Engine.UI.Controls;
using Game.Scripts.Events;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using UserInterface.Commands;
using UserInterface.Screens;
using UserInterface.Utils;

namespace UserInterface.MainMenuCommands
{
    public class HandleNoInternetCommand : AsyncCommand
    {
        /// <summary>
        /// When false, both popup helpers return false at once without showing anything, so
        /// IsRetrySelected ends false on the paths that ask for a retry.
        /// </summary>
        public bool ShowPopup { get; set; } = true;

        private readonly EasyOnlineComponent easyOnline;
        private CancellationToken cancellationToken;

        public bool IsRetrySelected { get; private set; }

        public HandleNoInternetCommand(CancellationToken cancellationToken = default(CancellationToken))
        {
            this.easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            this.cancellationToken = cancellationToken;
            IsRetrySelected = true;
        }

        /// <summary>
        /// Only checks the cached connection status, whereas CanExecuteAsync asks the component
        /// whether it is online with internet available.
        /// </summary>
        public override bool CanExecute() => easyOnline.ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE;

        public async Task<bool> CanExecuteAsync() => !await easyOnline.IsOnlineWithAvailableInternetAsync();

        public override async Task ExecuteAsync()
        {
            IsRetrySelected = true;
            // Not awaited yet; this task completes only when the popup sets the result on the
            // completion source it was given.
            var showConnectingPopup = ShowConnectingPopup();

            await easyOnline.ReinitializeGaiaAsync();
            var connectingShownTimeOut = Task.Delay(TimeSpan.FromSeconds(1));
            // Waits for the popup task or one second, whichever comes first, so a popup that never
            // completes delays the flow by at most a second.
            await Task.WhenAny(showConnectingPopup, connectingShownTimeOut);

            // A requested cancellation throws here and skips every later step, including removal
            // of the connecting menu.
            cancellationToken.ThrowIfCancellationRequested();

            var isInternetAvailable = await EasyOnlineComponent.IsInternetAvailable();
            
            cancellationToken.ThrowIfCancellationRequested();

            // Looked up once before branching so each branch can remove the same menu instance.
            Menu connectingPopup = Root.Instance.MenuStack.GetMenuByType(typeof(PostProgressNoInternet));
            if (!isInternetAvailable)
            {
                IsRetrySelected = await ShowRetryingPopup();
                cancellationToken.ThrowIfCancellationRequested();

                FlashTools.DisableUiInput(true);
            }
            else if (easyOnline.ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                var handleOnlineConnectCommand = new HandleOnlineConnectCommand();
                await handleOnlineConnectCommand.TryExecuteAsync();
                cancellationToken.ThrowIfCancellationRequested();

                // Built with a fresh data-conflict command and false for the loading-screen flag.
                var handleOnlineSwitchCommand = new HandleOnlineSwitchCommand(new HandleDataConflictCommand(), false);
                await handleOnlineSwitchCommand.TryExecuteAsync();
                cancellationToken.ThrowIfCancellationRequested();

                // Polls until the status is ONLINE or Failed, capped at five seconds. A timeout
                // with neither status falls to the else branch and is treated like success.
                var waiting = MoreAsync.RunUntil(() => easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE || easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.Failed);
                var timeOut = Task.Delay(TimeSpan.FromSeconds(5));

                await Task.WhenAny(waiting, timeOut);
                cancellationToken.ThrowIfCancellationRequested();

                if (easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.Failed)
                {
                    // Removed before the retry popup is shown so the two are not stacked.
                    Root.Instance.MenuStack.Remove(connectingPopup);
                    IsRetrySelected = await ShowRetryingPopup();
                    cancellationToken.ThrowIfCancellationRequested();

                    FlashTools.DisableUiInput(true);
                }
                else
                {
                    Root.Instance.MenuStack.Remove(connectingPopup);
                }
            }
            else
            {
                Root.Instance.MenuStack.Remove(connectingPopup);
            }
        }

        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting this task from running inline inside
        /// whoever completes the source.
        /// </summary>
        private Task<bool> ShowConnectingPopup()
        {
            if (!ShowPopup) 
                return Task.FromResult(false);
            
            var eventManager = Root.GetGlobalComponent<EventManager>();
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var message = Root.Instance.Localization.FormatString("UI.ConnectingToServer");
            eventManager.UI_ShowConnectingPopup(tcs, message, false, false);
            return tcs.Task;
        }

        private async Task<bool> ShowRetryingPopup()
        {
            if (!ShowPopup)
                return await Task.FromResult(false);
            
            FlashTools.DisableUiInput(false);
            var showRetryingPopup = Root.GetGlobalComponent<EventManager>().UI_ShowConnectingPopup;
            var taskCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var message = Root.Instance.Localization.FormatString("UI.ConnectionError");
            // Both flags are true here, unlike the connecting popup; the returned bool is whatever
            // the popup sets on the completion source.
            showRetryingPopup(taskCompletionSource, message, true, true);
            return await taskCompletionSource.Task;
        }
    }
}
