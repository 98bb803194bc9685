/*
 * Offers a command that opens the account conflict screen while the account linker holds an
 * unresolved conflict. The linker's conflict and resolution events feed UpdateState, which caches
 * availability and raises CanExecuteChanged only when it flips. Dispose detaches both handlers
 * from the global linker.
 */
using System;
using Game.Online;
using UserInterface.Commands;
using UserInterface.Screens;

namespace UserInterface.MainMenuCommands
{
    public class HandleAccountConflictCommand : Command, IDisposable
    {
        private readonly AccountLinker accountLinker;
        private bool canExecute;

        public HandleAccountConflictCommand()
        {
            accountLinker = Root.GetGlobalComponent<AccountLinker>();
            accountLinker.AccountConflicted += AccountConflicted;
            accountLinker.AccountConflictResolved += AccountConflictResolved;

            // Reads the linker's current conflict so a conflict that already existed before
            // construction is reported straight away.
            UpdateState();
        }

        public void Dispose()
        {
            accountLinker.AccountConflicted -= AccountConflicted;
            accountLinker.AccountConflictResolved -= AccountConflictResolved;
        }

        public override bool CanExecute() => canExecute;

        public override void Execute()
        {
            // Hands the conflict object held at execution time to the new screen, which is pushed
            // on top of the menu stack.
            var accountConflict = new Screens.AccountConflict(accountLinker.AccountConflict);
            Root.Instance.MenuStack.Push(accountConflict);
        }

        private void AccountConflicted(object sender, Game.Online.AccountConflict e) => UpdateState();

        private void AccountConflictResolved(object sender, AccountLinker.EAccountLinkerChoice args) => UpdateState();

        /// <summary>
        /// Compares against the cached value, so repeated conflict events with no change in
        /// availability raise nothing.
        /// </summary>
        private void UpdateState()
        {
            var newCanExececute = CanExecuteInternal();
            if (newCanExececute != canExecute)
            {
                canExecute = newCanExececute;
                RaiseCanExecuteChanged();
            }
        }

        private bool CanExecuteInternal() => accountLinker.AccountConflict != null;
    }
}
