/*
 * Detects pending gift transactions and hands the first pending gift to the transaction handler.
 * CanExecute only works while ONLINE. It walks the saved pending transactions and registers each
 * one as a dynamic gift with the handler, except those already being handled or whose id starts
 * with "ecomm" or "ads". It then reports whether Firebase holds any pending gifts. The check is
 * repeated whenever the status changes to ONLINE, and CanExecuteChanged is raised when the cached
 * result flips.
 */
using System;
using System.Threading.Tasks;
using Game.Components;
using Game.Firebase;
using Game.Online;
using JetBrains.Annotations;
using System.Linq;
using UserInterface.Commands;
using UserInterface.MovieClips;

namespace UserInterface.MainMenuCommands
{
    public class HandlePendingDynamicGiftTransactions : AsyncCommand, IDisposable
    {
        private readonly FirebaseGameComponent firebase;
        private readonly EasyOnlineComponent easyOnline;
        private readonly TransactionHandler transactionHandler;

        private bool canExecute;
        private bool disposed;

        public HandlePendingDynamicGiftTransactions()
        {
            firebase = Root.GetGlobalComponent<FirebaseGameComponent>();
            easyOnline = Root.GetGlobalComponent<EasyOnlineComponent>();
            easyOnline.OnConnectionStatusChanged += ConnectionStatusChanged;

            transactionHandler = Root.GetGlobalComponent<TransactionHandler>();

            // Evaluated in the constructor, so the registration pass also runs at construction
            // time.
            canExecute = CanExecute();
        }

        public override bool CanExecute()
        {
            if (easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE)
            {
                foreach (var transaction in Root.GetGlobalComponent<PlayerSave>().PendingTransactions)
                {
                    // Transactions the handler is already processing are not registered again.
                    if (transactionHandler.TransactionsBeeingHandled.Contains(transaction))
                        continue;

                    // Only the part before the first ':' is used as the id. For example, "ads:x"
                    // is skipped, while "gift7:x" registers "gift7".
                    var splittedTransaction = transaction.Split(new[] { ':' });
                    if (splittedTransaction[0].StartsWith("ecomm") || splittedTransaction[0].StartsWith("ads"))
                        continue;
                    transactionHandler.AddPendingDynamicGiftTransaction(splittedTransaction[0]);
                }

                // The result depends on Firebase's pending gifts, not on whether the loop
                // registered anything.
                if (firebase.PendingGifts.Any())
                {
                    return true;
                }
            }

            return false;
        }

        [CanBeNull]
        public override Task ExecuteAsync()
        {
            IAPControl.StartWatchingConnectionStatus();
            // FirstOrDefault yields null when no gifts are pending, and that null is passed to the
            // handler.
            return transactionHandler.HandlePendingDynamicGiftTransaction(firebase.PendingGifts.FirstOrDefault());
        }

        public void Dispose()
        {
            // The flag lets Dispose be called repeatedly while unsubscribing only once.
            if (!disposed)
            {
                easyOnline.OnConnectionStatusChanged -= ConnectionStatusChanged;
                disposed = true;
            }
        }

        private void ConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus connectionStatus)
        {
            // Only a change to ONLINE triggers re-evaluation; going offline leaves the cached
            // value as it was.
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
