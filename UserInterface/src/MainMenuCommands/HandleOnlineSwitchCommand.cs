/*
 * Acknowledges a pending online switch while the status is Expired. It then waits up to five
 * seconds for Expired or OFFLINE and, if that state arrives, runs the data-conflict command. An
 * optional loading screen wraps the whole sequence. The enabled state is cached and refreshed on
 * connection status changes, raising CanExecuteChanged only when it flips.
 */
using System;
using System.Threading.Tasks;
using Game.Online;
using UserInterface.Commands;
using UserInterface.Screens;
using UserInterface.Utils;
using Ixtarex.Util;

namespace UserInterface.MainMenuCommands
{
    public class HandleOnlineSwitchCommand : AsyncCommand, IDisposable
    {
        private readonly EasyOnlineComponent easyOnline;
        private readonly HandleDataConflictCommand handleDataConflictCommand;
        private readonly bool showLoadingScreen;
        private bool canExecute;

        public HandleOnlineSwitchCommand(
            HandleDataConflictCommand handleDataConflictCommand,
            bool showLoadingScreen
        )
        {
            easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            this.handleDataConflictCommand = handleDataConflictCommand;
            this.showLoadingScreen = showLoadingScreen;
            UpdateState();

            easyOnline.OnConnectionStatusChanged += ConnectionStatusChanged;
        }

        public void Dispose()
        {
            easyOnline.OnConnectionStatusChanged -= ConnectionStatusChanged;
        }

        public override bool CanExecute() => canExecute;

        public override async Task ExecuteAsync()
        {
            if (showLoadingScreen)
            {
                // Awaited so the loading screen is up before the switch is acknowledged.
                await IngameLoading.ShowLoadingAsync();
            }

            easyOnline.AckingOnlineSwitch();

            var waiting = MoreAsync.RunUntil(() => easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.Expired || 
                                                    easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.OFFLINE);
            var timeOut = Task.Delay(TimeSpan.FromSeconds(5));

            await Task.WhenAny(waiting, timeOut);

            // Conflict handling runs only when the awaited status was reached; if the five-second
            // delay wins, it is skipped.
            if (waiting.IsCompleted)
            {
                var requiresRestart = HandleDataConflict();
            }

            if (showLoadingScreen)
            {
                IngameLoading.HideLoading();
            }
        }

        /// <summary>
        /// Passes a fresh parameters object and reads RequiresRestart back from it after the
        /// conflict command has run.
        /// </summary>
        private bool HandleDataConflict()
        {
            var parameters = new HandleDataConflictCommand.DataConflictParameters();
            handleDataConflictCommand.TryExecute(parameters);

            return parameters.RequiresRestart;
        }

        /// <summary>
        /// Enabled only while the status is Expired.
        /// </summary>
        private bool CanExecuteInternal() => easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.Expired;

        private void ConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus connectionStatus)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            var evalCanExecute = CanExecuteInternal();
            if (evalCanExecute != canExecute)
            {
                canExecute = evalCanExecute;
                RaiseCanExecuteChanged();
            }
        }
    }
}
