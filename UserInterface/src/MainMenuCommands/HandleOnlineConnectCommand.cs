/*
 * Starts a connection attempt to the online service and waits up to ten seconds for the status to
 * become Expired or OFFLINE. The enabled state is cached and recomputed on every connection status
 * change, and CanExecuteChanged is raised only when the value flips. The constructor subscribes to
 * status changes and Dispose unsubscribes.
 */
using System;
using System.Threading.Tasks;
using Game.Online;
using Ixtarex.Util;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class HandleOnlineConnectCommand : AsyncCommand
    {
        private readonly EasyOnlineComponent easyOnline;
        
        private bool canExecute;

        public HandleOnlineConnectCommand()
        {
            easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            // canExecute starts false, so an initial evaluation of true raises CanExecuteChanged
            // during construction.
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
            easyOnline.EasyConnect(false);
            // Waits for Expired or OFFLINE rather than ONLINE and returns nothing; callers read
            // the resulting status from the component.
            var waiting = MoreAsync.RunUntil(() => easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.Expired ||
                                                    easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.OFFLINE);
            var timeOut = Task.Delay(TimeSpan.FromSeconds(10));

            await Task.WhenAny(waiting, timeOut);
        }

        /// <summary>
        /// Enabled whenever the status is neither ONLINE nor Expired.
        /// </summary>
        private bool CanExecuteInternal() => easyOnline.ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE &&
                                             easyOnline.ConnectionStatus != EasyOnlineComponent.EConnectionStatus.Expired;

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
