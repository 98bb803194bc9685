/*
 * Wraps ShowOffersCommand so the offers screen opens at most once per instance, and only while a
 * caller-supplied condition holds. CanExecute and ExecuteAsync each build fresh parameters from
 * GetOfferItems, leaving CurrentIconIndex at its default of 0.
 */
using System;
using System.Threading.Tasks;
using Game;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class ShowOffersOnceCommand : AsyncCommand
    {
        public ShowOffersOnceCommand(ShowOffersCommand showOffersCommand, Func<bool> condition)
        {
            this.showOffersCommand = showOffersCommand ?? throw new ArgumentNullException(nameof(showOffersCommand));
            this.condition = condition ?? throw new ArgumentNullException(nameof(condition));
        }

        public override bool CanExecute()
        {
            // The cheap checks run first: the offer list is built and the inner CanExecute
            // consulted only when this has not executed yet and the condition is true.
            if (!executed && condition() && showOffersCommand.CanExecute(CreateParameters()))
            {
               return true;
            }
            return false;
        }

        public override Task ExecuteAsync()
        {
            // The flag is set before the inner command starts, so the wrapper will not run again
            // even if that show fails or is still pending.
            executed = true;
            var parameters = CreateParameters();
            return showOffersCommand.ExecuteAsync(parameters);
        }

        private ShowOffersCommand.Parameters CreateParameters()
        {
            return new ShowOffersCommand.Parameters() {IapStoreItems = showOffersCommand.GetOfferItems()};
        }

        private readonly ShowOffersCommand showOffersCommand;
        private readonly Func<bool> condition;
        private bool executed = false;
    }
}
