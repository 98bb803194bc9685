/*
 * Same pattern as the gift command, but for store purchases. While ONLINE, each saved pending
 * transaction whose id starts with "ecomm" is registered with the handler as a pending IAP.
 * Entries already being handled are skipped. The command is enabled when the IAP manager reports a
 * pending transaction. Execute is synchronous and asks the IAP manager to handle it, and
 * re-evaluation happens on each change to ONLINE.
 */
using System;
using Game.Components;
using Game.Online;
using Ixtarex.CaptainPlanet;
using JetBrains.Annotations;
using UserInterface.Commands;
using UserInterface.MovieClips;
using Root = UserInterface.Root;

namespace UserInterface.MainMenuCommands
{
    public class HandlePendingIAPTransactions : Command, IDisposable
    {
        private readonly IAPManager iapManager;
        private readonly EasyOnlineComponent easyOnline;
        private readonly TransactionHandler transactionHandler;

        private bool canExecute;
        private bool disposed;

        public HandlePendingIAPTransactions()
        {
            // The IAP manager comes from the engine application's systems rather than from the UI
            // Root's global components.
            iapManager = Ixtarex.Engine.GameApplication.Instance.GetSystem<IAPManager>();
            easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            easyOnline.OnConnectionStatusChanged += ConnectionStatusChanged;
            transactionHandler = Root.GetGlobalComponent<TransactionHandler>();

            canExecute = CanExecute();
        }
        
        public override bool CanExecute()
        {
            if (easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                foreach (var transaction in Root.GetGlobalComponent<PlayerSave>().PendingTransactions)
                {
                    if (transactionHandler.TransactionsBeeingHandled.Contains(transaction))
                        continue;

                    var splittedTransaction = transaction.Split(new[] { ':' });
                    // Only "ecomm" entries reach the next line, which needs both fields around the
                    // ':'. For example, "ecomm9:tok" registers "ecomm9" with "tok".
                    if (!splittedTransaction[0].StartsWith("ecomm"))
                        continue;
                    transactionHandler.AddPendingIapTransaction(splittedTransaction[0], splittedTransaction[1]);
                }

                // Enabled state comes from the IAP manager, not from whether this loop registered
                // anything.
                if (iapManager.HasPendingTransaction())
                {
                    return true;
                }
            }

            return false;
        }

        [CanBeNull]
        public override void Execute()
        {
            IAPControl.StartWatchingConnectionStatus();
            iapManager.HandlePendingTransaction();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                easyOnline.OnConnectionStatusChanged -= ConnectionStatusChanged;
                disposed = true;
            }
        }

        private void ConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus connectionStatus)
        {
            if (connectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                UpdateStatus();
            }
        }

        protected void UpdateStatus()
        {
            var evalCanExecute = CanExecute(null);
            if (evalCanExecute != canExecute)
            {
                canExecute = evalCanExecute;
                RaiseCanExecuteChanged();
            }
        }
    }
}
